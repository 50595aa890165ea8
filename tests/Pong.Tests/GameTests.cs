/*
 * Runs the real game through the shared GameDriver and checks each screen from the intro to the
 * end of a match. Each test starts a state, works the driver's virtual pads, sticks and keys, and
 * waits with Until or Frames for the game to react. Private fields of states, the world and
 * SoundManager are read and written by name through GameDriver.Field and Set, so renaming any of
 * them breaks these tests. Match is the common way into a live game, and the match tests then
 * place balls and power-ups by hand through PlaceBall and Capture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrariRa.Pong;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Axis = BrariRa.Pong.VirtualGamePads.Axis;
using Button = BrariRa.Pong.VirtualGamePads.Button;

namespace Pong.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so every test class in "Game"
    /// shares the one driver and its game without overlapping.
    /// </summary>
    [Collection("Game")]
    public class GameTests
    {
        private readonly GameDriver driver;

        public GameTests(GameDriver driver)
        {
            this.driver = driver;
            // Guide.IsTrialMode is static and xUnit builds a new instance for each test, so every
            // test begins in trial mode whatever the last one left; tests that need the full
            // version turn it off themselves.
            Guide.IsTrialMode = true;
        }

        /// <summary>
        /// Pads one and two take the bottom and top seats in a new lobby and start the match, out of trial mode
        /// so that the loading screen lets it through at once; returns once the first ball is in.
        /// </summary>
        private PlayingState Match()
        {
            driver.Start(() => new LobbyState(null, driver.Game));
            driver.Press(0, Button.A);
            driver.Press(1, Button.A);
            // Trial mode must be off before Start leaves the lobby; otherwise the loading screen
            // holds for about fifteen seconds, as the trial loading test measures.
            Guide.IsTrialMode = false;
            driver.Press(0, Button.Start);
            driver.Until(() => driver.State is ReadyState);
            // The ready screen sits on top of the match as its parent, so the match is found
            // through it rather than waited for directly.
            PlayingState match = (PlayingState)driver.State.ParentState;
            // Waiting for exactly one ball on the match itself lets callers use Balls[0] at once.
            driver.Until(() => driver.State == match && World(match).Balls.Count == 1);
            return match;
        }

        /// <summary>
        /// A new main menu with the given item highlighted.
        /// </summary>
        private MainMenuState Menu(int choice)
        {
            // The items, as these tests use them: 0 opens the lobby, 1 the instructions, 2 the
            // credits, 3 quits and 4 tries a purchase.
            MainMenuState menu = driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Do(() => GameDriver.Set(menu, "currentChoice", choice));
            return menu;
        }

        private static PongWorld World(PlayingState match)
        {
            // Returns whatever world the match holds at the moment of the call.
            return GameDriver.Field<PongWorld>(match, "world");
        }

        private static Player[] Players(GameState state)
        {
            return GameDriver.Field<Player[]>(state, "players");
        }

        /// <summary>
        /// Puts the first ball at the given place and speed, waiting out the frame between a ball
        /// leaving and the next serve; returns that ball.
        /// </summary>
        private Ball PlaceBall(PongWorld world, Vector2 position, Vector2 velocity)
        {
            Ball ball = null;
            driver.Until(() =>
            {
                // Between a ball leaving and the next serve the list is empty; returning false
                // makes Until look again on a later frame.
                if (world.Balls.Count == 0)
                    return false;
                ball = world.Balls[0];
                // The ball is moved in the same check that finds it, so it cannot travel between
                // being found and being placed.
                ball.Position = position;
                ball.Velocity = velocity;
                return true;
            });
            return ball;
        }

        /// <summary>
        /// Puts the first ball just inside the bottom edge, away from the ship, heading out.
        /// </summary>
        private void SendBallPastBottomShip(PongWorld world)
        {
            // The field's y grows toward the bottom edge, so velocity (0, 1) from y 0.93 heads
            // straight out past the bottom.
            PlaceBall(world, new Vector2(0.25f, 0.93f), new Vector2(0, 1));
        }

        private string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a failing action does not leave later tests writing into
                // this buffer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void TheIntroLeadsToTheMainMenu()
        {
            driver.Start(() => new IntroState(null, driver.Game));
            driver.Until(() => driver.State is MainMenuState, 20);
        }

        [Fact]
        public void TheMainMenuWrapsAtBothEndsAndOpensEachScreen()
        {
            MainMenuState menu = driver.Start(() => new MainMenuState(null, driver.Game));
            // Holding up from the first item must wrap to the last, 4; Until keeps polling while
            // the button stays down.
            driver.Do(() => driver.Pads.SetButton(0, Button.DPadUp, true));
            driver.Until(() => GameDriver.Field<int>(menu, "currentChoice") == 4);
            driver.Do(() => driver.Pads.SetButton(0, Button.DPadUp, false));
            // Holding down from the last item wraps back to 0.
            driver.Do(() => driver.Pads.SetButton(0, Button.DPadDown, true));
            driver.Until(() => GameDriver.Field<int>(menu, "currentChoice") == 0);
            driver.Do(() => driver.Pads.SetButton(0, Button.DPadDown, false));

            driver.Do(() => GameDriver.Set(menu, "currentChoice", 0));
            driver.Press(0, Button.A);
            // The lobby keeps the menu as its parent, which is where B returns.
            Assert.Same(menu, Assert.IsType<LobbyState>(driver.State).ParentState);
            driver.Press(0, Button.B);
            Assert.Same(menu, driver.State);

            // Enter held as a new menu opens is no click; Enter pressed after it is.
            driver.Key(13, true);
            MainMenuState opened = driver.Start(() => new MainMenuState(null, driver.Game));
            // Three updates with Enter already down must leave the new menu open.
            driver.Frames(3);
            Assert.Same(opened, driver.State);
            driver.Key(13, false);
            // A fresh press after the release opens the lobby, since choice starts at 0.
            driver.Key(13, true);
            driver.Key(13, false);
            Assert.IsType<LobbyState>(driver.State);
        }

        [Fact]
        public void InstructionsStepThroughFourPagesAndBGoesBack()
        {
            MainMenuState menu = Menu(1);
            driver.Press(0, Button.A);
            InstructionState instructions = Assert.IsType<InstructionState>(driver.State);
            for (int page = 1; page <= 4; page++)
            {
                // Pad two turns the pages of instructions that pad one opened; after the fourth
                // press 4 % 4 = 0, so the pages wrap to the first.
                driver.Press(1, Button.A);
                Assert.Equal(page % 4, GameDriver.Field<int>(instructions, "currentHint"));
            }
            driver.Press(1, Button.B);
            Assert.Same(menu, driver.State);
        }

        [Fact]
        public void CreditsGoBackOnA()
        {
            MainMenuState menu = Menu(2);
            driver.Press(0, Button.A);
            Assert.IsType<CreditState>(driver.State);
            // Pad three closes credits opened from pad one.
            driver.Press(2, Button.A);
            Assert.Same(menu, driver.State);
        }

        [Fact]
        public void QuitFromTheMainMenuExitsTheGame()
        {
            Menu(3);
            bool exiting = false;
            // Cancelling the exit keeps the shared game running for later tests, while the flag
            // records that an exit was asked for.
            EventHandler<ExitingEventArgs> keepRunning = (sender, args) =>
            {
                exiting = true;
                args.Cancel = true;
            };
            driver.Do(() => driver.Game.Exiting += keepRunning);
            try
            {
                driver.Press(0, Button.A);
                driver.Until(() => exiting);
            }
            finally
            {
                // Removed in finally so a failure does not leave every later exit cancelled.
                driver.Do(() => driver.Game.Exiting -= keepRunning);
            }
        }

        [Fact]
        public void PurchaseWithNobodySignedInSaysNotAuthorizedFromTheMenuAndTheLoadingScreen()
        {
            MainMenuState menu = Menu(4);
            // With nobody signed in the attempt prints its refusal and the menu stays put.
            Assert.Contains("Not Authorized", Output(() => driver.Press(0, Button.A)));
            Assert.Same(menu, driver.State);

            driver.Do(() => GameDriver.Set(menu, "currentChoice", 0));
            driver.Press(0, Button.A);
            // Pad four takes a seat and starts the match; in trial mode this opens the loading
            // screen.
            driver.Press(3, Button.A);
            driver.Press(3, Button.Start);
            Assert.IsType<LoadingState>(driver.State);
            // A on the trial loading screen tries a purchase too, with the same refusal and no
            // change of screen.
            Assert.Contains("Not Authorized", Output(() => driver.Press(3, Button.A)));
            Assert.IsType<LoadingState>(driver.State);
        }

        [Fact]
        public void PadOneSeatsTheBottomPlayerAndStartFillsTheOtherSeatsWithComputers()
        {
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Press(0, Button.A);
            Assert.IsType<LobbyState>(driver.State);
            driver.Press(0, Button.A);
            // Start with only pad one seated.
            driver.Press(0, Button.Start);

            LoadingState loading = Assert.IsType<LoadingState>(driver.State);
            // The loading screen already holds the world and players it passes on, so the seats
            // are checked here.
            PongWorld world = GameDriver.Field<PongWorld>(loading, "world");
            Player[] players = Players(loading);
            HumanPlayer human = Assert.IsType<HumanPlayer>(players[0]);
            // The human reads the very Gamepad object kept for the first player, and that pad
            // reads as connected.
            Assert.Same(human.gamepad, BrariRa.Gamepad.GetPlayer(0));
            Assert.True(BrariRa.Gamepad.GetPlayer(0).IsConnected);
            Assert.Equal("Player 1", human.Name);
            Assert.Same(world.BottomPaddle, human.paddle);
            Assert.Equal(PlayerIndex.One, human.playerIndex);
            // Each seat no pad took is filled by a computer.
            for (int seat = 1; seat < 4; seat++)
                Assert.IsType<ComputerPlayer>(players[seat]);
        }

        [Fact]
        public void LobbySeatsAreLeftWithBAndXSevenTimesStartsFourComputers()
        {
            MainMenuState menu = driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Press(0, Button.A);
            LobbyState lobby = Assert.IsType<LobbyState>(driver.State);
            driver.Press(1, Button.A);
            Assert.Equal("Player 2", Assert.IsType<HumanPlayer>(Players(lobby)[1]).Name);
            // A seat that is taken shows its ready picture, an empty one its waiting picture.
            Assert.Equal("Top_Player_ready", GameDriver.Field<Sprite>(lobby, "readySprite2").Texture.Name);
            Assert.Equal("Bottom_Player_waiting", GameDriver.Field<Sprite>(lobby, "waitingSprite1").Texture.Name);
            // B from the seated pad empties its seat and leaves the lobby open.
            driver.Press(1, Button.B);
            Assert.Null(Players(lobby)[1]);
            Assert.Same(lobby, driver.State);

            // With no humans seated, seven X presses from pad four take the lobby on to loading
            // with all four seats as computers.
            for (int press = 0; press < 7; press++)
                driver.Press(3, Button.X);
            LoadingState loading = Assert.IsType<LoadingState>(driver.State);
            Assert.All(Players(loading), player => Assert.IsType<ComputerPlayer>(player));

            // Back on the loading screen returns to the menu, where A opens a lobby again.
            driver.Press(0, Button.Back);
            driver.Press(0, Button.A);
            Assert.IsType<LobbyState>(driver.State);
            // Back from pad three, which holds no seat, still leaves the lobby for the menu.
            driver.Press(2, Button.Back);
            Assert.Same(menu, driver.State);
        }

        [Fact]
        public void TheTrialLoadingScreenGoesBackOnBackAndToTheMatchAfterFifteenSeconds()
        {
            MainMenuState menu = driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Press(0, Button.A);
            driver.Press(0, Button.A);
            driver.Press(0, Button.Start);
            Assert.IsType<LoadingState>(driver.State);
            // Back on the trial loading screen returns to the menu.
            driver.Press(0, Button.Back);
            Assert.Same(menu, driver.State);

            driver.Press(0, Button.A);
            driver.Press(0, Button.A);
            driver.Press(0, Button.Start);
            // Timed from Start; the screen must hold at least 14 seconds, a second's slack on
            // fifteen, and let go within 25.
            DateTime start = DateTime.Now;
            // Either state counts, since the ready screen is laid over the match.
            driver.Until(() => driver.State is PlayingState || driver.State is ReadyState, 25);
            Assert.InRange((DateTime.Now - start).TotalSeconds, 14, 25);
        }

        [Fact]
        public void AFailedBackgroundLoadStillLetsTheFullVersionLoadingScreenThrough()
        {
            BackgroundContentManager loader = BackgroundContentManager.Instance;
            int loaded = loader.NumFilesLoaded;
            // A name that cannot be found is queued before the match; the full version loading
            // screen must still let the match begin.
            driver.Do(() => loader.EnqueueTextureLoading("no such texture"));
            Match();
            Assert.False(loader.IsLoading);
            // Afterwards the loader is idle and its count is unchanged, so the failed file was not
            // counted as loaded.
            Assert.Equal(loaded, loader.NumFilesLoaded);
        }

        [Fact]
        public void AMatchServesMovesPullsAndDamagesAPlanetWhenABallGetsPast()
        {
            PlayingState match = Match();
            PongWorld world = World(match);
            Player bottom = Players(match)[0];

            float start = world.BottomPaddle.Position.X;
            driver.Do(() => driver.Pads.SetAxis(0, Axis.LeftX, short.MaxValue));
            // Full left stick to the right must carry the ship more than 0.05 to the right.
            driver.Until(() => world.BottomPaddle.Position.X > start + 0.05f);
            driver.Do(() => driver.Pads.SetAxis(0, Axis.LeftX, 0));
            // A full right trigger brings the ship's gravity up to nearly 1.
            driver.Do(() => driver.Pads.SetAxis(0, Axis.RightTrigger, short.MaxValue));
            driver.Until(() => world.BottomPaddle.gravity > 0.99f);
            // At its lowest value the trigger must let gravity fall back to exactly 0.
            driver.Do(() => driver.Pads.SetAxis(0, Axis.RightTrigger, short.MinValue));
            driver.Until(() => world.BottomPaddle.gravity == 0);

            // A slow machine may let an earlier ball past the idle ship, so the hit is counted from here.
            int damage = bottom.Damage;
            SendBallPastBottomShip(world);
            // Exactly one more point of damage for the ball sent past.
            driver.Until(() => bottom.Damage == damage + 1);
            // The hit leaves at least one one-time animation playing in the match.
            Assert.NotEmpty(GameDriver.Field<List<OneTimeAnimation>>(match, "animations"));

            // Waits out the pause after the hit until the next serve.
            driver.Until(() => driver.State == match && world.Balls.Count == 1);
            // Sent sideways from the centre at speed 3, above the 2.5 top speed shown in
            // RuleTests; however it leaves, the bottom player's damage must not change.
            Ball tooFast = PlaceBall(world, new Vector2(0.5f, 0.5f), new Vector2(3, 0));
            driver.Until(() => !world.Balls.Contains(tooFast));
            Assert.Equal(damage + 1, bottom.Damage);
        }

        /// <summary>
        /// Makes power-ups until one of the given type comes, and has the first ball, last hit by
        /// the bottom ship, run into it.
        /// </summary>
        private T Capture<T>(PongWorld world) where T : PowerUp
        {
            T powerUp = null;
            driver.Do(() =>
            {
                // AddPowerUp adds a power-up at the end of the list; any that is not a T is
                // removed at once so no ball can hit it, and the loop repeats until a T comes.
                while (powerUp == null)
                {
                    world.AddPowerUp();
                    PowerUp made = world.PowerUps[world.PowerUps.Count - 1];
                    powerUp = made as T;
                    if (powerUp == null)
                        world.PowerUps.Remove(made);
                }
                // All of this runs in one Do, so the power-up is stopped and the ball set on it
                // before the game moves either.
                powerUp.Velocity = Vector2.Zero;
                Ball ball = world.Balls[0];
                // The owner decides who gets the effect, here the bottom player.
                ball.ChangeOwner(world.BottomPaddle);
                // The 0.03 offset puts the still ball over the power-up so they meet on the next
                // update.
                ball.Position = powerUp.Position + new Vector2(0.03f, 0.03f);
                ball.Velocity = Vector2.Zero;
            });
            // A power-up that has left the screen is taken as captured.
            driver.Until(() => !powerUp.IsOnScreen);
            return powerUp;
        }

        [Fact]
        public void EachPowerUpTakesEffectWhenABallCapturesIt()
        {
            PlayingState match = Match();
            PongWorld world = World(match);
            Player bottom = Players(match)[0];
            Dictionary<Ball, int> damage = GameDriver.Field<Dictionary<Ball, int>>(match, "damageDictionary");

            // Heal takes one point off, from 2 to 1.
            driver.Do(() => bottom.Damage = 2);
            Capture<HealPowerUp>(world);
            Assert.Equal(1, bottom.Damage);

            Capture<DoubleDamagePowerUp>(world);
            Ball doubled = world.Balls[0];
            // The captured ball's entry in the damage table goes from 1 to 2.
            Assert.Equal(2, damage[doubled]);
            driver.Do(() => bottom.Damage = 2);
            SendBallPastBottomShip(world);
            driver.Until(() => !world.Balls.Contains(doubled));
            // From 2, one hit by the doubled ball must land exactly on DamageMax.
            Assert.Equal(PlayingState.DamageMax, bottom.Damage);
            // Reset so the bottom planet stays in for the rest of the test.
            driver.Do(() => bottom.Damage = 0);

            driver.Until(() => driver.State == match && world.Balls.Count == 1);
            int balls = world.Balls.Count;
            Capture<MultiBallPowerUp>(world);
            // Only growth is checked, since the number of extra balls is not.
            Assert.True(world.Balls.Count > balls);

            PaddleExtensionPowerUp extension = Capture<PaddleExtensionPowerUp>(world);
            Assert.True(world.BottomPaddle.IsExpanded);
            DateTime captured = DateTime.Now;
            driver.Until(() => !world.BottomPaddle.IsExpanded, 20);
            // The longer ship must last between 7 and 12 seconds, and the spent power-up must be
            // gone from the list.
            Assert.InRange((DateTime.Now - captured).TotalSeconds, 7, 12);
            Assert.DoesNotContain(extension, world.PowerUps);
        }

        [Fact]
        public void CheatCodesChangeTheMatchAndMarkTheCheater()
        {
            PlayingState match = Match();
            PongWorld world = World(match);
            HumanPlayer human = (HumanPlayer)Players(match)[0];

            // A press on the frame a new ball is served is not seen, and a slow machine takes long
            // over the code, so the ball is held still at the centre and no power-up comes.
            driver.Do(() => GameDriver.Set(world, "PowerUpProbability", -1000f));
            PlaceBall(world, new Vector2(0.5f, 0.5f), Vector2.Zero);
            // Up to three tries, each a full code, stopping as soon as the ship is longer.
            for (int attempt = 0; attempt < 3 && !world.BottomPaddle.IsExpanded; attempt++)
            {
                foreach (Buttons button in Cheats.extendCheat)
                    driver.Press(0, (Button)Enum.Parse(typeof(Button), button.ToString()));
            }
            Assert.True(world.BottomPaddle.IsExpanded);
            // Using a code marks player one as a cheater in the statistics.
            Assert.True(StatisticsManager.Instance.playerStatistics[PlayerIndex.One].cheater);

            Func<Sprite> background = () => GameDriver.Field<Sprite>(match, "background");
            Sprite animated = background();
            // Calls CheckForCheat directly with the whole code, so the rest need no pad timing.
            Action<Buttons[]> enter = code => driver.Do(() => Cheats.CheckForCheat(new List<Buttons>(code), human));

            enter(Cheats.yoDawgCheat);
            // After yoDawg the background is a still sprite; the team code once leaves it still,
            // and twice turns it back into a looping strip.
            Assert.IsType<StaticSprite>(background());
            enter(Cheats.teamCheat);
            Assert.IsType<StaticSprite>(background());
            enter(Cheats.teamCheat);
            Assert.IsType<LoopingFilmStripSprite>(background());

            driver.Do(() => human.Damage = 2);
            enter(Cheats.healCheat);
            Assert.Equal(1, human.Damage);

            enter(Cheats.fireCheat);
            Dictionary<Ball, int> damage = GameDriver.Field<Dictionary<Ball, int>>(match, "damageDictionary");
            // After fire every ball on the field deals 2 damage.
            Assert.All(world.Balls, ball => Assert.Equal(2, damage[ball]));

            enter(Cheats.ballCheat);
            // The ball code points the match's ball sprites at the same array as the cheat ball
            // sprites.
            Assert.Same(GameDriver.Field<SpriteMetaData[]>(match, "cheatBallSpriteMetas"), GameDriver.Field<SpriteMetaData[]>(match, "ballSpriteMetas"));

            int balls = world.Balls.Count;
            enter(Cheats.ballStormCheat);
            // The storm adds balls over several updates, so Until waits for at least three more.
            driver.Until(() => world.Balls.Count >= balls + 3);
        }

        [Fact]
        public void StartPausesUntilTheSamePadResumesAndBackGoesToTheLobby()
        {
            PlayingState match = Match();
            driver.Press(0, Button.Start);
            PauseState pause = Assert.IsType<PauseState>(driver.State);
            Assert.Same(match, pause.ParentState);
            Microsoft.Xna.Framework.Audio.Cue music = GameDriver.Field<Microsoft.Xna.Framework.Audio.Cue>(SoundManager.Instance, "currentBgmCue");
            Assert.True(music.IsPaused);
            // Start from another pad does not resume; only the pad that paused can.
            driver.Press(1, Button.Start);
            Assert.Same(pause, driver.State);
            driver.Press(0, Button.Start);
            Assert.Same(match, driver.State);
            Assert.False(music.IsPaused);
            // Closing the pause screen disposes its sprite batch.
            Assert.True(GameDriver.Field<Microsoft.Xna.Framework.Graphics.SpriteBatch>(pause, "spriteBatch").IsDisposed);

            driver.Press(0, Button.Start);
            // Back from the pause screen leaves the match for the lobby.
            driver.Press(0, Button.Back);
            Assert.IsType<LobbyState>(driver.State);
        }

        [Fact]
        public void AnUnpluggedPadFreezesTheMatchUntilItIsBack()
        {
            PlayingState match = Match();
            PongWorld world = World(match);
            string said = Output(() =>
            {
                // Plug is called once to unplug pad one and again, below, to plug it back in.
                driver.Do(() => driver.Pads.Plug(0));
                // Five updates give the game time to print its notice.
                driver.Frames(5);
            });
            Assert.Contains("Disconnected", said);
            Vector2 frozen = world.Balls[0].Position;
            driver.Frames(10);
            // Ten more updates must not move the ball at all.
            Assert.Equal(frozen, world.Balls[0].Position);

            driver.Do(() => driver.Pads.Plug(0));
            // After the pad returns the ball moves again, or leaves and clears the list.
            driver.Until(() => world.Balls.Count == 0 || world.Balls[0].Position != frozen);
        }

        [Fact]
        public void AMatchWithOnePlanetLeftEndsWithTheWinnerAndTrophies()
        {
            PlayingState match = Match();
            Player[] players = Players(match);
            driver.Do(() =>
            {
                // Seats one to three reach DamageMax, leaving only seat four, a computer, in play.
                for (int seat = 0; seat < 3; seat++)
                    players[seat].Damage = PlayingState.DamageMax;
            });
            driver.Until(() => driver.State is WinState);
            EndState end = null;
            // The win screen comes first and then gives way to the end screen.
            driver.Until(() => (end = driver.State as EndState) != null, 20);
            Assert.Equal(players[3].Name, GameDriver.Field<string>(end, "winnerName"));
            // Player one neither hit nor killed anyone, so earns the Pacifist trophy.
            Assert.Equal("Pacifist", GameDriver.Field<Dictionary<PlayerIndex, string>>(end, "trophies")[PlayerIndex.One]);
            driver.Press(0, Button.A);
            Assert.IsType<LobbyState>(driver.State);
        }

        [Fact]
        public void AMatchWithEveryPlanetOutSaysEverybodyDied()
        {
            PlayingState match = Match();
            driver.Do(() =>
            {
                foreach (Player player in Players(match))
                    player.Damage = PlayingState.DamageMax;
            });
            EndState end = null;
            driver.Until(() => (end = driver.State as EndState) != null, 20);
            Assert.Equal("Everybody died :(", GameDriver.Field<string>(end, "message"));
            // Start from any pad, here pad three, leaves the end screen.
            driver.Press(2, Button.Start);
            Assert.IsType<LobbyState>(driver.State);
        }

        [Fact]
        public void EveryCueIsInTheSoundBankAndMusicPausesResumesAndStops()
        {
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Do(() =>
            {
                // Plays each value of SoundFX, so a value with no cue in the sound bank would make
                // the call fail.
                foreach (SoundFX fx in Enum.GetValues(typeof(SoundFX)))
                    SoundManager.Instance.PlayFX(fx);
                SoundManager.Instance.PlayBgm(Bgm.Game, true);
                SoundManager.Instance.PlayBgm(Bgm.MenuAndLobby, true);
            });
            Func<Microsoft.Xna.Framework.Audio.Cue> music = () => GameDriver.Field<Microsoft.Xna.Framework.Audio.Cue>(SoundManager.Instance, "currentBgmCue");
            // Two updates give the music time to start playing.
            driver.Frames(2);
            Assert.True(music().IsPlaying);
            driver.Do(() => SoundManager.Instance.PauseBgm());
            Assert.True(music().IsPaused);
            driver.Do(() => SoundManager.Instance.ResumeBgm());
            Assert.False(music().IsPaused);
            driver.Do(() => SoundManager.Instance.StopBgm());
            // Stopping the music clears the current cue entirely.
            Assert.Null(music());
        }
    }
}

/*
 * Runs the pre-game lobby, where up to four controllers claim the bottom, top, left and right
 * seats of one shared PongWorld. Pressing A seats a HumanPlayer on that controller's paddle. Back
 * or B frees the controller's seat, or leaves the lobby if that controller holds no seat. Per-seat
 * ready flags drive both Render's ready/waiting sprites and the start check, and the players array
 * holds the seated humans. At start, empty seats are filled from computerPlayers, which are built
 * at construction for the same paddles, and the world and players are passed to a LoadingState.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    public class LobbyState : GameState
    {
        private string PressStartMessage = "Press Start";
        private string PressBMessage = "Press A to join and B to exit";
        private Game game;
        ContentManager content;
        private Sprite waitingSprite1;
        private Sprite waitingSprite2;
        private Sprite waitingSprite3;
        private Sprite waitingSprite4;
        private Sprite readySprite1;
        private Sprite readySprite2;
        private Sprite readySprite3;
        private Sprite readySprite4;
        private float regFontScale = 1f;
        private float smallFontScale = 1f;
        SpriteFont font;
        Vector2 PressStartPosition;
        Vector2 PressBPosition;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Indexed by seat: 0 bottom, 1 top, 2 left, 3 right. A null entry is an unclaimed seat.
        /// </summary>
        Player[] players = new Player[4];
        /// <summary>
        /// One computer player per seat, created up front so they can fill unclaimed seats when the
        /// match starts.
        /// </summary>
        private ComputerPlayer[] computerPlayers = new ComputerPlayer[4];
        /// <summary>
        /// The single world whose paddles every human and computer player is bound to; it is passed
        /// on to LoadingState.
        /// </summary>
        PongWorld world = new PongWorld();
        private Rectangle playerOneQuad;
        private Rectangle playerTwoQuad;
        private Rectangle playerThreeQuad;
        private Rectangle playerFourQuad;
        /// <summary>
        /// Recomputed from the four ready flags on every Update; Render uses it to choose which
        /// prompt to show.
        /// </summary>
        private bool hasplayers = false;
        private bool allPlayersReady = false;
        private bool player1Ready = false;
        private bool player2Ready = false;
        private bool player3Ready = false;
        private bool player4Ready = false;
        /// <summary>
        /// Counts X presses. Once it reaches 7, the start check in Update passes without Start or
        /// any seated human, so every seat gets a computer player.
        /// </summary>
        private int secret = 0;

        public LobbyState(GameState parentState, Game game)
            : base(parentState)
        {
            this.game = game;
            content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            // Bottom and top quads are full-width halves, and left and right quads are full-height
            // halves that overlap them. Example for 1280x720 at the origin: bottom
            // (0,360,1280,360), top (0,0,1280,360), left (0,0,640,720), right (640,0,640,720).
            playerOneQuad = new Rectangle(game.GraphicsDevice.Viewport.X, game.GraphicsDevice.Viewport.Height / 2, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height / 2);
            playerTwoQuad = new Rectangle(game.GraphicsDevice.Viewport.X, game.GraphicsDevice.Viewport.Y, playerOneQuad.Width, playerOneQuad.Height);
            playerThreeQuad = new Rectangle(playerTwoQuad.X, playerTwoQuad.Y, game.GraphicsDevice.Viewport.Width / 2, game.GraphicsDevice.Viewport.Height);
            playerFourQuad = new Rectangle(playerThreeQuad.X + playerThreeQuad.Width, playerThreeQuad.Y, playerThreeQuad.Width, playerThreeQuad.Height);
            // Render draws a seat's ready sprite once a player has joined it, and its waiting
            // sprite while it is empty.
            readySprite1 = new StaticSprite(content.Load<Texture2D>("Bottom_Player_ready"));
            readySprite2 = new StaticSprite(content.Load<Texture2D>("Top_Player_ready"));
            readySprite3 = new StaticSprite(content.Load<Texture2D>("Left_Player_ready"));
            readySprite4 = new StaticSprite(content.Load<Texture2D>("Right_Player_ready"));
            waitingSprite1 = new StaticSprite(content.Load<Texture2D>("Bottom_Player_waiting"));
            waitingSprite2 = new StaticSprite(content.Load<Texture2D>("Top_Player_waiting"));
            waitingSprite3 = new StaticSprite(content.Load<Texture2D>("Left_Player_waiting"));
            waitingSprite4 = new StaticSprite(content.Load<Texture2D>("Right_Player_waiting"));
            font = content.Load<SpriteFont>("Go3Large");
            // Scales that make a line of this font RegularFontSize or SmallFontSize times the
            // viewport height tall, both measured on PressStartMessage.
            regFontScale = Globals.RegularFontSize * game.GraphicsDevice.Viewport.Height / font.MeasureString(PressStartMessage).Y;
            smallFontScale = Globals.SmallFontSize * game.GraphicsDevice.Viewport.Height / font.MeasureString(PressStartMessage).Y;
            // Each prompt is centred in the viewport by taking its scaled size from the viewport
            // size and halving it. Both prompts share that centre, and Render shows only one of
            // them at a time.
            PressStartPosition = new Vector2(game.GraphicsDevice.Viewport.X + (game.GraphicsDevice.Viewport.Width - (int)(font.MeasureString(PressStartMessage).X * regFontScale)) / 2, game.GraphicsDevice.Viewport.Y + (game.GraphicsDevice.Viewport.Height - (int)(font.MeasureString(PressStartMessage).Y * regFontScale)) / 2);
            PressBPosition = new Vector2(game.GraphicsDevice.Viewport.X + (game.GraphicsDevice.Viewport.Width - (int)(font.MeasureString(PressBMessage).X * regFontScale)) / 2, game.GraphicsDevice.Viewport.Y + (game.GraphicsDevice.Viewport.Height - (int)(font.MeasureString(PressBMessage).Y * regFontScale)) / 2);
            // Clears the ComputerPlayer name record before the four computer players below are
            // created.
            ComputerPlayer.ClearUsedNames();
            computerPlayers[0] = new ComputerPlayer(world.BottomPaddle, world);
            computerPlayers[1] = new ComputerPlayer(world.TopPaddle, world);
            computerPlayers[2] = new ComputerPlayer(world.LeftPaddle, world);
            computerPlayers[3] = new ComputerPlayer(world.RightPaddle, world);
        }

        public override GameState Update(GameTime gameTime)
        {
            // All eight seat sprites are updated every frame, including those not being drawn.
            waitingSprite1.Update(gameTime);
            waitingSprite2.Update(gameTime);
            waitingSprite3.Update(gameTime);
            waitingSprite4.Update(gameTime);
            readySprite1.Update(gameTime);
            readySprite2.Update(gameTime);
            readySprite3.Update(gameTime);
            readySprite4.Update(gameTime);

            // Only the one controller reported by AnyPlayerButtonClick is seated per frame.
            // Pressing A again on a seated controller replaces its HumanPlayer with a new one and
            // plays the sound again.
            Gamepad joiner = Gamepad.AnyPlayerButtonClick(Buttons.A);
            if (joiner != null)
            {
                if (joiner == Gamepad.PlayerOne)
                {
                    // Each controller has a fixed seat: PlayerOne the bottom paddle, Two the top,
                    // Three the left and Four the right.
                    players[0] = new HumanPlayer(world.BottomPaddle, Gamepad.PlayerOne, PlayerIndex.One);
                    player1Ready = true;
                    hasplayers = true;
                    SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                }
                else if (joiner == Gamepad.PlayerTwo)
                {
                    players[1] = new HumanPlayer(world.TopPaddle, Gamepad.PlayerTwo, PlayerIndex.Two);
                    player2Ready = true;
                    hasplayers = true;
                    SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                }
                else if (joiner == Gamepad.PlayerThree)
                {
                    players[2] = new HumanPlayer(world.LeftPaddle, Gamepad.PlayerThree, PlayerIndex.Three);
                    player3Ready = true;
                    hasplayers = true;
                    SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                }
                else if (joiner == Gamepad.PlayerFour)
                {
                    players[3] = new HumanPlayer(world.RightPaddle, Gamepad.PlayerFour, PlayerIndex.Four);
                    player4Ready = true;
                    hasplayers = true;
                    SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                }
            }
            // Recomputed from the flags, so a seat freed by Backout on the previous frame is
            // reflected here.
            hasplayers = player1Ready || player2Ready || player3Ready || player4Ready;
            allPlayersReady = player1Ready && player2Ready && player3Ready && player4Ready;
            // && binds tighter than ||, so the condition reads as (Start pressed and someone
            // seated) or secret equal to 7.
            if (Gamepad.AnyPlayerButtonClick(Buttons.Start) != null && hasplayers || secret == 7)
            {
                SoundManager.Instance.PlayFX(SoundFX.MenuSelect);
                // Start game
                for (int playerIndex = 0; playerIndex < players.Length; playerIndex++)
                {
                    if (players[playerIndex] == null)
                    {
                        players[playerIndex] = computerPlayers[playerIndex];
                    }
                }
                return new LoadingState(ParentState, game, world, players);
            }
            else
            {
                // Back or B is only looked at on frames where the match does not start.
                Gamepad backout = Gamepad.AnyPlayerButtonClick(Buttons.Back, Buttons.B);
                if (backout != null)
                {
                    // When the pressing controller held no seat, the lobby exits to its parent, or
                    // to a new MainMenuState if there is no parent. When Backout freed a seat
                    // instead, only the navigate sound plays and the lobby stays open.
                    if (Backout(backout))
                    {
                        if (ParentState == null)
                        {
                            return new MainMenuState(ParentState, game);
                        }
                        return ParentState;
                    }
                    else
                    {
                        SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                    }
                }
            }
            // X is only counted on frames that do not leave the lobby, and the count is tested
            // before this increment, so reaching 7 starts the match on the next Update.
            if (Gamepad.AnyPlayerButtonClick(Buttons.X) != null)
            {
                secret++;
            }
            return this;
        }

        /// <summary>
        /// Maps the pressing controller to its seat. A seated controller is unseated and false is
        /// returned, which keeps the lobby open; an unseated one returns true, which tells Update
        /// to leave. A controller matching none of the four also returns false.
        /// </summary>
        private bool Backout(Gamepad backout)
        {
            if (backout == Gamepad.PlayerOne)
            {
                if (player1Ready)
                {
                    player1Ready = false;
                    players[0] = null;
                    return false;
                }
                return true;
            }
            if (backout == Gamepad.PlayerTwo)
            {
                if (player2Ready)
                {
                    player2Ready = false;
                    players[1] = null;
                    return false;
                }
                return true;
            }
            if (backout == Gamepad.PlayerThree)
            {
                if (player3Ready)
                {
                    player3Ready = false;
                    players[2] = null;
                    return false;
                }
                return true;
            }
            if (backout == Gamepad.PlayerFour)
            {
                if (player4Ready)
                {
                    player4Ready = false;
                    players[3] = null;
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            if (player1Ready)
            {
                spriteBatch.Draw(readySprite1.Texture, playerOneQuad, readySprite1.SourceRectangle, Color.White);
                // Shows the Gamertag of the gamer signed in at that index, or "Player 1" when
                // nobody is signed in there.
                string playerOneName = Gamer.SignedInGamers[PlayerIndex.One] == null ? "Player 1" : Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
                Vector2 playerOneNameSize = font.MeasureString(playerOneName);
                // The name is centred horizontally and placed 45% of the way down the bottom quad,
                // with half its measured size as the origin.
                spriteBatch.DrawString(font, playerOneName, new Vector2(playerOneQuad.Left + playerOneQuad.Width / 2, playerOneQuad.Y + (int)(playerOneQuad.Height * 0.45f)), Color.Gray, 0f,
                    playerOneNameSize / 2, regFontScale, SpriteEffects.None, 1f);
            }
            else
            {
                spriteBatch.Draw(waitingSprite1.Texture, playerOneQuad, waitingSprite1.SourceRectangle, Color.White);
            }

            if (player2Ready)
            {
                spriteBatch.Draw(readySprite2.Texture, playerTwoQuad, readySprite2.SourceRectangle, Color.White);
                string playerTwoName = Gamer.SignedInGamers[PlayerIndex.Two] == null ? "Player 2" : Gamer.SignedInGamers[PlayerIndex.Two].Gamertag;
                Vector2 playerTwoNameSize = font.MeasureString(playerTwoName);
                // For the top seat the 45% is measured up from the quad's bottom, mirroring the
                // bottom seat. At 720 tall the bottom name lands at Y = 522 and the top name at Y
                // = 198.
                spriteBatch.DrawString(font, playerTwoName, new Vector2(playerTwoQuad.Left + playerTwoQuad.Width / 2, playerTwoQuad.Bottom - (int)(playerTwoQuad.Height * 0.45f)), Color.Gray, 0f,
                    playerTwoNameSize / 2, regFontScale, SpriteEffects.None, 1f);
            }
            else
            {
                spriteBatch.Draw(waitingSprite2.Texture, playerTwoQuad, waitingSprite2.SourceRectangle, Color.White);
            }

            if (player3Ready)
            {
                spriteBatch.Draw(readySprite3.Texture, playerThreeQuad, readySprite3.SourceRectangle, Color.White);
                string playerThreeName = Gamer.SignedInGamers[PlayerIndex.Three] == null ? "Player 3" : Gamer.SignedInGamers[PlayerIndex.Three].Gamertag;
                Vector2 playerThreeNameSize = font.MeasureString(playerThreeName);
                // Setting the origin at the text's right edge right-aligns the name a quarter of
                // the quad's width in from its right side. The right seat below left-aligns from a
                // quarter in from its left side, so for a 1280-wide screen the names end at X =
                // 480 and start at X = 800.
                spriteBatch.DrawString(font, playerThreeName, new Vector2(playerThreeQuad.Right - (int)(playerThreeQuad.Width * .25f), playerThreeQuad.Y + (int)(playerThreeQuad.Height * 0.5f)), Color.Gray, 0f,
                    new Vector2(playerThreeNameSize.X, playerThreeNameSize.Y / 2), regFontScale, SpriteEffects.None, 1f);
            }
            else
            {
                spriteBatch.Draw(waitingSprite3.Texture, playerThreeQuad, waitingSprite3.SourceRectangle, Color.White);
            }

            if (player4Ready)
            {
                spriteBatch.Draw(readySprite4.Texture, playerFourQuad, readySprite4.SourceRectangle, Color.White);
                string playerFourName = Gamer.SignedInGamers[PlayerIndex.Four] == null ? "Player 4" : Gamer.SignedInGamers[PlayerIndex.Four].Gamertag;
                Vector2 playerFourNameSize = font.MeasureString(playerFourName);
                spriteBatch.DrawString(font, playerFourName, new Vector2(playerFourQuad.Left + (int)(playerFourQuad.Width * .25f), playerFourQuad.Y + (int)(playerFourQuad.Height * 0.5f)), Color.Gray, 0f,
                    new Vector2(0, playerFourNameSize.Y / 2), regFontScale, SpriteEffects.None, 1f);
            }
            else
            {
                spriteBatch.Draw(waitingSprite4.Texture, playerFourQuad, waitingSprite4.SourceRectangle, Color.White);
            }

            // The Start prompt appears only once a seat is taken; until then the join/exit prompt
            // is shown.
            if (hasplayers)
            {
                spriteBatch.DrawString(font, PressStartMessage, PressStartPosition, Color.White, 0f, Vector2.Zero, regFontScale, SpriteEffects.None, 0f);
            }
            else
            {
                spriteBatch.DrawString(font, PressBMessage, PressBPosition, Color.White, 0f, Vector2.Zero, regFontScale, SpriteEffects.None, 0f);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Unloads the assets loaded through this lobby's own ContentManager and releases its
        /// sprite batch.
        /// </summary>
        public override void Dispose()
        {
            content.Unload();
            spriteBatch.Dispose();
        }
    }
}

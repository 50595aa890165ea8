/*
 * Runs the main match screen of a four-paddle game. Each Update advances the sprites, players and
 * the PongWorld, then decides whether to stay active or hand control to a ready countdown, pause
 * or win state. Render draws the background, planets, balls, power-ups, animations and ships by
 * mapping the world's unit-square coordinates into a square playing area. World events feed
 * handlers that keep two per-ball dictionaries and a list of one-shot animations in step with what
 * the world creates and destroys. A player's Damage picks the planet frame drawn for that side and
 * drives the game-over test, and Dispose detaches the handlers attached in the constructor and
 * first Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace BrariRa.Pong
{
    /// <summary>
    /// Game state for live play. Update returns this to stay active, or another GameState
    /// (ReadyState, PauseState, WinState) to switch to it.
    /// </summary>
    public class PlayingState : GameState
    {
        /// <summary>
        /// Number of stepped backgrounds the YoDawg cheat walks through. Once the level reaches
        /// this cap, each further use restores the default looping background.
        /// </summary>
        const int yodawgMax = 5;
        /// <summary>
        /// Damage at or above which a player counts as out. It is also the highest index into
        /// planetSprites, which holds DamageMax + 1 = 4 frames.
        /// </summary>
        public const int DamageMax = 3;
        /// <summary>
        /// False means the next Update returns a ReadyState countdown. It is set true just before
        /// that state is returned.
        /// </summary>
        bool isReady;
        /// <summary>
        /// One looping planet sprite per damage level. Render indexes it by the owning player's
        /// Damage, 0 to 3.
        /// </summary>
        Sprite[] planetSprites = new Sprite[4];
        PongWorld world;
        Game game;
        Sprite paddleSprite, expandedPaddleSprite;
        /// <summary>
        /// A private ContentManager, so the Unload call in Dispose releases only assets this state
        /// loaded through it.
        /// </summary>
        ContentManager content;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Square region centred in the viewport, 80% of the shorter side. World coordinates in
        /// 0..1 are scaled into it by TranslateFromDomain.
        /// </summary>
        Rectangle playingArea;
        /// <summary>
        /// The two clipping rectangles fill the viewport to the left and right of backgroundRect.
        /// They are drawn with a black texture in the game-object batch.
        /// </summary>
        Rectangle leftClippingPlane;
        Rectangle rightClippingPlane;
        Texture2D clippingPlaneTexture;
		Player[] players;
        /// <summary>
        /// Damage a ball deals when it leaves through a player's side. BallCreatedHandler sets it
        /// to 1, power-up activations receive this dictionary, and BallDiedHandler removes the
        /// entry.
        /// </summary>
        Dictionary<Ball, int> damageDictionary;
        /// <summary>
        /// Sprite for every live ball and power-up. Render looks each world object up here with the
        /// indexer, so a missing entry would throw KeyNotFoundException.
        /// </summary>
        Dictionary<PhysicalObject, Sprite> spriteDictionary;
        Sprite background;
        /// <summary>
        /// Maps a power-up's runtime type to its sprite description. A type not listed here makes
        /// PowerUpCreatedHandler throw on lookup.
        /// </summary>
        Dictionary<Type, SpriteMetaData> powerUpSpriteMetas;
        SpriteMetaData[] explosionMetas;
        /// <summary>
        /// Explosion animations currently playing. Each one removes itself through
        /// AnimationEndedHandler.
        /// </summary>
        List<OneTimeAnimation> animations;
        /// <summary>
        /// Planet rectangles set by CalculatePlanetRects. Planets are drawn with the origin at the
        /// source centre, so X and Y here are the planet centres.
        /// </summary>
        public Rectangle bottomPlanetRect, leftPlanetRect, topPlanetRect, rightPlanetRect;
        Rectangle backgroundRect;
        Effect gravityEffect;
        /// <summary>
        /// Seconds of play accumulated in Update, passed to both shaders as "pulse".
        /// </summary>
        float secondAccumulator = 0;
        /// <summary>
        /// Copies of each paddle's gravity, refreshed every Update, so Render only reads fields
        /// when setting the "power" parameter.
        /// </summary>
        float gravityPower1;
        float gravityPower2;
        float gravityPower3;
        float gravityPower4;
        Effect paddleEffect;
        /// <summary>
        /// Guards the one-time setup in the first Update: music, cheat subscription and background
        /// queueing.
        /// </summary>
        bool hasLoaded = false;
        /// <summary>
        /// How many stepped backgrounds the YoDawg cheat has shown, from 0 up to yodawgMax.
        /// </summary>
        int yodawgLevel = 0;
        readonly Color bottomTint = new Color(26, 255, 197);
        /// <summary>
        /// Lets Update tell ReadyState whether this is the opening countdown or one after the field
        /// emptied.
        /// </summary>
        bool isFirstReady = true;
        bool teambg = false;
        /// <summary>
        /// Keeps the disconnect message box from being reopened every frame while a controller
        /// stays unplugged.
        /// </summary>
        bool showingDisconnectMessage = false;
        /// <summary>
        /// Refilled each Update with the players whose Damage is below DamageMax. The list is
        /// reused instead of being reallocated.
        /// </summary>
        List<Player> alivePlayers;

        #region Ball Storm
        /// <summary>
        /// True when no HumanPlayer is in the match. In that case the game does not end just
        /// because no humans are alive.
        /// </summary>
        bool isDemo;
        Player stormLord;
        /// <summary>
        /// Balls still to spawn in the BallStorm cheat, one every 250 ms.
        /// </summary>
        int storm = 0;
        /// <summary>
        /// Total game milliseconds at the last storm spawn, used to space spawns 250 ms apart.
        /// </summary>
        double stormLastBall = 0;
        #endregion

        #region Meteor List
        /// <summary>
        /// Cycles through ballSpriteMetas so consecutive balls get different looks.
        /// </summary>
        int rotatingBallCounter = 0;
        /// <summary>
        /// The current ball look set. The PetHeads cheat replaces it with cheatBallSpriteMetas,
        /// which changes only balls created afterwards.
        /// </summary>
        SpriteMetaData[] ballSpriteMetas;
        #endregion

        #region Pet Head List
        SpriteMetaData[] cheatBallSpriteMetas;
        #endregion

        public PlayingState(GameState parentState, Game game, PongWorld world, Player[] players)
            : base(parentState)
        {
            this.isReady = false;
            this.game = game;
            this.world = world;
            this.content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
            this.players = players;
            this.spriteDictionary = new Dictionary<PhysicalObject, Sprite>(3);
            this.damageDictionary = new Dictionary<Ball, int>(3);
            this.animations = new List<OneTimeAnimation>(3);
            // Example: for a 1280x720 viewport, min = (int)(720 * .8) = 576, so playingArea is
            // (352, 72, 576, 576).
            int min = (int)(Math.Min(game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height) * .8f);
            this.playingArea = new Rectangle(
                (game.GraphicsDevice.Viewport.Width - min) / 2,
                (game.GraphicsDevice.Viewport.Height - min) / 2,
                min,
                min);
            // The background is 1.2 times the playing area, offset by 10% on each side and then
            // nudged by one pixel. With a 576 area it is 691x691 at (295, 15): 352 - 57.6 = 294.4
            // truncates to 294, plus 1.
            this.backgroundRect.Width = (int)(1.2f * this.playingArea.Width);
            this.backgroundRect.Height = (int)(1.2f * this.playingArea.Height);
            this.backgroundRect.X = (int)(this.playingArea.X - (.1f)* this.playingArea.Width);
            this.backgroundRect.Y = (int)(this.playingArea.Y - (.1f) * this.playingArea.Height);
            this.backgroundRect.X += 1;
            this.backgroundRect.Y += 1;
            // Each side bar is the viewport width left over by the background, halved. For a 1280
            // width with a 691 background, the left bar is 294 wide at X 0, and the right bar
            // starts at 0 + 294 + 691 = 985.
            this.leftClippingPlane = new Rectangle(
                game.GraphicsDevice.Viewport.X,
                game.GraphicsDevice.Viewport.Y,
                (game.GraphicsDevice.Viewport.Width - backgroundRect.Width) / 2,
                game.GraphicsDevice.Viewport.Height);
            rightClippingPlane = leftClippingPlane;
            rightClippingPlane.X += leftClippingPlane.Width + backgroundRect.Width;
            this.alivePlayers = new List<Player>(players);
            Load();
            CalculatePlanetRects();
            // Multicast handlers run in subscription order. BallOutOfBoundsHandler must run before
            // BallDiedHandler, because DamagePlayer reads damageDictionary[ball] and
            // BallDiedHandler removes that entry.
            this.world.BallOutOfBounds += new BallEventHandler(this.BallOutOfBoundsHandler);
            this.world.BallOutOfBounds += new BallEventHandler(this.BallDiedHandler);
            this.world.BallDiedOnField += new BallEventHandler(this.BallDiedHandler);
            this.world.BallDiedOnField += new BallEventHandler(this.BallExplodedHandler);
            this.world.BallCreated += new BallEventHandler(this.BallCreatedHandler);
            this.world.PowerUpCaptured += new PowerUpEventHandler(this.PowerUpCapturedHandler);
            this.world.PowerUpCreated += new PowerUpEventHandler(this.PowerUpCreatedHandler);
            // Any HumanPlayer in the list turns demo mode off.
            this.isDemo = true;
            foreach (Player player in players)
            {
                if (player is HumanPlayer)
                {
                    isDemo = false;
                    break;
                }
            }
        }
        /// <summary>
        /// Places the four planets around the viewport centre, 60% of the playing area away, pulled
        /// back by half of 20%. Example with a 576 area and a 1280x720 viewport: midX 640, midY
        /// 360, width 345, height 115. Bottom Y = 360 + 345 - 57 = 648, top Y = 72, left X = 352,
        /// right X = 928. All four rectangles are 576 wide and 115 tall; the side planets become
        /// vertical through the 90 and 270 degree rotations in Render.
        /// </summary>
        private void CalculatePlanetRects()
        {
            int sizeAdj = (int)(playingArea.Width * .2f);
            int height = (int)(playingArea.Height * .2f);
            int width = (int)(playingArea.Width * .6f);
            int longestBoundary = (int)(playingArea.Height * .6f);
            int midX = (int)(game.GraphicsDevice.Viewport.X + game.GraphicsDevice.Viewport.Width / 2f);
            int midY = (int)(game.GraphicsDevice.Viewport.Y + game.GraphicsDevice.Viewport.Height / 2f);
            bottomPlanetRect = new Rectangle(midX, midY + width - height / 2, playingArea.Width, height);
            leftPlanetRect = new Rectangle(midX - longestBoundary + sizeAdj / 2, midY, playingArea.Width, height);
            topPlanetRect = new Rectangle(midX, midY - width + height / 2, playingArea.Width, height);
            rightPlanetRect = new Rectangle(midX + longestBoundary - sizeAdj / 2, midY, playingArea.Width, height);
        }

        /// <summary>
        /// Applies a cheat raised by Cheats. It is subscribed on the first Update and detached in
        /// Dispose.
        /// </summary>
        public void CheatEnabledHandler(object sender, CheatEventArgs args)
        {
            switch (args.Cheat)
            { 
                case CheatType.YoDawg:
                    // Steps through yodawg1 up to yodawg5. Once the level reaches the cap, the
                    // level stays there and the default filmstrip background is reloaded each
                    // time.
                    if (yodawgLevel < yodawgMax)
                    {
                        yodawgLevel++;
                        background = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.Static, "yodawg" + yodawgLevel.ToString()));
                    }
                    else
                    {
                        background = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip,
                            "Filmstrip\\Background_" + 0, 4, 1024, 768, 20));
                    }
                    break;
                case CheatType.Heal:
                    // Uses a throwaway power-up placed at (-1, -1) only to run its Activate logic
                    // on the cheating player. No ball is passed.
                    HealPowerUp heal = new HealPowerUp(new Vector2(-1), Vector2.Zero, 0, 0);
                    heal.Activate(world, playingArea, players, args.Player, null, damageDictionary, spriteDictionary, animations);
                    break;
                case CheatType.Fire:
                    // Applies double damage to every ball currently on the field, one temporary
                    // power-up per ball.
                    foreach (Ball ball in world.Balls)
                    {
                        DoubleDamagePowerUp dd = new DoubleDamagePowerUp(new Vector2(-1), Vector2.Zero, 0, 0);
                        dd.Activate(world, playingArea, players, args.Player, ball, damageDictionary, spriteDictionary, animations);
                    }
                    break;
                case CheatType.PetHeads:
                    ballSpriteMetas = cheatBallSpriteMetas;
                    break;
                case CheatType.Extend:
                    args.Player.paddle.Expand();
                    break;
                // Update spawns these 50 balls 250 ms apart. Every player's Damage is set to -1
                // for the duration and reset to 0 once the count reaches zero.
                case CheatType.BallStorm:
                    storm = 50;
                    foreach (Player player in players)
                        player.Damage = -1;
                    break;
                // Each use toggles between the static team background and the default filmstrip.
                case CheatType.Team:
                    if (teambg)
                    {
                        background = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip,
                            "Filmstrip\\Background_" + 0, 4, 1024, 768, 20));
                    }
                    else
                    {
                        background = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.Static, "team"));
                    }
                    teambg = !teambg;
                    break;
            }
        }

        /// <summary>
        /// Order matters here. Time stats come first, then the inactive check, first-run setup, the
        /// disconnect freeze, timers and gravity, the storm, the ready countdown, object updates,
        /// pause, and finally the game-over test.
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            // Counted before the inactive check, so frames with the window inactive also add to
            // the total.
            StatisticsManager.Instance.totalGameTime += gameTime.ElapsedGameTime;

            // Do not update if the game window is inactive.
            if (!game.IsActive)
                return this;

            // This setup runs here rather than in the constructor, so music and cheats start only
            // once the state is actually updated.
            if (!hasLoaded)
            {
                hasLoaded = true;
                SoundManager.Instance.PlayBgm(Bgm.Game, true);
                Cheats.CheatEnabled += new CheatEventHandler(this.CheatEnabledHandler);
                // Queues the static yodawg1 to yodawg5 sprites with SpriteMetaData's background
                // loader, matching the names the YoDawg cheat loads later.
                for (int i = 0; i < yodawgMax; i++)
                    SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.Static, "yodawg" + (i + 1).ToString()));
            }

            #region Controller Check
            // Stops at the first player reporting a disconnect. Play freezes only when that player
            // is a HumanPlayer; otherwise the as-cast yields null.
            HumanPlayer disco = null;
            for (int i = 0; i < players.Length; ++i)
            {
                if (!players[i].IsConnected())
                {
                    disco = players[i] as HumanPlayer;
                    break;
                }
            }
            // While a human controller is unplugged, every frame returns here with nothing
            // updated. Guide.BeginShowMessageBox opens the box without waiting, and the flag
            // prevents reopening it.
            if (disco != null)
            {
                if (!showingDisconnectMessage)
                {
                    showingDisconnectMessage = true;
                    Guide.BeginShowMessageBox(disco.playerIndex, "Disconnected",
                        string.Format("{0}, your controller has disconnected.  Please reconnect it to continue the game.", disco.Name),
                        new string[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                }
                return this;
            }
            // Cleared once controllers are back, so a later disconnect shows the message again.
            showingDisconnectMessage = false;
            #endregion

            #region Time Updates
            secondAccumulator += (float)gameTime.ElapsedGameTime.TotalSeconds;
            #endregion

            #region Gravity Accumulation
            // Reads players[0] to players[3], so the match expects at least four players.
            this.gravityPower1 = this.players[0].paddle.gravity;
            this.gravityPower2 = this.players[1].paddle.gravity;
            this.gravityPower3 = this.players[2].paddle.gravity;
            this.gravityPower4 = this.players[3].paddle.gravity;
            #endregion

            #region Ball Storm
            // Example: 50 balls at one per 250 ms fill the field over about 12.5 seconds. The
            // spawn that takes storm to 0 also resets every player's Damage to 0.
            if (storm > 0)
            {
                if (gameTime.TotalGameTime.TotalMilliseconds - stormLastBall >= 250)
                {
                    world.AddBall();
                    stormLastBall = gameTime.TotalGameTime.TotalMilliseconds;
                    storm--;
                    if (storm == 0)
                        foreach (Player player in players)
                            player.Damage = 0;
                }
            }
            #endregion

            #region Ready
            // isReady is set before ReadyState is returned, so coming back to this state does not
            // start another countdown. The game-over test below clears it again once no balls
            // are left, which triggers a fresh countdown.
            if (!isReady)
            {
                // Both branches set isReady and return a ReadyState with this as parent. Only the
                // isFirstReady flag passed along differs.
                if (isFirstReady)
                {
                    isFirstReady = false;
                    isReady = true;
                    return new ReadyState(
                        parentState: this,
                        game: this.game,
                        world: this.world,
                        isFirstReady: true);
                }
                else
                {
                    isReady = true;
                    return new ReadyState(
                        parentState: this,
                        game: this.game,
                        world: this.world,
                        isFirstReady: false);
                }
            }
            #endregion

            #region Update game objects
            // These updates finish before world.Update. Its BallCreated and PowerUpCreated events
            // add to spriteDictionary, and changing that dictionary during this foreach would
            // throw.
            foreach (KeyValuePair<PhysicalObject, Sprite> entry in this.spriteDictionary)
            {
                entry.Value.Update(gameTime);
            }
            // Indexing rather than foreach means an animation removing itself from the list during
            // this loop does not throw.
            for (int i = 0; i < animations.Count; i++)
                animations[i].Update(gameTime);
            for (int i = 0; i < planetSprites.Length; ++i)
            {
                planetSprites[i].Update(gameTime);
            }
            for (int i = 0; i < players.Length; ++i)
            {
                players[i].Update(gameTime);
            }
            this.background.Update(gameTime);
            // Moves balls and raises the world events handled below, which can deal damage and add
            // or remove sprites.
            world.Update(gameTime);
            #endregion

            // Test to pause the game.
            Gamepad pauser = Gamepad.AnyPlayerButtonClick(Buttons.Start);
            // Pauses the music, plays the pause sound, then pauses other effects. PauseState gets
            // this state as parent along with the gamepad that pressed Start.
            if (pauser != null)
            {
                SoundManager.Instance.PauseBgm();
                SoundManager.Instance.PlayUninterruptibleFX(SoundFX.Pause);
                SoundManager.Instance.PauseFX();
                return new PauseState(this, game, pauser);
            }

            #region Game Over Test
            // Test to leave the game to show the final score.
            this.alivePlayers.Clear();
            // Rebuilds the alive list from scratch each frame.
            for (int i = 0; i < players.Length; ++i)
            {
                if (players[i].Damage < DamageMax)
                {
                    this.alivePlayers.Add(players[i]);
                }
            }
            // An empty field clears isReady, so the next Update starts a fresh countdown. The
            // game-over test below still runs this frame and takes precedence.
            if (world.Balls.Count <= 0)
            {
                isReady = false;
            }
            // winner ends as the last alive player in list order. It is null when no one is alive.
            int humanalive = 0;
            Player winner = null;
            for (int i = 0; i < alivePlayers.Count; i++)
            {
                if (alivePlayers[i] is HumanPlayer)
                    humanalive++;
                winner = alivePlayers[i];
            }
            // Ends when at most one player is left, or, outside demo mode, when no human is alive.
            // Example: two AI players alive with every human out ends the match, and winner is the
            // later AI in the list.
            if (alivePlayers.Count <= 1 || (humanalive <= 0 && !isDemo))
            {
                SoundManager.Instance.StopBgm();
                SoundManager.Instance.PlayFX(SoundFX.GameOver);
                // Starts from all sides and XORs out the winner's side. With no winner, all four
                // sides count as dead.
                Sides deadSides = Sides.All;
                if (winner != null && winner.paddle == world.TopPaddle)
                    deadSides ^= Sides.Top;
                else if (winner != null && winner.paddle == world.BottomPaddle)
                    deadSides ^= Sides.Bottom;
                else if (winner != null && winner.paddle == world.LeftPaddle)
                    deadSides ^= Sides.Left;
                else if (winner != null && winner.paddle == world.RightPaddle)
                    deadSides ^= Sides.Right;

                return new WinState(this, game, deadSides, winner, players);
            }
            #endregion

            return this;
        }


        /// <summary>
        /// Uses several SpriteBatch Begin/End pairs because each shader effect is bound per batch.
        /// Draw order is background, planets, game objects with side bars, then the four ships.
        /// </summary>
        public override void Render()
        {
            Vector2 origin = Vector2.Zero;
            Rectangle bounds = Rectangle.Empty;
            Rectangle destination = Rectangle.Empty;
            Sprite temp = null;
            int minPaddleDim = 0;

            /* Notes to avoid in game state render function:
             * - Do not update any data, only read the data
             * - Since data is not updated here, multihreading can occur
             * */

            this.spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
            // Clearing after Begin is fine because a non-immediate SpriteBatch submits nothing
            // until End.
            spriteBatch.GraphicsDevice.Clear(Color.Black);

            #region Background
            spriteBatch.Draw(
                texture: background.Texture,
                destinationRectangle: backgroundRect,
                sourceRectangle: background.SourceRectangle,
                color: Color.White,
                rotation: 0,
                origin: Vector2.Zero,
                effects: SpriteEffects.None,
                layerDepth: 1f);
            #endregion
            this.spriteBatch.End();
         
            #region Renders planets; which are in rect space
            // pulse is shared by the four planets; power is set per planet inside the loop.
            gravityEffect.Parameters["pulse"].SetValue(this.secondAccumulator);
			// Each pass of the current technique redraws all four planets, one batch per planet.
			foreach (var pass in gravityEffect.CurrentTechnique.Passes)
	        {
                // These individual steps make the code easier to read. Additionally, these steps get us headed
                // in the right direction for per-pixel gravity.
                #region Bottom Planet - Player 1
                gravityEffect.Parameters["power"].SetValue(this.gravityPower1);
                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, gravityEffect);
                // The frame comes from the Damage of the player owning that paddle, so
                // PaddleToPlayer must find a player and Damage must be a valid index into
                // planetSprites.
                temp = planetSprites[PaddleToPlayer(world.BottomPaddle).Damage];
                // Origin at the source centre makes the planet rotate about its centre and sit
                // centred on the rectangle's X and Y.
                origin.X = temp.SourceRectangle.Width / 2;
                origin.Y = temp.SourceRectangle.Height / 2;
                this.spriteBatch.Draw(
                    texture: temp.Texture,
                    destinationRectangle: bottomPlanetRect,
                    sourceRectangle: temp.SourceRectangle,
                    color: Color.White,
                    rotation: MathHelper.ToRadians(0),
                    origin: origin,
                    effects: SpriteEffects.None,
                    layerDepth: .9f);
                this.spriteBatch.End();
                #endregion

                #region Top Planet - Player 2
                gravityEffect.Parameters["power"].SetValue(this.gravityPower2);
                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, gravityEffect);
                temp = planetSprites[PaddleToPlayer(world.TopPaddle).Damage];
                origin.X = temp.SourceRectangle.Width / 2;
                origin.Y = temp.SourceRectangle.Height / 2;
                this.spriteBatch.Draw(
                    texture: temp.Texture,
                    destinationRectangle: topPlanetRect,
                    sourceRectangle: temp.SourceRectangle,
                    color: Color.White,
                    rotation: MathHelper.ToRadians(180),
                    origin: origin,
                    effects: SpriteEffects.None,
                    layerDepth: .9f);
                this.spriteBatch.End();
                #endregion

                #region Left Planet - Player 3
                gravityEffect.Parameters["power"].SetValue(this.gravityPower3);
                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, gravityEffect);
                temp = planetSprites[PaddleToPlayer(world.LeftPaddle).Damage];
                origin.X = temp.SourceRectangle.Width / 2;
                origin.Y = temp.SourceRectangle.Height / 2;
                this.spriteBatch.Draw(
                    texture: temp.Texture,
                    destinationRectangle: leftPlanetRect,
                    sourceRectangle: temp.SourceRectangle,
                    color: Color.White,
                    rotation: MathHelper.ToRadians(90),
                    origin: origin,
                    effects: SpriteEffects.None,
                    layerDepth: .9f);
                this.spriteBatch.End();
                #endregion

                #region Right Planet - Player 4
                gravityEffect.Parameters["power"].SetValue(this.gravityPower4);
                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, gravityEffect);
                temp = planetSprites[PaddleToPlayer(world.RightPaddle).Damage];
                origin.X = temp.SourceRectangle.Width / 2;
                origin.Y = temp.SourceRectangle.Height / 2;
                this.spriteBatch.Draw(
                    texture: temp.Texture,
                    destinationRectangle: rightPlanetRect,
                    sourceRectangle: temp.SourceRectangle,
                    color: Color.White,
                    rotation: MathHelper.ToRadians(270),
                    origin: origin,
                    effects: SpriteEffects.None,
                    layerDepth: .9f);
                this.spriteBatch.End();
                #endregion
        } // Closes foreach effect pass
     
            #endregion
            #region Renders the objects in the game space
            this.spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);

            // The size comes from the ball's Bounds. The draw point is replaced by the ball's
            // Position in pixels, and the origin is the sprite centre, so the ball is centred on
            // Position. Example: Position (0.5, 0.5) in a 576 area at (352, 72) draws centred at
            // (640, 360).
            for (int i = 0; i < this.world.Balls.Count; i++)
            {
                // BallCreatedHandler added this entry when the world raised BallCreated.
                temp = spriteDictionary[world.Balls[i]];

                TranslateFromDomain(world.Balls[i], ref bounds, ref origin);

                bounds.X = (int)origin.X;
                bounds.Y = (int)origin.Y;

                origin.X = temp.SourceRectangle.Width / 2f;
                origin.Y = temp.SourceRectangle.Height / 2f;


                this.spriteBatch.Draw(temp.Texture,
                    bounds, // rect
                    temp.SourceRectangle,
                    Color.White, // tint
                    0, // rotation (radians)
                    origin, // rotation origin
                    SpriteEffects.None,
                    0f // depth
                    );
            }
            
            // Only power-ups flagged IsOnScreen are drawn, at 1.5 times their domain size.
            // Example: 40x40 bounds give width 20, so X = Position.X - 10 and the drawn size is
            // 60x60.
            for (int i = 0; i < world.PowerUps.Count; i++)
            {
                PowerUp powerUp = world.PowerUps[i];
                if (powerUp.IsOnScreen)
                {
                    temp = spriteDictionary[powerUp];

                    TranslateFromDomain(powerUp, ref bounds, ref origin);

                    int width = bounds.Width / 2;
                    int height = bounds.Height / 2;

                    bounds.X = (int)origin.X - width/2;
                    bounds.Y = (int)origin.Y - height/2;
                    bounds.Width += width;
                    bounds.Height += height;

                    origin.X = temp.SourceRectangle.Width / 2f;
                    origin.Y = temp.SourceRectangle.Height / 2f;

                    this.spriteBatch.Draw(temp.Texture,
                        bounds, // rect
                        temp.SourceRectangle,
                        Color.White, // tint
                        0, // rotation (radians)
                        origin, // rotation origin
                        SpriteEffects.None,
                        0f // depth
                        );
                }
            }

			// Each animation carries its own rectangle, origin and rotation, set by DamagePlayer
			// or BallExplodedHandler.
			for (int i = 0; i < animations.Count; i++) {
                    spriteBatch.Draw(animations[i].Texture,
                        animations[i].DestinationRectangle, // rect
                        animations[i].SourceRectangle,
                        Color.White, // tint
                        animations[i].Rotation, // rotation (radians)
                        animations[i].Origin, // rotation origin
                        SpriteEffects.None,
                        0.1f // depth
                        );
            }
            // The black side bars go into the same batch as balls, power-ups and animations.
            spriteBatch.Draw(clippingPlaneTexture, leftClippingPlane, Color.White);
            spriteBatch.Draw(clippingPlaneTexture, rightClippingPlane, Color.White);

            this.spriteBatch.End();
            #endregion

            #region Paddles - Down Player - Player 1
            // Picks the ship texture by expansion and sizes it from the paddle length constants.
            // For the bottom ship that size is then replaced by the translated paddle width.
            if (world.BottomPaddle.IsExpanded)
            {
                temp = this.expandedPaddleSprite;
                minPaddleDim = (int)(Paddle.ExtendedLength * playingArea.Width);
            }
            else
            {
                temp = this.paddleSprite;
                minPaddleDim = (int)(Paddle.StandardLength * playingArea.Width);
            }

            TranslateFromDomain(world.BottomPaddle, ref destination, ref origin);
            minPaddleDim = destination.Width;
            CreatePaddleRect(world.BottomPaddle.IsExpanded, minPaddleDim, ref origin, ref destination);
            // Moves the ship down by 4% of the area height, 23 pixels for a 576 area, toward the
            // planet side.
            destination.Y += (int)(playingArea.Height * .04f);
            
            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, paddleEffect);
            // Each ship passes its player slot plus 0.5 to the paddle shader: 0.5, 1.5, 2.5 and
            // 3.5.
            paddleEffect.Parameters["playerNum"].SetValue((float)(0 + .5));
            paddleEffect.Parameters["pulse"].SetValue(this.secondAccumulator);
            this.spriteBatch.Draw(temp.Texture,
                destination, // rect
                temp.SourceRectangle,
                Color.White, // tint
                MathHelper.ToRadians(0), // rotation (radians)
                origin, // rotation origin
                SpriteEffects.None,
                0f // depth
                );
            this.spriteBatch.End();
            #endregion

            #region Paddles - Up Player - Player 2
            // The top ship keeps the size from the length constants, is drawn rotated 180 degrees,
            // and is shifted up by 4% of the area.
            if (world.TopPaddle.IsExpanded)
            {
                temp = this.expandedPaddleSprite;
                minPaddleDim = (int)(Paddle.ExtendedLength * playingArea.Width);
            }
            else
            {
                temp = this.paddleSprite;
                minPaddleDim = (int)(Paddle.StandardLength * playingArea.Width);
            }
            temp = world.TopPaddle.IsExpanded ?
                this.expandedPaddleSprite :
                this.paddleSprite;
            TranslateFromDomain(world.TopPaddle, ref destination, ref origin);
            CreatePaddleRect(world.TopPaddle.IsExpanded, minPaddleDim, ref origin, ref destination);
            destination.Y -= (int)(playingArea.Height * .04f);

            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, paddleEffect);
            paddleEffect.Parameters["playerNum"].SetValue((float)(1 + .5));
            paddleEffect.Parameters["pulse"].SetValue(this.secondAccumulator);
            this.spriteBatch.Draw(temp.Texture,
                destination, // rect
                temp.SourceRectangle,
                Color.White, // tint
                MathHelper.ToRadians(180), // rotation (radians)
                origin, // rotation origin
                SpriteEffects.None,
                0f // depth
                );
            this.spriteBatch.End();
            #endregion

            #region Paddles - Left Player - Player 3
            // For the side ships TranslateFromDomain writes into bounds. CreatePaddleRect reads
            // only the paddle position in origin together with the length-based size.
            if (world.LeftPaddle.IsExpanded)
            {
                temp = this.expandedPaddleSprite;
                minPaddleDim = (int)(Paddle.ExtendedLength * playingArea.Width);
            }
            else
            {
                temp = this.paddleSprite;
                minPaddleDim = (int)(Paddle.StandardLength * playingArea.Width);
            }
            temp = world.LeftPaddle.IsExpanded ?
                this.expandedPaddleSprite :
                this.paddleSprite;
            TranslateFromDomain(world.LeftPaddle, ref bounds, ref origin);
            CreatePaddleRect(world.LeftPaddle.IsExpanded, minPaddleDim, ref origin, ref destination);
            destination.X -= (int)(playingArea.Width * .04f);

            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, paddleEffect);
            paddleEffect.Parameters["playerNum"].SetValue((float)(2 + .5));
            paddleEffect.Parameters["pulse"].SetValue(this.secondAccumulator);
            this.spriteBatch.Draw(temp.Texture,
                destination, // rect
                temp.SourceRectangle,
                Color.White, // tint
                MathHelper.ToRadians(90), // rotation (radians)
                origin, // rotation origin
                SpriteEffects.None,
                0f // depth
                );
            this.spriteBatch.End();
            #endregion

            #region Paddles - Right Player - Player 4
            // The right ship mirrors the left one: rotated 270 degrees and shifted right by 4% of
            // the area width.
            if (world.RightPaddle.IsExpanded)
            {
                temp = this.expandedPaddleSprite;
                minPaddleDim = (int)(Paddle.ExtendedLength * playingArea.Width);
            }
            else
            {
                temp = this.paddleSprite;
                minPaddleDim = (int)(Paddle.StandardLength * playingArea.Width);
            }
            temp = world.RightPaddle.IsExpanded ?
                this.expandedPaddleSprite :
                this.paddleSprite;
            TranslateFromDomain(world.RightPaddle, ref bounds, ref origin);

            CreatePaddleRect(world.RightPaddle.IsExpanded, minPaddleDim, ref origin, ref destination);
            destination.X += (int)(playingArea.Width * .04f);

            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, paddleEffect);
            paddleEffect.Parameters["playerNum"].SetValue((float)(3 + .5));
            paddleEffect.Parameters["pulse"].SetValue(this.secondAccumulator);
            this.spriteBatch.Draw(temp.Texture,
                destination, // rect
                temp.SourceRectangle,
                Color.White, // tint
                MathHelper.ToRadians(270), // rotation (radians)
                origin, // rotation origin
                SpriteEffects.None,
                0f // depth
                );
            this.spriteBatch.End();
            #endregion
        }

        /// <summary>
        /// A new delegate instance unsubscribes the handler added earlier, because delegate
        /// equality compares target and method.
        /// </summary>
        public override void Dispose()
        {
            this.content.Unload();
            world.BallOutOfBounds -= new BallEventHandler(this.BallOutOfBoundsHandler);
            world.BallOutOfBounds -= new BallEventHandler(this.BallDiedHandler);
            world.BallDiedOnField -= new BallEventHandler(this.BallDiedHandler);
            world.BallDiedOnField -= new BallEventHandler(this.BallExplodedHandler);
            world.BallCreated -= new BallEventHandler(this.BallCreatedHandler);
            world.PowerUpCaptured -= new PowerUpEventHandler(this.PowerUpCapturedHandler);
            world.PowerUpCreated -= new PowerUpEventHandler(this.PowerUpCreatedHandler);
            Cheats.CheatEnabled -= new CheatEventHandler(this.CheatEnabledHandler);
        }

        
        
        /// <summary>
        /// Effects, ship textures and the black texture come from this state's own ContentManager.
        /// Planets, background, balls, power-ups and explosions are described by SpriteMetaData and
        /// loaded through its background loader.
        /// </summary>
        private void Load()
        {
            gravityEffect = content.Load<Effect>("Gravity");
            paddleEffect = content.Load<Effect>("PaddleBias");
            paddleSprite = new StaticSprite(this.content.Load<Texture2D>("Finished Ship Base40000"));
            expandedPaddleSprite = new StaticSprite(this.content.Load<Texture2D>("Finished Ship Basewingextension0000"));

            planetSprites[0] = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\Planet0_" + 0, 11, 400, 152, 70));
            planetSprites[1] = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\Planet1_" + 0, 11, 400, 152, 70));
            planetSprites[2] = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\Planet2_" + 0, 11, 400, 152, 70));
            planetSprites[3] = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\Planet3_" + 0, 11, 400, 153, 70));

            background = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip,
                "Filmstrip\\Background_" + 0, 4, 1024, 768, 20));

            // Normal ball looks, cycled by BallCreatedHandler.
            ballSpriteMetas = new SpriteMetaData[]
            {
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\IceMeteor_" + 0, 11, 100, 100, 24),
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\GoldMeteor_" + 0, 11, 100, 100, 30),
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\CrystalMeteor_" + 0, 11, 100, 100, 24)
            };
            cheatBallSpriteMetas = new SpriteMetaData[]
            {
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "daisyhead", 9, 100, 100, 18),
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "jjhead", 9, 100, 100, 18),
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "roxiehead", 9, 100, 100, 18),
                new SpriteMetaData(SpriteType.LoopingFilmStrip, "pollyhead", 9, 100, 100, 18)
            };

            powerUpSpriteMetas = new Dictionary<Type, SpriteMetaData>();
            powerUpSpriteMetas.Add(typeof(DoubleDamagePowerUp), new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\DoubleDamage_" + 0, 11, 100, 100, 70));
            powerUpSpriteMetas.Add(typeof(MultiBallPowerUp), new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\Multiball_" + 0, 11, 100, 100, 60));
            powerUpSpriteMetas.Add(typeof(PaddleExtensionPowerUp), new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\ExtendPowerup_" + 0, 11, 100,100, 60));
            powerUpSpriteMetas.Add(typeof(HealPowerUp), new SpriteMetaData(SpriteType.LoopingFilmStrip, "Filmstrip\\Health_" + 0, 11, 100, 100, 60));

            // One explosion description per damage level, indexed in DamagePlayer by the damage
            // before the hit.
            explosionMetas = new SpriteMetaData[3];
            explosionMetas[0] = new SpriteMetaData(SpriteType.FilmStripAnimation, "Filmstrip\\Explosion_0", 11, 400, 200, 60);
            explosionMetas[1] = new SpriteMetaData(SpriteType.FilmStripAnimation, "Filmstrip\\Explosion_0", 11, 400, 200, 60);
            explosionMetas[2] = new SpriteMetaData(SpriteType.FilmStripAnimation, "Filmstrip\\Explosion_0", 11, 400, 200, 60);
            clippingPlaneTexture = content.Load<Texture2D>("black");
        }

        /// <summary>
        /// Maps unit coordinates into pixels. Bounds gives the top-left and size, and Position is
        /// scaled the same way and truncated to whole pixels. Example: Bounds (0.25, 0.5, 0.1, 0.1)
        /// in a (352, 72, 576, 576) area give (496, 360, 57, 57).
        /// </summary>
        private void TranslateFromDomain(PhysicalObject thing, ref Rectangle bounds, ref Vector2 position)
        {
            bounds.X = (int)(playingArea.X + playingArea.Width * thing.Bounds.X);
            bounds.Y = (int)(playingArea.Y + playingArea.Height * thing.Bounds.Y);
            bounds.Width = (int)(thing.Bounds.Width * playingArea.Width);
            bounds.Height = (int)(thing.Bounds.Height * playingArea.Height);

            position.X = (int)(playingArea.X + playingArea.Width * thing.Position.X);
            position.Y = (int)(playingArea.Y + playingArea.Height * thing.Position.Y);
        }

        /// <summary>
        /// Sizes the ship rectangle from width, puts its X and Y at the given position, then
        /// overwrites position with half of paddleSprite's texture size for use as the rotation
        /// origin. Example: width 100 gives 140x100 normal, or 101x72 expanded.
        /// </summary>
        private void CreatePaddleRect(bool isExtended, int width, ref Vector2 position, ref Rectangle paddleRect)
        {
            if (isExtended)
            {
                paddleRect.Width = (int)(width * 1.01f);
                paddleRect.Height = (int)(width * .72f);
                paddleRect.X = (int)(position.X);
                paddleRect.Y = (int)(position.Y);
                position.X = paddleSprite.Texture.Width / 2;
                position.Y = paddleSprite.Texture.Height / 2;
            }
            else
            {
                paddleRect.Width = (int)(width * 1.4f);
                paddleRect.Height = width;
                paddleRect.X = (int)(position.X);
                paddleRect.Y = (int)(position.Y);
                position.X = paddleSprite.Texture.Width / 2;
                position.Y = paddleSprite.Texture.Height / 2;
            }
        }

        #region Event Handlers and Helpers
        /// <summary>
        /// Works out which side the ball left through by which coordinate fell outside 0..1. Only
        /// the middle 80% of that edge (0.1 to 0.9) damages the planet. Example: (-0.02, 0.5) hits
        /// the left player, while (-0.02, 0.05) hits no one. X is checked before Y.
        /// </summary>
        private void BallOutOfBoundsHandler(object sender, BallEventArgs args)
        {
            args.Ball.BallPaddleCollision -= new BallPaddleCollisionHandler(Ball_BallPaddleCollision);
            Player pl = null;
            if (args.Ball.Position.X < 0)
            {
                if (args.Ball.Position.Y > 0.1 && args.Ball.Position.Y < 0.9)
                {
                    pl = PaddleToPlayer(world.LeftPaddle);
                }
            }
            else if (args.Ball.Position.X > 1)
            {
                if (args.Ball.Position.Y > 0.1 && args.Ball.Position.Y < 0.9)
                {
                    pl = PaddleToPlayer(world.RightPaddle);
                }
            }
            else if (args.Ball.Position.Y < 0)
            {
                if (args.Ball.Position.X > 0.1 && args.Ball.Position.X < 0.9)
                {
                    pl = PaddleToPlayer(world.TopPaddle);
                }
            }
            else if (args.Ball.Position.Y > 1)
            {
                if (args.Ball.Position.X > 0.1 && args.Ball.Position.X < 0.9)
                {
                    pl = PaddleToPlayer(world.BottomPaddle);
                }
            }
            if (pl != null)
            {
                DamagePlayer(pl, args.Ball);   
            }
        }

		/// <summary>
		/// Records hit statistics, plays the explosion for the pre-hit damage level, adds the
		/// ball's damage, then credits the attacker and clamps Damage at DamageMax.
		/// </summary>
		void DamagePlayer(Player player, Ball ball) {
			Rectangle modifiedPlanetRect = Rectangle.Empty;
			OneTimeAnimation animation = null;
			float rotation = 0;

            #region Statistics Calculations
            // Hits are counted only for humans still alive. A paddle gravity above a small epsilon
            // also counts as a hit while using gravity.
            HumanPlayer hp = player as HumanPlayer;
            if (hp != null)
            {
                if (player.Damage < DamageMax)
                {
                    StatisticsManager.Instance.playerStatistics[hp.playerIndex].numTimesHit++;
                    if (hp.paddle.gravity > 0 + 0.000001)
                        StatisticsManager.Instance.playerStatistics[hp.playerIndex].numTimesHitWhileGravity++;
                }

            }
            // A human hit by a ball they currently own is recorded as a suicide.
            hp = PaddleToPlayer(ball.Owner) as HumanPlayer;
            if (hp != null && hp == player && player.Damage < DamageMax)
            {
                StatisticsManager.Instance.playerStatistics[hp.playerIndex].numSuicide++;
            }
            #endregion

            if (player.paddle == world.BottomPaddle) {
                modifiedPlanetRect = bottomPlanetRect;
                rotation = MathHelper.ToRadians(0);
			} else if (player.paddle == world.TopPaddle) {
                modifiedPlanetRect = topPlanetRect;
                rotation = MathHelper.ToRadians(180);
			} else if (player.paddle == world.RightPaddle) {
                modifiedPlanetRect = rightPlanetRect;
                rotation = MathHelper.ToRadians(270);
			} else if (player.paddle == world.LeftPaddle) {
                modifiedPlanetRect = leftPlanetRect;
                rotation = MathHelper.ToRadians(90);
			}

            // The explosion and sound follow the damage before this hit. Damage at DamageMax or
            // above, or negative, gets no animation.
            switch (player.Damage)
            {
                case 0:
                    SoundManager.Instance.PlayFX(SoundFX.PlanetExplosion1);
                    animation = SpriteMetaData.BackgroundLoadSprite(explosionMetas[0]) as OneTimeAnimation;
                    break;
                case 1:
                    SoundManager.Instance.PlayFX(SoundFX.PlanetExplosion2);
                    animation = SpriteMetaData.BackgroundLoadSprite(explosionMetas[1]) as OneTimeAnimation;
                    break;
                case 2:
                    SoundManager.Instance.PlayFX(SoundFX.PlanetExplosion3);
                    animation = SpriteMetaData.BackgroundLoadSprite(explosionMetas[2]) as OneTimeAnimation;
                    break;
			}
            int oldDamage = player.Damage;
            // Example: a player at Damage 1 hit by a ball worth 2 reaches 3 and is out.
            if (player.Damage < DamageMax)
        		player.Damage += damageDictionary[ball];
				
			if (animation != null) {
				// The explosion is 10% wider than the planet and half that width tall. For a
				// 576-wide planet that is 633x316, centred by the fixed origin (200, 155).
				modifiedPlanetRect.Width = (int)(modifiedPlanetRect.Width * 1.1f);
				modifiedPlanetRect.Height = (int)(modifiedPlanetRect.Width * 0.5f);
                animation.DestinationRectangle = modifiedPlanetRect;
				animation.Origin = new Vector2(200,155);
				animation.Rotation = rotation;

				animations.Add(animation);
				animation.AnimationEnded += new EventHandler(AnimationEndedHandler);
				animation.StartAnimation();
			}

            #region Statistics Calculations
            hp = null;
            // Pops the ball's owner history until it finds a human other than the player who was
            // hit. If the history runs out first, the hit is credited to nobody. Each pop removes
            // entries from the ball's history for good.
            while (hp == null || hp == player)
            {
                if (ball.ownerHistory.Count <= 0)
                    break;
                hp = PaddleToPlayer(ball.ownerHistory.Pop()) as HumanPlayer;
            }

            // Only a hit on a player who was alive before it earns credit. A kill is credited when
            // this hit takes them to DamageMax or beyond.
            if (hp != null && hp != player && oldDamage < DamageMax)
            {
                StatisticsManager.Instance.playerStatistics[hp.playerIndex].numPlayersHit++;
                if (oldDamage < DamageMax && player.Damage >= DamageMax)
                {
                    StatisticsManager.Instance.playerStatistics[hp.playerIndex].numPlayersKilled++;
                }
            }
            if (player.Damage >= DamageMax)
            {
                // Clamped so Damage stays a valid index into planetSprites (0..3), which Render
                // uses to choose the planet frame.
                player.Damage = DamageMax;
                hp = player as HumanPlayer;
                if (hp != null && oldDamage < DamageMax)
                    StatisticsManager.Instance.playerStatistics[hp.playerIndex].numTimesKilled++;
            }
            #endregion

			
		}

        /// <summary>
        /// Maps a paddle to the player at its PlayerIndex. Returns null for a null paddle or an
        /// index past the end of players.
        /// </summary>
        private Player PaddleToPlayer(Paddle paddle)
        {
            if (paddle == null)
                return null;
            if (paddle.PlayerIndex < players.Length)
                return players[paddle.PlayerIndex];
            return null;
        }

        /// <summary>
        /// Example with three ball looks: successive balls use indices 0, 1, 2, 0, and so on. The
        /// modulo is applied only once the counter reaches the array length, so swapping arrays
        /// mid-cycle keeps the current count.
        /// </summary>
        private void BallCreatedHandler(object sender, BallEventArgs args)
        {
            if (rotatingBallCounter >= ballSpriteMetas.Length)
                rotatingBallCounter %= ballSpriteMetas.Length;

            Sprite ballSprite = SpriteMetaData.BackgroundLoadSprite(ballSpriteMetas[rotatingBallCounter]);

            args.Ball.BallPaddleCollision += new BallPaddleCollisionHandler(this.Ball_BallPaddleCollision);

            this.rotatingBallCounter++;

            // Dictionary.Add throws if the same ball is reported as created twice.
            this.spriteDictionary.Add(args.Ball, ballSprite);
            this.damageDictionary.Add(args.Ball, 1);
            SoundManager.Instance.PlayFX(SoundFX.BallSpawn);
        }

        /// <summary>
        /// Maps paddle slots 0 to 3 to the four gamepads and rumbles the pad only when it is
        /// connected and the paddle belongs to a HumanPlayer.
        /// </summary>
        void Ball_BallPaddleCollision(Paddle paddle)
        {
            Gamepad g = null;
            switch (paddle.PlayerIndex)
            {
                case 0:
                    g = Gamepad.PlayerOne;
                    break;
                case 1:
                    g = Gamepad.PlayerTwo;
                    break;
                case 2:
                    g = Gamepad.PlayerThree;
                    break;
                case 3:
                    g = Gamepad.PlayerFour;
                    break;
            }
            HumanPlayer player = PaddleToPlayer(paddle) as HumanPlayer;
            if (g.IsConnected && player != null)
                g.SetVibration(0, .5f, 250);
        }

        private void BallDiedHandler(object sender, BallEventArgs args)
        {
            // Removing a handler that is no longer attached is a no-op for events, so detaching
            // again after BallOutOfBoundsHandler is harmless.
            args.Ball.BallPaddleCollision -= new BallPaddleCollisionHandler(Ball_BallPaddleCollision);
            this.spriteDictionary.Remove(args.Ball);
            // Runs after the out-of-bounds damage is dealt, which reads the ball's entry.
            this.damageDictionary.Remove(args.Ball);
        }

        private void BallExplodedHandler(object sender, BallEventArgs args)
        {
            HumanPlayer hp = null;
            #region Statistics Calculations
            // Credits the last two owners in the ball's history, as many as it has, with the
            // explosion. Both pops consume those history entries.
            hp = PaddleToPlayer(args.Ball.ownerHistory.Count > 0 ? args.Ball.ownerHistory.Pop() : null) as HumanPlayer;
            if (hp != null)
            {
                StatisticsManager.Instance.playerStatistics[hp.playerIndex].numBallsExploded += 1;
            }
            hp = PaddleToPlayer(args.Ball.ownerHistory.Count > 0 ? args.Ball.ownerHistory.Pop() : null) as HumanPlayer;
            if (hp != null)
            {
                StatisticsManager.Instance.playerStatistics[hp.playerIndex].numBallsExploded += 1;
            }
            #endregion
            // A small 100x100 explosion is centred on the ball's position. TranslateFromDomain
            // writes into the animation's DestinationRectangle and Origin by ref, which requires
            // those members to be fields.
            args.Ball.BallPaddleCollision -= new BallPaddleCollisionHandler(Ball_BallPaddleCollision);
            OneTimeAnimation animation =
                SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.FilmStripAnimation, "Filmstrip\\SmallExplosion_0", 11, 100, 100, 24)) as OneTimeAnimation;
            TranslateFromDomain(args.Ball, ref animation.DestinationRectangle, ref animation.Origin);
            animation.DestinationRectangle.X = (int)animation.Origin.X;
            animation.DestinationRectangle.Y = (int)animation.Origin.Y;
            // 50, 50 is the centre of a 100x100 frame, so the explosion is centred on the ball.
            animation.Origin.X = 50;
            animation.Origin.Y = 50;
            animation.Rotation = 0;
            animations.Add(animation);
            animation.AnimationEnded += new EventHandler(AnimationEndedHandler);
            animation.StartAnimation();
        }

        /// <summary>
        /// The sprite is chosen by the power-up's runtime type, and Render needs this entry before
        /// the power-up is drawn.
        /// </summary>
        private void PowerUpCreatedHandler(object sender, PowerUpEventArgs args)
        {
            this.spriteDictionary.Add(args.PowerUp, SpriteMetaData.BackgroundLoadSprite(this.powerUpSpriteMetas[args.PowerUp.GetType()]));
            SoundManager.Instance.PlayFX(SoundFX.PowerupSpawn);
        }

        /// <summary>
        /// The human owning the capturing ball gets the statistic. The effect is applied for that
        /// ball's owner, or for a null player when the ball has no owner, and the sprite is dropped
        /// afterwards.
        /// </summary>
        private void PowerUpCapturedHandler(object sender, PowerUpEventArgs args)
        {
            HumanPlayer hp = PaddleToPlayer(args.Ball.Owner) as HumanPlayer;
            if (hp != null)
            {
                StatisticsManager.Instance.playerStatistics[hp.playerIndex].numPowerupsCollected += 1;
            }
            args.PowerUp.Activate(world, playingArea, players, PaddleToPlayer(args.Ball.Owner), args.Ball, this.damageDictionary, this.spriteDictionary, this.animations);
            this.spriteDictionary.Remove(args.PowerUp);
        }

		/// <summary>
		/// Detaches itself, then removes the finished animation so Render stops drawing it.
		/// </summary>
		void AnimationEndedHandler(object sender, EventArgs args) {
			((OneTimeAnimation)sender).AnimationEnded -= this.AnimationEndedHandler;
			animations.Remove((OneTimeAnimation)sender);
		}
        #endregion
    }
}

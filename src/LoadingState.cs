/*
 * Shows a waiting screen before a match and then builds the PlayingState. Update leaves once
 * background loading is done in the full game, or once 15 s have passed in trial mode. Before
 * leaving it resets the statistics and registers the players. Until then, Back returns to the
 * parent, and in trial mode A offers the marketplace. Render draws the trial background and a
 * progress bar that fills over the 15 s; outside trial mode the screen is only cleared.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace BrariRa.Pong
{
    /// <summary>
    /// LoadingState: A GameState that nags the user for buy the game.
    /// </summary>
    internal class LoadingState : GameState
    {
        /// <summary>
        /// The fixed trial wait; it is also the denominator of the progress bar in Render.
        /// </summary>
        private static readonly TimeSpan NagLoadTime = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan ShowScreenTime = new TimeSpan(0, 0, 30);

        //base string for Loading status
        private const string loadingMessageBase = "Loading...";

        private PongWorld world;

        // contructor time requirements
        private Game game;
        private Player[] players;

        // content
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private Sprite loadingBackground;

        Rectangle screenRect;
        private float regFontScale = 1.0F;

        // words on the screen
        SpriteFont spriteFont;

        // position
        private Vector2 fontPos;
        
        private Random randomGenerator = new Random();

        // timing
        private TimeSpan periodElapsed;
        /// <summary>
        /// Total time since construction; it drives both the trial exit and the bar length.
        /// </summary>
        private TimeSpan totalTimeElapsed;

        // purchase button support
        private bool listenForPurchaseButton;

        // progress bar stuff, will only appear when trial mode
        private int loadingBarWidth;
        /// <summary>
        /// Its Width is overwritten on every Render to show progress, while loadingBarWidth keeps
        /// the full length.
        /// </summary>
        private Rectangle loadingBarRect;
        private Texture2D loadingBar;
        private Rectangle loadingFrameRect;
        private Texture2D loadingFrame;
        
        /// <summary>
        /// Contructor, loads the loading screen content and starts the timers.
        /// </summary>
        public LoadingState(GameState parentState, Game game, PongWorld world, Player[] players)
            : base(parentState)
        {
            this.world = world;
            this.players = players;
            this.game = game;

            // set up the content-related stuff
            content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);

            // make a spritebatch for rendering
            spriteBatch = new SpriteBatch(game.GraphicsDevice);

            // make a rectangle from which to paint the lorem ipsum crap
            screenRect = new Rectangle((int)(spriteBatch.GraphicsDevice.Viewport.X + spriteBatch.GraphicsDevice.Viewport.Width * 0.1),
                (int)(spriteBatch.GraphicsDevice.Viewport.Y + spriteBatch.GraphicsDevice.Viewport.Height * 0.1),
                (int)(spriteBatch.GraphicsDevice.Viewport.Width * 0.8),
                (int)(spriteBatch.GraphicsDevice.Viewport.Height * 0.8));
            
            // ONLY FOR TRIAL ///////////////////////
            // load progressas bar
            loadingBar = content.Load<Texture2D>("loadingBar");
            // get place for progressbar
            loadingBarWidth = (int)(game.GraphicsDevice.Viewport.Width * 0.7f);
            // The bar height is 5% of the viewport width. On 1280×720 this gives width 896 and
            // height 64, with X = (1280 − 896) / 2 = 192 and Y = 648 − 32 = 616, centring the bar
            // on 90% of the height.
            int barH = (int)(game.GraphicsDevice.Viewport.Width * 0.05f);
            loadingBarRect = new Rectangle(game.GraphicsDevice.Viewport.X + (game.GraphicsDevice.Viewport.Width - loadingBarWidth) / 2,
                game.GraphicsDevice.Viewport.Y + (int)(game.GraphicsDevice.Viewport.Height * 0.9f) - barH / 2, loadingBarWidth, barH);

            // Read once here, while Update and Render query Guide.IsTrialMode each frame.
            this.listenForPurchaseButton = Guide.IsTrialMode;

            // load frame for the progressbar
            loadingFrame = content.Load<Texture2D>("progressFrame");
            // One pixel larger on every side, so the frame outlines the full bar: 191, 615, 898,
            // 66 in the example above.
            loadingFrameRect = new Rectangle(loadingBarRect.X - 1,
                loadingBarRect.Y - 1,
                loadingBarWidth + 2,
                loadingBarRect.Height + 2);
            ///////////////////////////////////////////

            // start the time
            periodElapsed = TimeSpan.Zero;
            totalTimeElapsed = TimeSpan.Zero;

            // Loaded into this state's manager, so Dispose unloads it together with the bar
            // textures.
            this.loadingBackground = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "TrialScreen"), content);
        }

        /// <summary>
        /// Updates the loading state. Assigns the next world state.
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            totalTimeElapsed += gameTime.ElapsedGameTime;

            //nag the shit out of them when in trial mode.
            periodElapsed += gameTime.ElapsedGameTime;
            // && binds tighter than ||, so the test is (not loading and not trial) or (trial and
            // 15 s passed). In trial mode the full 15 s always run, whether or not loading has
            // finished.
            if (!BackgroundContentManager.Instance.IsLoading && !Guide.IsTrialMode || (Guide.IsTrialMode && totalTimeElapsed >= NagLoadTime))
            {
                if (ParentState != null)
                {
                    // ClearStats replaces the statistics singleton before players are added.
                    // AddPlayers uses Dictionary.Add, so adding to uncleared stats would throw for
                    // an index already present.
                    StatisticsManager.Instance.ClearStats();
                    StatisticsManager.Instance.AddPlayers(players);
                    // The playing state is linked to this screen's grandparent, which skips the
                    // state that created this screen in the parent chain.
                    return new PlayingState(ParentState.ParentState, game, world, players);
                }
                else
                {
                    StatisticsManager.Instance.ClearStats();
                    StatisticsManager.Instance.AddPlayers(players);
                    // ParentState is null on this path, so the playing state gets no parent
                    // either.
                    return new PlayingState(ParentState, game, world, players);
                }
            }
            else
            {
                // Back on any controller returns the parent during the wait, before any purchase
                // check.
                if (Gamepad.AnyPlayerButtonClick(Buttons.Back) != null)
                {
                    return ParentState;
                }

                // check for the request to purchase game
                if (listenForPurchaseButton)
                {
                    //Check all players for pressing A - appropriate call to get a users auth-level
                    Gamepad back = Gamepad.AnyPlayerButtonClick(Buttons.A);
                    if (back != null)
                    {
                        PlayerIndex? noobTest = null;
                        // Maps the pressing controller to its player index; any controller other
                        // than the first three counts as player four.
                        if (back == Gamepad.PlayerOne)
                        {
                            noobTest = PlayerIndex.One;
                        }
                        else if (back == Gamepad.PlayerTwo)
                        {
                            noobTest = PlayerIndex.Two;
                        }
                        else if (back == Gamepad.PlayerThree)
                        {
                            noobTest = PlayerIndex.Three;
                        }
                        else
                        {
                            noobTest = PlayerIndex.Four;
                        }

                        // The marketplace opens only for a profile that is signed in, on Live and
                        // allowed to buy content. Otherwise an alert with a single Ok button goes
                        // to that player.
                        if (Gamer.SignedInGamers[noobTest.Value] != null && Gamer.SignedInGamers[noobTest.Value].IsSignedInToLive && Gamer.SignedInGamers[noobTest.Value].Privileges.AllowPurchaseContent)
                        {
                            Guide.ShowMarketplace(noobTest.Value);
                        }
                        else
                        {
                            Guide.BeginShowMessageBox(noobTest.Value,
                            "Not Authorized",
                            "You need to be signed into XBox Live and authorized to buy content to purchase this game.",
                            new List<string> { "Ok" },
                            0, MessageBoxIcon.Alert, null, null);
                        }
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// renders loading state
        /// </summary>
        public override void Render()
        {
            // Cleared every frame; outside trial mode nothing else is drawn.
            spriteBatch.GraphicsDevice.Clear(Color.Black);
            if (Guide.IsTrialMode)
            {
                // render the progress bar instead
                spriteBatch.Begin();
                spriteBatch.Draw(loadingBackground.Texture, this.screenRect, loadingBackground.SourceRectangle, Color.White);
                spriteBatch.Draw(loadingFrame, loadingFrameRect, Color.White);
                // The fraction of the 15 s wait: 7.5 s elapsed gives 0.5, a 448 px bar on a
                // 1280-wide screen.
                double achievedFinishRatio = (totalTimeElapsed.TotalMilliseconds) / (NagLoadTime.TotalMilliseconds);
                loadingBarRect.Width = (int)(loadingBarWidth * achievedFinishRatio);
                spriteBatch.Draw(loadingBar, loadingBarRect, Color.White);
                spriteBatch.End();
            }
        }

        public override void Dispose()
        {
            content.Unload();
            spriteBatch.Dispose();
        }
    }// class
}// ns

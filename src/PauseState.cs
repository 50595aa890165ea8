using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    /// <summary>
    /// Draws a dimmed overlay over the game, and only the pad that paused can resume or leave.
    /// </summary>
    public class PauseState : GameState
    {

        #region PauseState Variables

        //Controlling pad is the one who can unpause the game and remove the lock
        private Gamepad lockOwner;
        private Sprite overlay;
        private SpriteBatch spriteBatch;
        private Rectangle overlayRect;

        //This takes the background state and overlays a black screen with some transparency
        private Rectangle screenRect;
        private Texture2D fadeTexture;

        //So we can get our texture manager so we can get pauseMenu
        private Game game;
        //content manager for the fade texture
        private Microsoft.Xna.Framework.Content.ContentManager content;
        #endregion
        
        /// <summary>
        /// Pauses the game
        /// </summary>
        public PauseState(GameState parentState, Game game, Gamepad controllingPad) : base(parentState) {
            lockOwner = controllingPad;
            this.game = game;

            spriteBatch = new SpriteBatch(game.GraphicsDevice);            

            overlay = SpriteMetaData.BackgroundLoadSprite(
                new SpriteMetaData(SpriteType.Static, "Pause"));

            //Set the Graphic to a square w/TS area and center it horizontall
            overlayRect = game.GraphicsDevice.Viewport.TitleSafeArea;
            overlayRect.Width = overlayRect.Height;
            overlayRect.X = (game.GraphicsDevice.Viewport.Width - overlayRect.Height) / 2;

            //Black Fade effect
            screenRect = new Rectangle(game.GraphicsDevice.Viewport.X, game.GraphicsDevice.Viewport.Y, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            // A private content manager keeps the fade texture out of the game's shared content.
            content = new Microsoft.Xna.Framework.Content.ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            //This black should be half-transparent
            fadeTexture = content.Load<Texture2D>("fade");

        }

        public override GameState Update(GameTime gameTime) {

            //Stop pausing if the controlling gameState isn't represented correctly -
            //by null, or by not being the correct backgroundState exit.
            if (lockOwner == null)
            {
                SoundManager.Instance.ResumeBgm();
                Dispose();
                return ParentState;
            }            

            //You don't have to be disconnected to get out of pause (more fun this way)
            if (lockOwner.ButtonClick(Buttons.Start)) {
                // The same pause sound is played on resume as well as on pause.
                SoundManager.Instance.PlayFX(SoundFX.Pause);
                SoundManager.Instance.ResumeBgm();
                // Music and effects were paused when entering this state, so both have to be
                // resumed on the way out.
                SoundManager.Instance.ResumeFX();
                // A new PauseState comes with the next pause, so this one lets its own go.
                Dispose();
                
                return ParentState;
            }
            else if (lockOwner.ButtonClick(Buttons.Back))
            {
                //When you go back to menu, worry about not letting it return to the game.
                //When it comes back, it will be with a LobbyState rather than a Pause state
                Dispose();
                if (ParentState == null)
                    return new LobbyState(ParentState, game);

                // Skipping the parent means the Lobby returns to whatever sat under the paused
                // game, so the paused game can't be resumed; it is disposed, as WinState does.
                ParentState.Dispose();
                return new LobbyState(ParentState.ParentState, game);
            }

            return this;

        }

        public override void Render() {
            spriteBatch.Begin();
            // The fade texture is stretched over the whole viewport to dim the game drawn beneath
            // it.
            spriteBatch.Draw(fadeTexture, screenRect, Color.White);
            spriteBatch.Draw(overlay.Texture, overlayRect, overlay.SourceRectangle, Color.White);
            spriteBatch.End();
        }

        public override void Dispose()
        {
            // The overlay comes from the background loader's shared cache and stays.
            spriteBatch.Dispose();
            content.Unload();
        }
    }
}

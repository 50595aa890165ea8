using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace BrariRa.Pong
{
    class CreditState : GameState
    {
        private Game game;
        #region Graphics
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private Sprite creditsImage;
        private Sprite bgImage;
        private Rectangle creditsRect;
        private Rectangle bgRect;
        #endregion

        /// <summary>
        /// Constructor. I could probably just be using the game Content, but in the interest of flexibility
        /// I will use a local ContentManager. The images used in this class are loaded each time, and unloaded
        /// after the state is over.
        /// </summary>
        /// <param name="parentState"></param>
        /// <param name="game"></param>
        public CreditState(GameState parentState, Game game)
            : base(parentState)
        {
            this.game = game;
            // A private ContentManager, so the Unload call in Dispose touches only what was loaded
            // through it.
            this.content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
            // Both sprites come through SpriteMetaData.BackgroundLoadSprite rather than through
            // this.content.
            this.creditsImage = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.Static, "Credits"));
            // The credits image is drawn inside the title-safe area, so it is not cut off on
            // screens that crop the edges, while the background covers the full viewport.
            this.creditsRect = game.GraphicsDevice.Viewport.TitleSafeArea;

            this.bgImage = SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.Static, "Credits_bg"));
            this.bgRect = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, this.game.GraphicsDevice.Viewport.Height);
        }

        /// <summary>
        /// Override, returns to previous state when a button is pressed.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <returns></returns>
        public override GameState Update(GameTime gameTime)
        {
            Buttons[] buttons = new Buttons[]{Buttons.A, Buttons.B, Buttons.Back};
            // Any player pressing A, B or Back leaves the screen.
            if (Gamepad.AnyPlayerButtonClick(buttons) != null)
            {
                SoundManager.Instance.PlayFX(SoundFX.MenuSelect);
                return this.ParentState;
            }

            return this;
        }

        public override void Render()
        {
            game.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.Draw(this.bgImage.Texture, bgRect, bgImage.SourceRectangle, Color.White);
            spriteBatch.Draw(this.creditsImage.Texture, creditsRect, creditsImage.SourceRectangle, Color.White);
            spriteBatch.End();
        }

        public override void Dispose()
        {
            this.content.Unload();
            this.spriteBatch.Dispose();
        }
    }
}

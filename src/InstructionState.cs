/*
 * Pages through a fixed list of instruction images. The current page is drawn in a square centred
 * on screen, over a full-screen fade texture. Pressing A moves to the next page and wraps around;
 * Back or B plays a sound and returns to the parent state. The first page also gets a centred text
 * line near the bottom.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    class InstructionState : GameState
    {
        private const string InstructionsInstructions = "";
        private float fontScale;
        private Game game;
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        private Sprite currentHintSprite;
        private Rectangle displayRect;
        private Rectangle screenRect;
        private Texture2D fadeTexture;
        private List<Sprite> hints;
        private int currentHint;

        public InstructionState(GameState parentState, Game game) : base(parentState)
        {
            this.game = game;
            content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            // The display area starts as the title-safe area, is made square using its height, and
            // is centred horizontally. For example, a 1280-wide viewport with a 648-tall safe area
            // gives a 648x648 square at X = 316.
            displayRect = game.GraphicsDevice.Viewport.TitleSafeArea;
            displayRect.Width = displayRect.Height;
            displayRect.X = (game.GraphicsDevice.Viewport.Width - displayRect.Height) /2;
            screenRect = new Rectangle(game.GraphicsDevice.Viewport.X, game.GraphicsDevice.Viewport.Y, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            fadeTexture = content.Load<Texture2D>("fade");
            this.hints = new List<Sprite>();
            // Pages appear in the order added, and Update's modulo wraps from the last page back
            // to the first.
            this.hints.Add(SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "Controller Instructions"), content));
            this.hints.Add(SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "Powerup Instructions"), content));
            this.hints.Add(SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "Gravity Instructions"), content));
            this.hints.Add(SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "BallCrushInstructions"), content));
            // The font is loaded through the game's shared content manager, so content.Unload in
            // Dispose does not release it.
            spriteFont = game.Content.Load<SpriteFont>("TemporaryFont");
            currentHint = 0;
            currentHintSprite = hints[0];
            // Scales the font so that one line is RegularFontSize times the viewport height.
            fontScale = Globals.RegularFontSize * game.GraphicsDevice.Viewport.Height / spriteFont.MeasureString("I").Y;
        }

        public override GameState Update(GameTime gameTime)
        {
            // Back/B is checked before A, so a frame with both presses returns to the parent
            // without changing the page.
            if (Gamepad.AnyPlayerButtonClick(Buttons.Back, Buttons.B) != null)
            {
                SoundManager.Instance.PlayFX(SoundFX.MenuSelect);
                return ParentState;
            }
            if (Gamepad.AnyPlayerButtonClick(Buttons.A) != null)
            {
                currentHint = (currentHint + 1) % hints.Count;
                currentHintSprite = hints[currentHint];
            }

            return this;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            spriteBatch.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Draw(fadeTexture, screenRect, Color.White);
            spriteBatch.Draw(currentHintSprite.Texture, displayRect, currentHintSprite.SourceRectangle, Color.White);
            if (currentHint == 0)
            {
                // Centres the text horizontally by its scaled width and places it at four fifths
                // of the screen height.
                float x = screenRect.Width / 2 - ((spriteFont.MeasureString(InstructionsInstructions) * fontScale).X) / 2;
                spriteBatch.DrawString(spriteFont, InstructionsInstructions, new Vector2(x, (4f * screenRect.Height) / 5), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 1f);
            }
            spriteBatch.End();
        }

        public override void Dispose()
        {
            content.Unload();
            spriteBatch.Dispose();
        }
    }
}

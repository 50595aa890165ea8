/*
 * A sprite that shows its entire texture unchanged. The source rectangle covers the texture's full
 * size, is fixed at construction, and Update does nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
	public class StaticSprite : Sprite
	{
		private Texture2D texture;
		private Rectangle sourceRectangle;

		public StaticSprite(Texture2D texture)
		{
			this.texture = texture;
			this.sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
		}

		public override Texture2D Texture
		{
			get { return this.texture; }
		}

		public override Rectangle SourceRectangle
		{
			get { return this.sourceRectangle; }
		}

		public override void Update(GameTime gameTime)
		{
			return;
		}
	}
}

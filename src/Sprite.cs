using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    /// <summary>
    /// This an abstract class based on Sprite.
    /// It is the main class for sprites.
    /// </summary>
    public abstract class Sprite
    {
        #region IMPL
        /// <summary>
        /// Gets the required texture to draw the corresponding portion.
        /// </summary>
        public abstract Texture2D Texture { get;}
        /// <summary>
        /// Gets the source rectangle to draw.
        /// </summary>
        public abstract Rectangle SourceRectangle { get;}
        #endregion

        /// <summary>
        /// Update this sprite in respect of the elapsed time.
        /// </summary>
        /// <param name="gameTime"></param>
        public abstract void Update(GameTime gameTime);
    }
}

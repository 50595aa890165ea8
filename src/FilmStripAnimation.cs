using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    /// <summary>
    /// Plays a sprite sheet once, then calls EndAnimation and rewinds to the first frame.
    /// </summary>
    public class FilmStripAnimation : OneTimeAnimation
    {
        private readonly int width, height;
        private readonly int totalFrames;
        private readonly TimeSpan timePerFrame;
        private TimeSpan periodElapsed = TimeSpan.Zero;

        private int frameIndex;
        private Texture2D texture;
        private Rectangle currentSourceRect = Rectangle.Empty;

        public FilmStripAnimation(Texture2D texture, int width, int height, int framesPerSecond, int totalFrames)
        {
            this.texture = texture;
            this.width = width;
            // The row step is one pixel taller than the source rectangle, so each row is sampled
            // one pixel lower than the last. For example, with height 100, row 2 starts at Y 202.
            this.height = height + 1; // its off by a few pixels and we're using the current height
            this.totalFrames = totalFrames;
            this.timePerFrame = new TimeSpan(0, 0, 0, 0, 1000 / framesPerSecond);
            currentSourceRect.X = 0;
            currentSourceRect.Y = 0;
            currentSourceRect.Width = width;
            currentSourceRect.Height = height;
        }

        #region Sprite Overrides

        public override Texture2D Texture
        {
            get { return texture; }
        }

        //We have to use our own rectangle field instead of sourceRect
        //because Rectangle is a struct and won't let us modify pieces of it directly
        //(such as X, Y, Width, Height)
        public override Rectangle SourceRectangle
        {
            get { return currentSourceRect; }
        }

        //The behavior of movenextframe for this class is different
        //form its parent.
        public override void Update(GameTime gameTime)
        {
            // A stopped animation keeps its frame and elapsed time until StartAnimation runs
            // again.
            if (!isRunning)
                return;
            
            bool shouldEnd = false;
            this.periodElapsed += gameTime.ElapsedGameTime;
            // At most one frame advances per update, and leftover time carries into the next.
            if (this.periodElapsed > this.timePerFrame)
            {
                this.periodElapsed -= this.timePerFrame;
                shouldEnd = MoveToNextFrame();
            }

            if(shouldEnd)
                EndAnimation();
        }
        #endregion


        /// <summary>
        /// Now, returns true if the animation is complete
        /// </summary>
        /// <returns></returns>
        private bool MoveToNextFrame()
        {
            frameIndex++;
            //Update the X position
            currentSourceRect.X += width;
            //go to next line if onto the next page
            if (currentSourceRect.X + currentSourceRect.Width > texture.Width)
            {
                currentSourceRect.X = 0;
                currentSourceRect.Y += height;
            }
            //go to the top if you've gone off the bottom of the image
            if (currentSourceRect.Y + currentSourceRect.Height > texture.Height || frameIndex >= totalFrames)
            {
                // Reset the source rectangle, since it would be weird to have it already at the end
                frameIndex = 0;
                currentSourceRect.X = 0;
                currentSourceRect.Y = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the sourceRect back to its original position
        /// </summary>
        public override void StartAnimation() {
            // Only the rectangle is rewound. frameIndex and periodElapsed keep their values, but
            // frameIndex was already zeroed when the last run ended.
            base.StartAnimation();
            currentSourceRect.X = 0;
            currentSourceRect.Y = 0;
        }
    }
}

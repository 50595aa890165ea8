using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    /// <summary>
    /// Plays a sprite sheet frame by frame, left to right then top to bottom, and wraps back to the
    /// first frame forever.
    /// </summary>
    public class LoopingFilmStripSprite : Sprite
    {
        private readonly int width, height;
        private readonly int totalFrames;
        private readonly TimeSpan timePerFrame;
        private TimeSpan periodElapsed = TimeSpan.Zero;
        
        private int frameIndex;
        private Texture2D texture;
        private Rectangle currentSourceRect = Rectangle.Empty;

        public LoopingFilmStripSprite(Texture2D texture, int width, int height, int framesPerSecond, int totalFrames)
        {
            this.texture = texture;
            this.width = width;
            this.height = height;
            // Whole milliseconds per frame, e.g. 60 fps gives 1000 / 60 = 16 ms. framesPerSecond
            // of zero throws, and above 1000 it gives a zero span.
            this.timePerFrame = new TimeSpan(0, 0, 0, 0, 1000 / framesPerSecond);
            this.totalFrames = totalFrames;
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
        //from the other filmstrip classes.
        public override void Update(GameTime gameTime)
        {
            this.periodElapsed += gameTime.ElapsedGameTime;
            // Only one frame advances per call even if several frame periods have elapsed. The
            // leftover time carries over, so a slow frame catches up over later updates.
            if (this.periodElapsed > this.timePerFrame)
            {
                this.periodElapsed -= this.timePerFrame;
               
                MoveToNextFrame();
               
            }
            
        }
        #endregion

        /// <summary>
        /// Advances the SourceRect pointer
        /// </summary>
        private void MoveToNextFrame() {
            frameIndex++;
            //Update the X position
            currentSourceRect.X += width;
            //go to next line if onto the next page
            if (currentSourceRect.X + currentSourceRect.Width > texture.Width)
            {
                currentSourceRect.X = 0;
                currentSourceRect.Y += height;
            }
            //go to the top if you've gone off the bottom of the image (give it an error
            // of 10px)
            // or if you've played all of the frames
            if (currentSourceRect.Y + currentSourceRect.Height-10 > texture.Height || frameIndex >= totalFrames)
            {
                frameIndex = 0;
                currentSourceRect.X = 0;
                currentSourceRect.Y = 0;
            }
        }
    }
}

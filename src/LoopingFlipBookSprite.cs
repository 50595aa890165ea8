/*
 * Animates a sprite by cycling through an array of separate textures at a fixed frame rate and
 * wrapping back to the first after the last. Update adds up elapsed time and moves one frame
 * forward each time a frame period has passed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    public class LoopingFlipBookSprite : Sprite
    {
        private TimeSpan timePerFrame = TimeSpan.Zero;
        private TimeSpan periodElapsed = TimeSpan.Zero;
        private Texture2D[] textures;
        private int frames, currentIndex;
        private Rectangle sourceRect = Rectangle.Empty;

        public LoopingFlipBookSprite(Texture2D[] textures, int frames, int framesPerSecond, int width, int height)
        {
            // Every frame texture is drawn from its top-left corner at the given width and height.
            sourceRect = new Rectangle(0, 0, width, height);
            // Milliseconds use integer division, so 24 fps gives 41 ms per frame.
            timePerFrame = new TimeSpan(0, 0, 0, 0, 1000 / framesPerSecond);
            this.textures = textures;
            this.frames = frames;
        }

        public override Texture2D Texture
        {
            get { return textures[currentIndex]; }
        }

        public override Rectangle SourceRectangle
        {
            get
            {
                return sourceRect;
            }
        }

        public override void Update(GameTime gameTime)
        {
            periodElapsed += gameTime.ElapsedGameTime;
            // Moves at most one frame per call; the leftover time is kept so the pace stays even.
            if (periodElapsed > timePerFrame)
            {
                periodElapsed -= timePerFrame;
                MoveToNextFrame();
            }
        }

        private void MoveToNextFrame()
        {
            currentIndex++;
            // Wraps back to 0 once the index reaches the frame count.
            if (currentIndex >= frames)
                currentIndex = currentIndex % frames;
        }
    }
}

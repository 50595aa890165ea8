/*
 * Plays a one-shot animation by showing one whole texture per frame, each through the same fixed
 * source rectangle. Update adds up game time and steps the texture index. When the index runs past
 * the frame count, it is held on the last frame and EndAnimation raises the end event.
 * StartAnimation rewinds to the first texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    public class FlipBookAnimation : OneTimeAnimation
    {
        private TimeSpan periodElapsed = TimeSpan.Zero;
        private readonly TimeSpan timePerFrame = TimeSpan.Zero;
        private readonly int frames;
        private Texture2D[] textures;
        private int textureIndex;
        private Rectangle sourceRect;
        public FlipBookAnimation(Texture2D[] textures, int frames, int framesPerSecond, int width, int height)
        {
            sourceRect = new Rectangle(0, 0, width, height);
            // Integer division: 12 fps gives 1000 / 12 = 83 ms per frame.
            timePerFrame = new TimeSpan(0, 0, 0, 0, 1000 / framesPerSecond);
            this.textures = textures;
            this.frames = frames;
        }
        public override void StartAnimation()
        {
            base.StartAnimation();
            textureIndex = 0;
        }

        public override Texture2D Texture
        {
            get
            {
                return textures[textureIndex];
            }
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
            if (periodElapsed > timePerFrame)
            {
                textureIndex++;
                // Reset to zero rather than reduced by one frame's time, so any time beyond the
                // threshold is dropped.
                periodElapsed = TimeSpan.Zero;
            }
            if (textureIndex >= frames)
            {
                textureIndex--;
                EndAnimation();
            }
        }
    }
}

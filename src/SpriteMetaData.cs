/*
 * Describes how to build a sprite: its kind, asset base name, frame rate, frame size and frame
 * count. LoadSprite and BackgroundLoadSprite both switch on the kind and call the same loaders.
 * With a ContentManager the loaders read through the content pipeline; with null they use
 * BackgroundContentManager instead. Static and film-strip kinds use one texture named BaseName,
 * while flip-book kinds load one texture per frame, named BaseName plus a three-digit index.
 * BackgroundEnqueueSprite loads or queues those same textures without building a sprite.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace BrariRa.Pong
{
    public class SpriteMetaData
    {
        public readonly SpriteType Type;
        public readonly string BaseName = string.Empty;
        /// <summary>
        /// The constructors chain, so any field a shorter overload does not set stays at 0.
        /// </summary>
        public readonly int FramesPerSecond, Width, Height, Frames;

        public SpriteMetaData(SpriteType type, string baseName)
        {
            BaseName = baseName;
            Type = type;
        }

        public SpriteMetaData(SpriteType type, string baseName, int framesPerSecond, int width, int height)
            : this(type, baseName)
        {
            FramesPerSecond = framesPerSecond;
            Width = width;
            Height = height;
        }

        public SpriteMetaData(SpriteType type, string baseName, int framesPerSecond, int width, int height, int frames)
            : this(type, baseName, framesPerSecond, width, height)
        {
            Frames = frames;
        }

        /// <summary>
        /// Loads through the given ContentManager; a kind not listed falls through to the throw.
        /// </summary>
        public static Sprite LoadSprite(SpriteMetaData metaData, ContentManager content)
        {
            switch (metaData.Type)
            {
                case SpriteType.Static:
                    return LoadStaticSprite(metaData, content);
                case SpriteType.LoopingFilmStrip:
                    return LoadLoopingFilmStripSprite(metaData, content);
                case SpriteType.LoopingFlipBook:
                    return LoadLoopingFlipBookSprite(metaData, content);
                case SpriteType.FilmStripAnimation:
                    return LoadFilmStripAnimation(metaData, content);
                case SpriteType.FlipBookAnimation:
                    return LoadFlipBookAnimation(metaData, content);
            }
            throw new Exception("Sprite type not implemented");
        }

        /// <summary>
        /// Passes null content, so every loader reads through BackgroundContentManager.Instance.
        /// </summary>
        public static Sprite BackgroundLoadSprite(SpriteMetaData metaData)
        {
            switch (metaData.Type)
            {
                case SpriteType.Static:
                    return LoadStaticSprite(metaData, null);
                case SpriteType.LoopingFilmStrip:
                    return LoadLoopingFilmStripSprite(metaData, null);
                case SpriteType.LoopingFlipBook:
                    return LoadLoopingFlipBookSprite(metaData, null);
                case SpriteType.FilmStripAnimation:
                    return LoadFilmStripAnimation(metaData, null);
                case SpriteType.FlipBookAnimation:
                    return LoadFlipBookAnimation(metaData, null);
            }
            throw new Exception("Sprite type not implemented");
        }

        /// <summary>
        /// Flip-book kinds queue each frame texture; single-texture kinds call LoadTexture
        /// directly.
        /// </summary>
        public static void BackgroundEnqueueSprite(SpriteMetaData metaData)
        {
            switch (metaData.Type)
            {
                case SpriteType.Static:
                    EnqueueStaticSprite(metaData);
                    break;
                case SpriteType.LoopingFilmStrip:
                    EnqueueLoopingFilmStripSprite(metaData);
                    break;
                case SpriteType.LoopingFlipBook:
                    EnqueueLoopingFlipBookSprite(metaData);
                    break;
                case SpriteType.FilmStripAnimation:
                    EnqueueFilmStripAnimation(metaData);
                    break;
                case SpriteType.FlipBookAnimation:
                    EnqueueFlipBookAnimation(metaData);
                    break;
                default:
                    throw new Exception("Sprite type not implemented");
            }
        }

        private static Sprite LoadLoopingFlipBookSprite(SpriteMetaData metaData, ContentManager content)
        {
            // Frame names use the format "{0}{1:000}": base "Spin" with 3 frames gives "Spin000",
            // "Spin001" and "Spin002". A frame count of 0 gives an empty array.
            Microsoft.Xna.Framework.Graphics.Texture2D[] textures = new Microsoft.Xna.Framework.Graphics.Texture2D[metaData.Frames];
            for (int i = 0; i < metaData.Frames; i++)
            {
                if (content != null)
                    textures[i] = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(string.Format("{0}{1:000}", metaData.BaseName, i));
                else
                    textures[i] = BackgroundContentManager.Instance.LoadTexture(string.Format("{0}{1:000}", metaData.BaseName, i));
            }

            // This constructor takes the frame count before frame rate and size, while the
            // film-strip constructors take width, height, frame rate and then frame count.
            return new LoopingFlipBookSprite(textures, metaData.Frames, metaData.FramesPerSecond, metaData.Width, metaData.Height);
        }

        private static Sprite LoadLoopingFilmStripSprite(SpriteMetaData metaData, ContentManager content)
        {
            // One texture is used for all frames; frame size, rate and count are passed to the
            // sprite with it.
            if (content != null)
                return new LoopingFilmStripSprite(content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(metaData.BaseName), metaData.Width, metaData.Height, metaData.FramesPerSecond, metaData.Frames);
            else
                return new LoopingFilmStripSprite(BackgroundContentManager.Instance.LoadTexture(metaData.BaseName), metaData.Width, metaData.Height, metaData.FramesPerSecond, metaData.Frames);
        }

        private static Sprite LoadStaticSprite(SpriteMetaData metaData, ContentManager content)
        {
            if (content != null)
                return new StaticSprite(content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(metaData.BaseName));
            else
                return new StaticSprite(BackgroundContentManager.Instance.LoadTexture(metaData.BaseName));
        }

        private static Sprite LoadFilmStripAnimation(SpriteMetaData metaData, ContentManager content)
        {
            if (content != null)
                return new FilmStripAnimation(content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(metaData.BaseName), metaData.Width, metaData.Height, metaData.FramesPerSecond, metaData.Frames);
            else
                return new FilmStripAnimation(BackgroundContentManager.Instance.LoadTexture(metaData.BaseName), metaData.Width, metaData.Height, metaData.FramesPerSecond, metaData.Frames);
        }

        /// <summary>
        /// Uses the same frame naming and loading as LoadLoopingFlipBookSprite; only the resulting
        /// class differs.
        /// </summary>
        private static Sprite LoadFlipBookAnimation(SpriteMetaData metaData, ContentManager content)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D[] textures = new Microsoft.Xna.Framework.Graphics.Texture2D[metaData.Frames];
            for (int i = 0; i < metaData.Frames; i++)
            {
                if (content != null)
                    textures[i] = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(string.Format("{0}{1:000}", metaData.BaseName, i));
                else
                    textures[i] = BackgroundContentManager.Instance.LoadTexture(string.Format("{0}{1:000}", metaData.BaseName, i));
            }
            return new FlipBookAnimation(textures, metaData.Frames, metaData.FramesPerSecond, metaData.Width, metaData.Height);
        }

        /// <summary>
        /// Hands each frame name to EnqueueTextureLoading instead of loading it here.
        /// </summary>
        private static void EnqueueLoopingFlipBookSprite(SpriteMetaData metaData)
        {
            for (int i = 0; i < metaData.Frames; i++)
                BackgroundContentManager.Instance.EnqueueTextureLoading(string.Format("{0}{1:000}", metaData.BaseName, i));
        }

        /// <summary>
        /// Unlike the flip-book kinds, this loads the single texture right away through
        /// LoadTexture.
        /// </summary>
        private static void EnqueueLoopingFilmStripSprite(SpriteMetaData metaData)
        {
            BackgroundContentManager.Instance.LoadTexture(metaData.BaseName);
        }

        private static void EnqueueStaticSprite(SpriteMetaData metaData)
        {
            BackgroundContentManager.Instance.LoadTexture(metaData.BaseName);
        }

        private static void EnqueueFilmStripAnimation(SpriteMetaData metaData)
        {
            BackgroundContentManager.Instance.LoadTexture(metaData.BaseName);
        }

        private static void EnqueueFlipBookAnimation(SpriteMetaData metaData)
        {
            for (int i = 0; i < metaData.Frames; i++)
                BackgroundContentManager.Instance.EnqueueTextureLoading(string.Format("{0}{1:000}", metaData.BaseName, i));
        }
    }
}

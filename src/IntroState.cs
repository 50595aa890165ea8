/*
 * Plays the opening logo sequence, then hands off to the main menu. A textured quad spins about
 * the vertical axis while its speed falls linearly, snaps to face the camera at four seconds,
 * switches to the composite logo and fades out. After about 6.4 seconds, Update returns a
 * MainMenuState with the same parent. On its first call, Render loads the logo and the custom
 * effect, then draws the quad and two centred text lines.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BrariRa.Pong
{
    public class IntroState : GameState
    {
        // constants
        const float tf = 4f;
        /// <summary>
        /// The spin starts at 4π rad/s, two turns a second. With alpha it falls to 4π − 0.75π·4 = π
        /// rad/s at tf, after turning 10π, or five full turns.
        /// </summary>
        float omega0 = (float)(4 * Math.PI); // initial angular frequency
        float alpha = (float)(0.75 * Math.PI); // constant angular acceleration
        /// <summary>
        /// Phases in seconds from the first Update: spin until 4, switch the logo and start fading
        /// after 4.4, leave after 6.4.
        /// </summary>
        const float boopTime = tf + 0.4f;
        const float doneTime = tf + 2.4f;
        #region Attributes

        /// <summary>
        /// Passed to the effect's alpha each frame. From 4.4 s it drops by fadeRate per second, so
        /// 1 − 0.5 × 2 = 0 by the 6.4 s exit.
        /// </summary>
        float opacity = 1;
        float fadeRate = .5f;

        Color backgroundColor = Color.White;

        Game game;

        /// <summary>
        /// A private manager, so Dispose unloads this state's textures and effect without touching
        /// game.Content.
        /// </summary>
        ContentManager content;

        Effect effect;

        int[] indices;
        VertexPositionNormalTexture[] vertices;
        Texture2D logo;
        VertexDeclaration vertexDeclaration;

        TimeSpan elapsedTime = TimeSpan.Zero;

        float theta;

        float regFontScale;

        Matrix world;
        Matrix view;
        Matrix projection;

        Texture2D compositeLogo;
        float fontScale;

        // copyright notice
        public const string CopyrightText = "Copyright 2009 BrariRa Studios";
        public const string UrlText = "www.brarirastudios.example";
        SpriteFont copyrightFont;
        Rectangle displayRect;
        SpriteBatch spriteBatch;
        #endregion

        // playing SFXs
        bool reticleSoundPlayed = false;
        bool whooshingPlayed = false;

        bool isLoaded = false;

        #region Constructor

        public IntroState(GameState parentState, Game game)
            : base(parentState)
        {
            this.game = game;

            // make spritebatch
            spriteBatch = new SpriteBatch(game.GraphicsDevice);

            content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);

            // This BasicEffect is used only until the first Render, where Load disposes it and
            // loads the intro effect.
            effect = new BasicEffect(game.GraphicsDevice);
            indices = new int[] { 0, 1, 3, 0, 3, 2, 4, 5, 7, 4, 7, 6 };
            vertices = new VertexPositionNormalTexture[8];
            
            // A 2×2 square at z = 0, with texture coordinates spanning the whole logo.
            vertices[0] = new VertexPositionNormalTexture(new Vector3(-1f, 1f, 0f), new Vector3(0f, 0f, 1f), new Vector2(0f, 0f));
            vertices[1] = new VertexPositionNormalTexture(new Vector3(1f, 1f, 0f), new Vector3(0f, 0f, 1f), new Vector2(1f, 0f));
            vertices[2] = new VertexPositionNormalTexture(new Vector3(-1f, -1f, 0f), new Vector3(0f, 0f, 1f), new Vector2(0f, 1f));
            vertices[3] = new VertexPositionNormalTexture(new Vector3(1f, -1f, 0f), new Vector3(0f, 0f, 1f), new Vector2(1f, 1f));
            vertices[4] = new VertexPositionNormalTexture(new Vector3(-10f, 10f, -3f), new Vector3(0f, 0f, 1f), new Vector2(0f, 0f));
            vertices[5] = new VertexPositionNormalTexture(new Vector3(10f, 10f, -3f), new Vector3(0f, 0f, 1f), new Vector2(1f, 0f));
            vertices[6] = new VertexPositionNormalTexture(new Vector3(-10f, -10f, -3f), new Vector3(0f, 0f, 1f), new Vector2(0f, 1f));
            vertices[7] = new VertexPositionNormalTexture(new Vector3(10f, -10f, -3f), new Vector3(0f, 0f, 1f), new Vector2(1f, 1f));
            
            vertexDeclaration = VertexPositionNormalTexture.VertexDeclaration;
            world = Matrix.Identity;
            // The camera sits 5 units out on +Z, looking toward −Z with Y up, so the quad at the
            // origin is centred.
            view = Matrix.CreateLookAt(5 * Vector3.UnitZ, Vector3.Forward, Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), game.GraphicsDevice.Viewport.AspectRatio, 0.1f, 40f);
            compositeLogo = content.Load<Texture2D>("logo_ret");

            // Loaded through game.Content, so Dispose does not unload it.
            copyrightFont = game.Content.Load<SpriteFont>("TemporaryFont");

            // calculate the font scale
            fontScale = (Globals.RegularFontSize * game.GraphicsDevice.Viewport.Height) / copyrightFont.MeasureString("I").Y;

            // make rectangle
            displayRect = new Rectangle(game.GraphicsDevice.Viewport.X,
                                        game.GraphicsDevice.Viewport.Y,
                                        game.GraphicsDevice.Viewport.Width,
                                        game.GraphicsDevice.Viewport.Height);
        }

        #endregion

        #region Update

        /// <summary>
        /// Drives every phase from the elapsed intro time and returns this until 6.4 s.
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            if (!whooshingPlayed)
            {
                SoundManager.Instance.PlayFX(SoundFX.IntroWhooshing);
                whooshingPlayed = true;
            }

            if (elapsedTime.TotalSeconds < tf)
            {
                // Euler step, angle += ω(t)·Δt. At t = 1 s with a 1/60 s frame, ω = 3.25π, so
                // theta grows by about 0.17 rad.
                theta += Omega((float)elapsedTime.TotalSeconds) * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (theta > 2 * MathHelper.Pi)
                    theta -= 2 * MathHelper.Pi;
            }
            else
            {
                // Past tf the spin stops and the quad faces the camera squarely for the logo swap
                // and the fade.
                theta = 0;
            }

            if (elapsedTime.TotalSeconds > boopTime)
            {
                logo = compositeLogo;

                if (!reticleSoundPlayed)
                {
                    reticleSoundPlayed = true;
                    SoundManager.Instance.PlayFX(SoundFX.IntroReticle);
                }


                opacity -= fadeRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            world = Matrix.CreateRotationY(theta);

            if (elapsedTime.TotalSeconds > doneTime)
            {
                // The parent passes through, so the menu takes the intro's place in the parent
                // chain.
                return new MainMenuState(ParentState, game);
            }

            return this;
        }
        #endregion

        #region Render

        /// <summary>
        /// Loads content on the first call, then draws the rotated quad and the text overlay.
        /// </summary>
        public override void Render()
        {
            // Load runs first, so the parameters set below belong to the loaded intro effect.
            if (isLoaded != true)
            {
                Load();
                isLoaded = true;
            }

            // No culling, so the quad's back face stays visible while it faces away.
            game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            game.GraphicsDevice.Clear(backgroundColor);
            // Depth testing is off; the text lands on top purely by draw order.
            game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            effect.Parameters["World"].SetValue(world);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            effect.Parameters["tex"].SetValue(logo);
            effect.Parameters["alpha"].SetValue(opacity);
            effect.Parameters["backgroundColor"].SetValue(backgroundColor.ToVector4());

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Draws from vertices 0–3 using the first two triangles of indices, which is the
                // 2×2 quad.
                game.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2, vertexDeclaration);
            }

            // draw the copyright stuff
            spriteBatch.Begin();

            // copyright
            Vector2 strLen = copyrightFont.MeasureString(CopyrightText);

            // Centres the string. On a 1280-wide screen, a 300 px string at scale 1.5 gives x =
            // 640 − 225 = 415.
            float x = (displayRect.Width / 2) - (strLen.X * fontScale / 2);

            spriteBatch.DrawString(copyrightFont, CopyrightText, new Vector2(x, 4f * displayRect.Height / 5f), Color.Black, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 1F);
            
            // url
            x = (displayRect.Width / 2) - (copyrightFont.MeasureString(UrlText) * fontScale / 2).X;

            // The second line starts one scaled text height below the first.
            spriteBatch.DrawString(copyrightFont, UrlText, new Vector2(x, 4.0f * displayRect.Height / 5 + strLen.Y * fontScale), Color.Black, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 1F);
            spriteBatch.End();
        }

        #endregion

        //------------------------------------------------------------------
        // USER-DEFINED HELPERS
        //------------------------------------------------------------------

        #region Dispose

        public override void Dispose()
        {
            // The vertex declaration is the shared one of VertexPositionNormalTexture and stays.
            content.Unload();
            spriteBatch.Dispose();
        }

        #endregion

        #region Load

        private void Load()
        {
            game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            logo = content.Load<Texture2D>("logo");
            // The placeholder effect made in the constructor is let go before it is replaced.
            effect.Dispose();
            effect = content.Load<Effect>("introEffect");
        }

        #endregion

        #region Omega

        /// <summary>
        /// Calculates the angular frequency of rotation.
        /// </summary>
        /// <param name="t">The amount of seconds which elapsed since the start of the rotation.</param>
        /// 
        /// <returns>The angular speed at time t.</returns>
        private float Omega(float t)
        {
            // Linear in t: Omega(0) = 4π, Omega(2) = 2.5π, Omega(4) = π.
            return omega0 - alpha * t;
        }

        #endregion
    }
}

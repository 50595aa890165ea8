/*
 * End-of-match state layered over the playing state. It plays an explosion on each planet whose
 * side is set in deadSides while fading the screen to black, then disposes itself and the playing
 * state. Finally it passes the winner and players to EndState under the playing state's parent.
 * Render places the explosion at each dead planet's rectangle, rotated toward that side, and then
 * covers everything with a black overlay whose alpha follows opacity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
	public class WinState : GameState
	{
		/// <summary>
		/// This is the opacity gained per second, so going from 0 to 1 takes 5 seconds.
		/// </summary>
		private const float fadeVelocity = 0.2f;

		private Game game;
		private Sides deadSides;
		private Player winner;
		private Texture2D fadeTex;
		private ContentManager content;
		private Rectangle screenRect;
		private SpriteBatch spriteBatch;
		private PlayingState parentPlayingState;
		private Player[] players;
		private Color fadeFilter = Color.White;
		private float opacity;
		private bool hasLoaded;

		private bool explosionsDone;
		private OneTimeAnimation explosion;
		
		public WinState(GameState parentState, Game game, Sides deadSides, Player winner, Player[] players) : base(parentState)
		{
			this.game = game;
			this.deadSides = deadSides;
			this.winner = winner;
			this.players = players;

			// Render reads the four planet rectangles from this cast parent.
			this.parentPlayingState = parentState as PlayingState;

			// A private ContentManager lets Dispose unload the fade texture without unloading the
			// game's own content.
			this.content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
			this.screenRect = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
			this.spriteBatch = new SpriteBatch(game.GraphicsDevice);

			this.fadeTex = content.Load<Texture2D>("black");

			this.explosion = (OneTimeAnimation)SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.FilmStripAnimation, @"Filmstrip\Explosion_0", 11, 400, 200, 60));
			// The handler unsubscribes itself the first time the animation ends.
			this.explosion.AnimationEnded += explosion_AnimationEnded;
		}
		
		public override GameState Update(GameTime gameTime)
		{
			// The explosion starts on the first Update rather than in the constructor, so its
			// timing begins when this state actually runs.
			if (!hasLoaded)
			{
				explosion.StartAnimation();
				
				hasLoaded = true;
			}
			
			// This is checked before incrementing, so the frame that reaches 1 renders fully black
			// once before the switch. ParentState is disposed here, but its own parent becomes
			// EndState's parent.
			if (opacity >= 1.0f)
			{
				ParentState.Dispose();
				Dispose();
				return new EndState(ParentState.ParentState, game, winner, players);
			}
			
			opacity += fadeVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
			// The clamp keeps alpha within 0–255 when a long frame overshoots. For example, 0.99
			// plus 0.2 × 0.1 s gives 1.01, which is clamped to 1.
			opacity = MathHelper.Clamp(opacity, 0, 1);
			
			explosion.Update(gameTime);
			
			// Only the alpha channel of the white filter changes. For example, opacity 0.5 gives
			// 127.5, which the byte cast truncates to 127.
			fadeFilter.A = (byte)(opacity * 255);
			
			return this;
		}
		
		void explosion_AnimationEnded(object sender, EventArgs e)
		{
			explosion.AnimationEnded -= explosion_AnimationEnded;
			explosionsDone = true;
		}

		public override void Render()
		{
			spriteBatch.Begin();

			// One origin is shared by all four sides; each draw rotates the frame about this
			// point.
			explosion.Origin = new Vector2(200, 155);

			if ((deadSides & Sides.Bottom) != 0)
			{
				//draw explosion for bottom
				explosion.DestinationRectangle = parentPlayingState.bottomPlanetRect;
				// The rectangle is widened by 10%, and its height is then set to half of the new
				// width. For example, a 200-wide rectangle becomes 220 by 110.
				explosion.DestinationRectangle.Width = (int)(explosion.DestinationRectangle.Width * 1.1f);
				explosion.DestinationRectangle.Height = (int)(explosion.DestinationRectangle.Width * .5f);
				explosion.Rotation = 0;

				spriteBatch.Draw(explosion.Texture, explosion.DestinationRectangle, explosion.SourceRectangle, Color.White, explosion.Rotation, explosion.Origin, SpriteEffects.None, 1);
			}
			
			if ((deadSides & Sides.Top) != 0)
			{
				//draw explosion for top
				explosion.DestinationRectangle = parentPlayingState.topPlanetRect;
				explosion.DestinationRectangle.Width = (int)(explosion.DestinationRectangle.Width * 1.1f);
				explosion.DestinationRectangle.Height = (int)(explosion.DestinationRectangle.Width * .5f);
				// Top, left and right use rotations of π, π/2 and 3π/2, turning the same frame to
				// face each planet's side, while the bottom side keeps it at 0.
				explosion.Rotation = MathHelper.Pi;

				spriteBatch.Draw(explosion.Texture, explosion.DestinationRectangle, explosion.SourceRectangle, Color.White, explosion.Rotation, explosion.Origin, SpriteEffects.None, 1);
			}
			
			if ((deadSides & Sides.Left) != 0)
			{
				//draw explosion for left
				explosion.DestinationRectangle = parentPlayingState.leftPlanetRect;
				explosion.DestinationRectangle.Width = (int)(explosion.DestinationRectangle.Width * 1.1f);
				explosion.DestinationRectangle.Height = (int)(explosion.DestinationRectangle.Width * .5f);
				explosion.Rotation = MathHelper.PiOver2;

				spriteBatch.Draw(explosion.Texture, explosion.DestinationRectangle, explosion.SourceRectangle, Color.White, explosion.Rotation, explosion.Origin, SpriteEffects.None, 1);
			}
			
			if ((deadSides & Sides.Right) != 0)
			{
				//draw explosion for right
				explosion.DestinationRectangle = parentPlayingState.rightPlanetRect;
				explosion.DestinationRectangle.Width = (int)(explosion.DestinationRectangle.Width * 1.1f);
				explosion.DestinationRectangle.Height = (int)(explosion.DestinationRectangle.Width * .5f);
				explosion.Rotation = MathHelper.PiOver2 * 3;

				spriteBatch.Draw(explosion.Texture, explosion.DestinationRectangle, explosion.SourceRectangle, Color.White, explosion.Rotation, explosion.Origin, SpriteEffects.None, 1);
			}

			// The fade is drawn last in the batch, so it covers the explosions. Because this state
			// renders after its parent, it also covers the game scene.
			spriteBatch.Draw(fadeTex, screenRect, fadeFilter);

			spriteBatch.End();				
		}
		
		public override void Dispose()
		{
			// The explosion comes from the background loader's shared cache and stays.
			content.Unload();
			spriteBatch.Dispose();
		}
	}
}

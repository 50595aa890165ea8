/*
 * Game host. It sets up a display-sized, multisampled device with a variable time step, creates
 * the shared sound, background-content and statistics managers, and queues filmstrip sprites for
 * background loading. Each Update refreshes the gamepads, sound and background loader, then asks
 * the current state for the next state; a null result exits the game. Draw renders the whole
 * parent chain from the root down, so each overlay state draws over the states beneath it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using BrariRa;
using System;

namespace BrariRa.Pong
{
	public class PongGame : Game
	{
		private readonly GraphicsDeviceManager graphics;
		private SpriteBatch spriteBatch;
		private GameState currentState;
		
		public PongGame()
		{
			this.graphics = new GraphicsDeviceManager(this);
            // Multisampling is asked for here; the sample count is set in
            // graphics_PreparingDeviceSettings.
            graphics.PreferMultiSampling = true;
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
			// Gamer services are added as a game component so they are updated each frame along
			// with the rest of the game.
			this.Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

			Content.RootDirectory = "Content";

			// The time step is variable and vsync is off, so Update and Draw run as often as they
			// can. Per-frame logic must therefore scale by ElapsedGameTime, as the gamepad
			// vibration timer and the WinState fade do.
			this.IsFixedTimeStep = false;
			this.graphics.SynchronizeWithVerticalRetrace = false;
		}

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Asks for four samples; the device lowers the count to what the adapter supports.
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
        }

	 	protected override void Initialize()
		{
			// The back buffer is sized to the current display mode, and ApplyChanges makes that
			// size take effect now, before the intro state is created.
			this.graphics.PreferredBackBufferWidth = this.graphics.GraphicsDevice.DisplayMode.Width;
			this.graphics.PreferredBackBufferHeight = this.graphics.GraphicsDevice.DisplayMode.Height;
			this.graphics.ApplyChanges();
			
			// The intro state is the root of the state chain, so it has no parent state.
			this.currentState = new IntroState(null, this);
			
			// This creates the instance that Update later reaches through SoundManager.Instance,
			// so it must exist before the first Update.
			SoundManager.CreateSoundManager("Content\\Sound\\pong.xgs", "Content\\Sound\\soundBank.xsb", "Content\\Sound\\waveBank.xwb");
            
            BackgroundContentManager.Initialize(Content, new int[]
                {
                    1,
                    4,
                    5,
                });

            // These managers are set up before base.Initialize, which goes on to call LoadContent;
            // LoadContent queues sprites for background loading.
            StatisticsManager.Initialize(this);

            base.Initialize();
		}

		protected override void LoadContent()
		{
			this.spriteBatch = new SpriteBatch(base.GraphicsDevice);

			// Planet, power-up, explosion and meteor filmstrips are queued here for the background
			// loader instead of being loaded directly with Content.
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Planet0_0", 11, 400, 152, 70));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Planet1_0", 11, 400, 152, 70));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Planet2_0", 11, 400, 152, 70));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Planet3_0", 11, 400, 152, 70));
			
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\ExtendPowerup_0", 11, 100, 100, 60));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Multiball_0", 11, 100, 100, 60));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Health_0", 11, 100, 100, 60));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\DoubleDamage_0", 11, 100, 100, 70));
			
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\Explosion_0", 11, 400, 200, 60));
			// PlanetHeal is the only sprite queued as a one-shot FilmStripAnimation; every other
			// entry here loops.
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.FilmStripAnimation, @"Filmstrip\PlanetHeal_0", 11, 400, 200, 51));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\SmallExplosion_0", 11, 100, 100, 24));
			
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\GoldMeteor_0", 11, 100, 100, 30));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\IceMeteor_0", 11, 100, 100, 24));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\CrystalMeteor_0", 11, 100, 100, 24));
			SpriteMetaData.BackgroundEnqueueSprite(new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\DoubleDamageMeteor_0", 11, 100, 100, 60));
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
			// Gamepads update first so that ButtonClick in the states compares this frame's state
			// against the previous one.
			Gamepad.Update(gameTime);		
			SoundManager.Instance.Update(gameTime);
			BackgroundContentManager.Instance.Update(gameTime);

			// A state returns itself to continue or a replacement to switch. Null means quit, and
			// base.Update still runs for this frame.
			currentState = currentState.Update(gameTime);
			if (currentState == null)
			{
				Exit();
			}

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			this.graphics.GraphicsDevice.Clear(Color.Black);
			RenderStateStack(currentState);
		
			base.Draw(gameTime);
		}

		/// <summary>
		/// This recurses to the root first, so ancestors render before their children and the
		/// current state ends up on top. For example, a WinState whose parent is a PlayingState
		/// draws the game scene first, then the explosions and the fade.
		/// </summary>
		void RenderStateStack(GameState state)
		{
			if (state == null)
			{
				return;
			}
			
			if (state.ParentState != null)
			{
				RenderStateStack(state.ParentState);
			}
			
			state.Render();
		}
	}
}

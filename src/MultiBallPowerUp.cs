/*
 * Multi-ball power-up. On activation it adds one ball at once and draws a counter of 0 or 1. Once
 * the pickup is off screen, it adds one more ball each time a full second passes while counting
 * down, then raises its deactivation event.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
	public class MultiBallPowerUp : PowerUp
	{
		private Random random;
		private int counter = -1;
		private TimeSpan periodElapsed = TimeSpan.Zero;
		private readonly TimeSpan period = new TimeSpan(0, 0, 1);

		#region Constructors

		public MultiBallPowerUp(Vector2 position, Vector2 velocity, float width, float height)
			: base(position, velocity, width, height)
		{

		}

		#endregion

		public override void Activate(
			PongWorld world, 
			Rectangle playingArea, 
			Player[] players, 
			Player owner, 
			Ball ball,
			Dictionary<Ball, int> damageDictionary, 
			Dictionary<PhysicalObject, Sprite> spriteDictionary, 
			List<OneTimeAnimation> animations)
		{
			random = new Random();
			// Next(2) yields 0 or 1, so one activation adds one or two balls in all. With 0, the
			// first off-screen Update deactivates it; with 1, a second ball follows after about a
			// second.
			counter = random.Next(2); //min = 0, max = 1 balls generated

			this.ball = ball;
			this.world = world;
			this.damageDictionary = damageDictionary;

			this.world.AddBall();	//this adds a ball immediately
			IsOnScreen = false;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			if (IsOnScreen)
			{
				return; //do not count down until off of the screen
			}

			periodElapsed += gameTime.ElapsedGameTime;

			// The comparison is strict, and subtracting the period keeps the leftover time. For
			// example, 1.016 s elapsed leaves 0.016 s toward the next period.
			if (periodElapsed > period)
			{
				periodElapsed -= period;
				this.world.AddBall();
				counter--;
			}

			if (counter <= 0)
			{
				BeDeactivated(this, new PowerUpEventArgs(this, null));
			}
		}
	}
}

/*
 * Simulates a Pong field on the unit square, with one paddle on each edge, any number of balls and
 * drifting power-ups. The owner calls Update once per frame. Each call moves everything, applies
 * each paddle's pull to the balls, removes balls that leave the square or reach their speed limit,
 * resolves collisions, and may spawn a power-up. AddBall and AddPowerUp create objects near the
 * centre and announce them through events. Update and the deactivation handler edit the Balls and
 * PowerUps lists in place.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace BrariRa.Pong
{
    public class PongWorld
    {
        public Paddle TopPaddle;
        public Paddle BottomPaddle;
        public Paddle RightPaddle;
        public Paddle LeftPaddle;

        public List<Ball> Balls;
        public List<PowerUp> PowerUps;

        public event BallEventHandler BallCreated;
        public event BallEventHandler BallOutOfBounds;
        public event BallEventHandler BallDiedOnField;
        public event PowerUpEventHandler PowerUpCaptured;
        public event PowerUpEventHandler PowerUpCreated;

        const float StandardPaddleLength = 0.2f;
        const float StandardPaddleThickness = 0.1f;
        const float StandardBallSize = 0.1f;
        Random random = new Random();

        const float InitialPowerUpProb = 0.1f;
        const float PowerUpProbIncrease = 0.05f;

        /// <summary>
        /// Chance of a spawn at each one-second roll. It grows while no power-up is on screen and
        /// returns to InitialPowerUpProb after a spawn.
        /// </summary>
        float PowerUpProbability;

        /// <summary>
        /// Time collected toward the next roll. It only advances in frames with no power-up on
        /// screen.
        /// </summary>
        TimeSpan elapsedPowerupPeriod = TimeSpan.Zero;

        public PongWorld()
        {
            Balls = new List<Ball>(3);
            PowerUps = new List<PowerUp>(3);
            // Each paddle sits at the middle of its edge, moved inward by half its thickness so
            // its outer face lies on the border. For example, thickness 0.1 puts the top paddle's
            // centre at y = 0.05. Top and bottom are long along X; left and right are long along
            // Y.
            TopPaddle = new Paddle(new Vector2(0.5f, StandardPaddleThickness / 2), StandardPaddleLength, StandardPaddleThickness, Vector2.UnitX, new Vector2(0.5f, -StandardPaddleThickness), 1);
            BottomPaddle = new Paddle(new Vector2(0.5f, 1 - StandardPaddleThickness / 2), StandardPaddleLength, StandardPaddleThickness, Vector2.UnitX, new Vector2(0.5f, 1 + StandardPaddleThickness), 0);
            LeftPaddle = new Paddle(new Vector2(StandardPaddleThickness / 2, 0.5f), StandardPaddleThickness, StandardPaddleLength, Vector2.UnitY, new Vector2(-StandardPaddleThickness, 0.5f), 2);
            RightPaddle = new Paddle(new Vector2(1 - StandardPaddleThickness / 2, 0.5f), StandardPaddleThickness, StandardPaddleLength, Vector2.UnitY, new Vector2(1 + StandardPaddleThickness, 0.5f), 3);
        }

        public void AddBall()
        {
            double epsilon = .01;
            Vector2 ballSpawn = new Vector2(0.5f, 0.5f);
            // Picks a launch angle in [0, 2π) radians.
            double rand = random.NextDouble() * Math.PI * 2;
            double tmp = rand;
            // Reduces the angle by quarter turns until it lands in (-π/2, 0]. The result tells how
            // far the angle sits below the next axis direction.
            while (tmp > 0) { tmp -= Math.PI / 2; }
            // Within 0.01 rad below an axis, the angle is pushed past it by 0.01 plus up to 0.5
            // rad. For example, rand = π/2 − 0.005 leaves tmp = −0.005, so it gets nudged. An
            // exact 0 skips the loop and is nudged too.
            if (tmp > -epsilon)
            {
                rand += epsilon + random.NextDouble() * 0.5;
            }

            // A unit direction scaled to speed 0.5.
            Vector2 ballVelocity = new Vector2((float)Math.Cos(rand), (float)Math.Sin(rand)) * 0.5f;
            Ball newBall = new Ball(ballSpawn, ballVelocity, StandardBallSize);
            Balls.Add(newBall);

            if (BallCreated != null)
                BallCreated(this, new BallEventArgs(newBall));

        }

        public void AddPowerUp()
        {
            double rand = random.NextDouble() * Math.PI * 2;
            // Places the power-up on a circle of radius 0.2 around the field centre.
            Vector2 position = new Vector2((float)Math.Cos(rand), (float)Math.Sin(rand)) * StandardPaddleLength;
            position += new Vector2(0.5f, 0.5f);
            rand = random.NextDouble() * Math.PI * 2;
            // Moves it in an independent random direction at speed 0.2.
            Vector2 velocity = new Vector2((float)Math.Cos(rand), (float)Math.Sin(rand)) * StandardPaddleLength;
            PowerUp powerUp = null;
            // Next(4) returns 0 to 3, so one of the four cases always assigns powerUp.
            int powerUpInt = random.Next(4);
            switch (powerUpInt)
            {
                case 0:
                    powerUp = new HealPowerUp(position, velocity, StandardBallSize, StandardBallSize);
                    break;
                case 1:
                    powerUp = new DoubleDamagePowerUp(position, velocity, StandardBallSize, StandardBallSize);
                    break;
                case 2:
                    powerUp = new PaddleExtensionPowerUp(position, velocity, StandardBallSize, StandardBallSize);
                    break;
                case 3:
                    powerUp = new MultiBallPowerUp(position, velocity, StandardBallSize, StandardBallSize);
                    break;
            }
            PowerUps.Add(powerUp);

            if (PowerUpCreated != null)
                PowerUpCreated(this, new PowerUpEventArgs(powerUp, null));
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < Balls.Count; i++)
            {
                Balls[i].Update(gameTime);

                // apply gravity with respect to each of the paddle's properties
                Balls[i].Velocity += (BottomPaddle.ApplyGravity(Balls[i]) +
                                      TopPaddle.ApplyGravity(Balls[i]) +
                                      LeftPaddle.ApplyGravity(Balls[i]) +
                                      RightPaddle.ApplyGravity(Balls[i])) * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            for (int i = 0; i < PowerUps.Count; i++)
            {
                PowerUps[i].Update(gameTime);
            }

            TopPaddle.Update(gameTime);
            BottomPaddle.Update(gameTime);
            RightPaddle.Update(gameTime);
            LeftPaddle.Update(gameTime);

            // kill any balls that have left the field or reached maximum velocity
            for (int i = 0; i < Balls.Count; i++)
            {
                if (Balls[i].Position.X > 1 || Balls[i].Position.X < 0 ||
                    Balls[i].Position.Y > 1 || Balls[i].Position.Y < 0)
                {
                    Ball tmp = Balls[i];
                    Balls.Remove(tmp);
                    // The next ball has moved into slot i, so it is checked next.
                    i--;

                    if (BallOutOfBounds != null) BallOutOfBounds(this, new BallEventArgs(tmp));
                    // Skips the speed check, so each removed ball raises exactly one event.
                    continue;
                }

                if (Balls[i].HitMaxVelocity)
                {
                    Ball tmp = Balls[i];
                    Balls.Remove(tmp);
                    // Shifts back so the ball that moved into slot i is not skipped.
                    i--;

                    if (BallDiedOnField != null) BallDiedOnField(this, new BallEventArgs(tmp));
                }
            }

            for (int i = 0; i < Balls.Count; i++)
            {
                // Starting j at i and skipping i == j tests each unordered pair of balls once.
                for (int j = i; j < Balls.Count; j++)
                {
                    if (i != j && PhysicalObject.CircleCollisionTest(Balls[i], Balls[j]))
                    {
                        Balls[i].Collide(Balls[j]);
                    }
                }

                for (int j = 0; j < PowerUps.Count; j++)
                {
                    if (PowerUps[j].IsOnScreen)
                    {
                        if (PhysicalObject.RectangleCollisionTest(Balls[i], PowerUps[j]))
                        {
                            Balls[i].Collide(PowerUps[j]);
                            PowerUps[j].Collide(Balls[i]);

                            if (PowerUpCaptured != null)
                            {
                                PowerUpCaptured(this, new PowerUpEventArgs(PowerUps[j], Balls[i]));
                                // Once captured, the power-up stays in the list until it raises
                                // Deactivated. The handler then removes it.
                                PowerUps[j].Deactivated += PowerUpDeactivatedHandler;
                            }
                        }
                    }
                }

                // Top and bottom are tested with else-if, and so are right and left. A ball near a
                // corner can still touch one horizontal and one vertical paddle in the same frame.
                if (PhysicalObject.RectangleCollisionTest(Balls[i], TopPaddle))
                {
                    Balls[i].Collide(TopPaddle);
                    TopPaddle.Collide(Balls[i]);
                }
                else if (PhysicalObject.RectangleCollisionTest(Balls[i], BottomPaddle))
                {
                    Balls[i].Collide(BottomPaddle);
                    BottomPaddle.Collide(Balls[i]);
                }
                if (PhysicalObject.RectangleCollisionTest(Balls[i], RightPaddle))
                {
                    Balls[i].Collide(RightPaddle);
                    RightPaddle.Collide(Balls[i]);
                }
                else if (PhysicalObject.RectangleCollisionTest(Balls[i], LeftPaddle))
                {
                    Balls[i].Collide(LeftPaddle);
                    LeftPaddle.Collide(Balls[i]);
                }
            }

            // Spawning only proceeds while every power-up in the list is off screen.
            bool NoPowerUp = true;
            for (int i = 0; i < PowerUps.Count; ++i)
            {
                if (PowerUps[i].IsOnScreen)
                    NoPowerUp = false;
            }
            if (NoPowerUp)
            {
                // Adds 0.05 per second. Starting from 0.1, four quiet seconds bring the chance to
                // about 0.3.
                PowerUpProbability += (float)(gameTime.ElapsedGameTime.TotalSeconds * PowerUpProbIncrease);
                elapsedPowerupPeriod += gameTime.ElapsedGameTime;
                // Rolls at most once per accumulated second. The timer resets after every roll,
                // but the probability resets only on a spawn.
                if (elapsedPowerupPeriod.TotalSeconds > 1)
                {
                    elapsedPowerupPeriod = TimeSpan.Zero;
                    if (random.NextDouble() <= PowerUpProbability)
                    {
                        PowerUpProbability = InitialPowerUpProb;
                        AddPowerUp();
                    }
                }
            }
        }

        private void PowerUpDeactivatedHandler(object sender, PowerUpEventArgs args)
        {
            // Unsubscribes first, so the world holds no handler on a power-up it is dropping.
            args.PowerUp.Deactivated -= PowerUpDeactivatedHandler;
            PowerUps.Remove(args.PowerUp);
        }

        private void BallDiedHandler(object sender, PhysicalObjectDiedArgs args)
        {
            // Raises the event before removing the ball, so listeners still find it in Balls.
            if (BallDiedOnField != null) BallDiedOnField(this, new BallEventArgs((Ball)args.DeadObject));
            Balls.Remove((Ball)args.DeadObject);
        }
    }

    /// <summary>
    /// Carries the power-up and, on capture, the ball that touched it. Ball is null for creation
    /// events.
    /// </summary>
    public class PowerUpEventArgs : EventArgs
    {
        public readonly PowerUp PowerUp;
        public readonly Ball Ball;

        public PowerUpEventArgs(PowerUp powerUp, Ball ball)
        {
            PowerUp = powerUp;
            Ball = ball;
        }
    }
}

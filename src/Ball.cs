using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
    /// <summary>
    /// Ball is the cube object that players will hit back and forth. 
    /// Ball overrides the Collide function in PhysicalObject to support further logic.
    /// </summary>
    public class Ball : PhysicalObject
    {
        /// <summary>
        /// Paddle causing vector changes in this object
        /// </summary>
        public Paddle Owner = null;

        /// <summary>
        /// To prevent infinite bouncing, we hardcode a maximum velocity for this ball.
        /// </summary>
        private float maxVelocity = 2.5f;
        /// <summary>
        /// The fraction of the paddle's velocity added to the ball on each paddle hit; a paddle
        /// moving at 2 adds 0.6.
        /// </summary>
        private const float dragFactor = .3f;
        /// <summary>
        /// More than this many paddle reflections within one accumulatorPeriod sets hitMaxVelocity.
        /// </summary>
        private const int reflectionMax = 5;

        /// <summary>
        /// Indicates that this ball was moving very fast, or bouncing too often, in its last update.
        /// </summary>
        private bool hitMaxVelocity;
        /// <summary>
        /// Counts paddle deflections. Update resets it each time accumulatorPeriod passes.
        /// </summary>
        private int reflectionAccumulator = 0;

        /// <summary>
        /// A history of who has owned this ball, so in multiplayer, a player can cheat the ball
        /// back to the vicitim of the ball's collision.
        /// </summary>
        public Stack<Paddle> ownerHistory = new Stack<Paddle>();

        private BallPaddleCollisionHandler _onBallPaddleCollision;

        // Accumulator to hit free multiple paddle reflection checks
        private TimeSpan accumulatorPeriodElapsed = TimeSpan.Zero;
        /// <summary>
        /// 100 ms window: 6 or more paddle hits within it set hitMaxVelocity.
        /// </summary>
        private TimeSpan accumulatorPeriod = new TimeSpan(0, 0, 0, 0, 100);

        public Ball(Vector2 position, Vector2 velocity, float size) :
            base(position, velocity, size, size)
        { }

        public event BallPaddleCollisionHandler BallPaddleCollision
        {
            add { _onBallPaddleCollision += value; }
            remove { _onBallPaddleCollision -= value; }
        }

        /// <summary>
        /// Respond to collisions with another object. This adjust the ball's velocity
        /// to that of the pong-player.
        /// </summary>
        /// <param name="otherObject">object that this ball is hitting</param>
        public override void Collide(PhysicalObject otherObject)
        {
            if (otherObject is Paddle)
            {
                // Ownership changes and the event fires before the ball is separated and
                // deflected, so handlers see the ball's velocity from before the bounce.
                SoundManager.Instance.PlayFX(SoundFX.BallOnPaddle);
                ChangeOwner((otherObject as Paddle));                
                if (_onBallPaddleCollision != null)
                {
                    _onBallPaddleCollision(Owner);
                }

                UndoCollision(otherObject);
                PaddleDeflection((otherObject as Paddle));
            }
            else if (otherObject is Ball)
            {
                SoundManager.Instance.PlayFX(SoundFX.BallOnBall);
                UndoCircleCollision(otherObject);
                BallDeflection((otherObject as Ball));
            }
        }

        /// <summary>
        /// Undoes a collision by moving any rectangle back in the direction of its velocity until
        /// the are no longer colliding
        /// </summary>
        /// <param name="otherObject">the object not currently in view as a rectangle</param>
        private void UndoCollision(PhysicalObject otherObject)
        {
            // Incremental vector of our own object. Increment is small to avoid taking so much 
            // away from the other object that it can't move well.
            Vector2 myIncr = 0.001f * this.Velocity;
            // Both objects step back along their own velocities, 1/1000 of a velocity per step,
            // until they no longer overlap.
            Vector2 otherIncr = 0.001f * otherObject.Velocity;

            // If the difference is zero, increament this our x more
            if ((myIncr - otherIncr).Length() < 0.00001)
            {
                // If the two velocities are almost equal, stepping both back would never separate
                // them, so the ball gets an extra X step. Even so, if the ball is standing still
                // and the other object moves, this step can point the ball either way.
                myIncr.X += 0.001f;
            }

            while(PhysicalObject.RectangleCollisionTest(this, otherObject))
            {
                this.Position -= myIncr;
                otherObject.Position -= otherIncr;
            }
        }

        /// <summary>
        /// Same step-back scheme as UndoCollision, but it stops once the circle test no longer
        /// reports overlap. Used for ball-to-ball contact.
        /// </summary>
        private void UndoCircleCollision(PhysicalObject otherObject)
        {
            // Incremental vector of our own object. Increment is small to avoid taking so much 
            // away from the other object that it can't move well.
            Vector2 myIncr = 0.001f * this.Velocity;
            Vector2 otherIncr = 0.001f * otherObject.Velocity;

            // If the difference is zero, increament this our x more
            if ((myIncr - otherIncr).Length() < 0.00001)
            {
                myIncr.X += 0.001f;
            }

            while (PhysicalObject.CircleCollisionTest(this, otherObject))
            {
                this.Position -= myIncr;
                otherObject.Position -= otherIncr;
            }
        }

        /// <summary>
        /// Handles physically bouncing a ball off another.
        /// </summary>
        /// <remarks>Ball-to-ball spin has been removed, I just don't see the value right
        /// now while we're trying to randomly be able to speed things up.</remarks>
        /// <param name="otherObject">other ball</param>
        private void BallDeflection(Ball otherObject)
        {
            // The velocity parts along the line between centres are swapped, which matches an
            // elastic hit between equal masses. If both centres are at the same point the line
            // cannot be normalized.
            Vector2 line = otherObject.Position - this.Position;
            line.Normalize();

            float strength1 = Vector2.Dot(line, this.Velocity);
            float strength2 = Vector2.Dot(line, otherObject.Velocity);

            // Example: line (1,0), this (2,1), other (-1,0). This becomes (-1,1) and the other
            // becomes (2,0).
            this.Velocity -= strength1 * line;
            this.Velocity += strength2 * line;

            otherObject.Velocity -= strength2 * line;
            otherObject.Velocity += strength1 * line;
        }

        private void PaddleDeflection(Paddle otherObject)
        {
            reflectionAccumulator++;

            float lThreshold = otherObject.Bounds.X;
            float rThreshold = otherObject.Bounds.X + otherObject.Bounds.Width;
            float uThreshold = otherObject.Bounds.Y;
            float dThreshold = otherObject.Bounds.Y + otherObject.Bounds.Height;
            // The ball centre is sorted into one of nine zones around the paddle bounds. The
            // velocity is flipped only where it still points into the paddle, so a ball already
            // moving away is not sent back.
            if (this.Position.X < lThreshold)
            {
                if (this.Position.Y < uThreshold)
                {
                    if (this.Velocity.X > 0) this.Velocity.X *= -1;
                    if (this.Velocity.Y > 0) this.Velocity.Y *= -1;
                }
                else if (this.Position.Y > dThreshold)
                {
                    if (this.Velocity.X > 0) this.Velocity.X *= -1;
                    if (this.Velocity.Y < 0) this.Velocity.Y *= -1;
                }
                else
                {
                    if (this.Velocity.X > 0) this.Velocity.X *= -1;
                }
            }
            else if (this.Position.X > rThreshold)
            {
                if (this.Position.Y < uThreshold)
                {
                    if (this.Velocity.X < 0) this.Velocity.X *= -1;
                    if (this.Velocity.Y > 0) this.Velocity.Y *= -1;
                }
                else if (this.Position.Y > dThreshold)
                {
                    if (this.Velocity.X < 0) this.Velocity.X *= -1;
                    if (this.Velocity.Y < 0) this.Velocity.Y *= -1;
                }
                else
                {
                    if (this.Velocity.X < 0) this.Velocity.X *= -1;
                }
            }
            else
            {
                // A centre inside the bounds on both axes matches no zone, so no component is
                // flipped and only the drag term applies.
                if (this.Position.Y < uThreshold)
                {
                    if (this.Velocity.Y > 0) this.Velocity.Y *= -1;
                }
                else if (this.Position.Y > dThreshold)
                {
                    if (this.Velocity.Y < 0) this.Velocity.Y *= -1;
                }
            }
            // Added after the reflection, so a moving paddle pushes the ball along its own
            // direction.
            this.Velocity += dragFactor * otherObject.Velocity;
        }

        /// <summary>
        /// Gets whether this ball exceeds our max velocity.
        /// </summary>
        public bool HitMaxVelocity
        {
            get { return this.hitMaxVelocity; }
        }

        /// <summary>
        /// Sets the owner of this ball, as well as remembering previous owners.
        /// </summary>
        /// <param name="newOwner">New Paddle</param>
        public void ChangeOwner(Paddle newOwner)
        {
            // Every paddle hit is pushed, including repeated hits by the same paddle, so the
            // history can hold the same paddle many times in a row.
            this.ownerHistory.Push(newOwner);
            this.Owner = newOwner;
        }

        /// <summary>
        /// Give each ball a max velocity in order to not go waaay too fast
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            accumulatorPeriodElapsed += gameTime.ElapsedGameTime;
            // The flag tells of this update alone, so it is cleared before the checks below.
            this.hitMaxVelocity = false;
            // Only the count from the window that just ended is checked.
            if (accumulatorPeriodElapsed > accumulatorPeriod)
            {
                accumulatorPeriodElapsed = TimeSpan.Zero;
                if (reflectionAccumulator > reflectionMax) { hitMaxVelocity = true; }
                reflectionAccumulator = 0;
            }

            // Always compare the length of the velocity vector
            float velocity = Velocity.Length();
            
            // Scaling by max/length keeps the direction and caps the speed. At 5.0 with a maximum
            // of 2.5, the velocity is halved.
            if (velocity > this.maxVelocity)
            {
                // Adjust the velocity vector of this thang
                this.Velocity *= (maxVelocity / velocity);
                // Use a flag to tell the display object to lower the speed a notch
                this.hitMaxVelocity = true;
            }
            // The speed is capped before base.Update, so the move made this frame already uses the
            // capped velocity.
            base.Update(gameTime);
        }
    }
}

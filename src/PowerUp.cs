/*
 * Defines power-ups that drift toward the point (0.5, 0.5) until they are picked up, plus two
 * kinds that act on the player who gets them. Activate receives the world, the players, the owner
 * and shared collections; it takes the power-up off screen and starts its effect. The Deactivated
 * event is raised through BeDeactivated when the effect ends. The heal lowers the owner's damage
 * by one and plays an animation at that player's side, ending when the animation finishes. The
 * paddle extension expands the owner's paddle and contracts it after eight seconds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    public abstract class PowerUp : PhysicalObject
    {
        /// <summary>
        /// Pull toward the center, in position units per second squared.
        /// </summary>
        const float acceleration = .3f;
        public bool IsOnScreen = true;
        protected PongWorld world;
        protected Player[] players;
        protected Player owner;
        protected Ball ball;
        protected Dictionary<Ball, int> damageDictionary;
        protected Dictionary<PhysicalObject, Sprite> spriteDictionary;
        readonly Vector2 center = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The shown implementations set IsOnScreen to false and raise Deactivated when their
        /// effect is over.
        /// </summary>
        public abstract void Activate(PongWorld world, Rectangle playingArea, Player[] players, Player owner, Ball ball, Dictionary<Ball, int> damageDictionary, Dictionary<PhysicalObject, Sprite> spriteDictionary, List<OneTimeAnimation> animations);
        public event PowerUpEventHandler Deactivated;

        public PowerUp(Vector2 position, Vector2 velocity, float width, float height)
            : base(position, velocity, width, height)
        {

        }

        public override void Collide(PhysicalObject otherObject)
        {

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The offset to the center is made a unit vector, scaled by acceleration and elapsed
            // seconds, and added to velocity, so the pull has the same strength at any distance.
            Vector2 toCenter = center - Position;
            toCenter.Normalize();
            toCenter *= acceleration;
            Velocity += toCenter * (float)(gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Lets subclasses raise Deactivated; nothing happens when no handler is attached.
        /// </summary>
        protected void BeDeactivated(object sender, PowerUpEventArgs args)
        {
            if (Deactivated != null)
                Deactivated(sender, args);
        }
    }

    class HealPowerUp : PowerUp
    {
        OneTimeAnimation healAnimation;
        List<OneTimeAnimation> animations;

        public HealPowerUp(Vector2 position, Vector2 velocity, float width, float height)
            : base(position, velocity, width, height)
        {
        }

        public override void Activate(PongWorld world, Rectangle playingArea, Player[] players, Player owner, Ball ball, Dictionary<Ball, int> damageDictionary, Dictionary<PhysicalObject, Sprite> spriteDictionary, List<OneTimeAnimation> animations)
        {
            this.ball = ball;
            this.world = world;
            this.damageDictionary = damageDictionary;
            this.animations = animations;
            this.IsOnScreen = false;
            // The metadata gives 11 fps, 400 by 200 frames and 51 frames; the origin set below is
            // the center of one such frame.
            this.healAnimation = (OneTimeAnimation)SpriteMetaData.BackgroundLoadSprite(new SpriteMetaData(SpriteType.FilmStripAnimation, "Filmstrip\\PlanetHeal_0", 11, 400, 200, 51));

            // With no owner there is nothing to heal, so the power-up ends at once.
            if (owner == null)
            {
                this.BeDeactivated(this, new PowerUpEventArgs(this, null));
                return;
            }

            if (owner.Damage > 0)
            {
                // Healing a player who is at maximum damage counts as a revival for human players.
                if (owner.Damage >= PlayingState.DamageMax)
                {
                    HumanPlayer player = owner as HumanPlayer;
                    if (player != null)
                        StatisticsManager.Instance.playerStatistics[player.playerIndex].numTimesRevived++;
                }

                SoundManager.Instance.PlayFX(SoundFX.HealPowerup);
                owner.Damage--;
                Rectangle drawRectangle = new Rectangle();

                // Height is half the playing area's width and width is 1.2 times it; an 800-wide
                // area gives a 960 by 400 rectangle.
                drawRectangle.Width = playingArea.Width;
                drawRectangle.Height = (int)(drawRectangle.Width / 2.0f);
                drawRectangle.Width = (int)(drawRectangle.Width * 1.2f);

                healAnimation.Origin = new Vector2(200, 100);
                // The animation is placed 10% in from the owner's edge and rotated to face into
                // the field.
                if (owner.paddle == world.BottomPaddle)
                {
                    drawRectangle.X = playingArea.X + playingArea.Width / 2;
                    drawRectangle.Y = (int)(playingArea.Y + playingArea.Height * 0.9);
                    healAnimation.Rotation = 0.0f;
                }
                else if (owner.paddle == world.TopPaddle)
                {
                    drawRectangle.X = playingArea.X + playingArea.Width / 2;
                    drawRectangle.Y = (int)(playingArea.Y + playingArea.Height * 0.1);
                    healAnimation.Rotation = (float)Math.PI;
                }
                else if (owner.paddle == world.LeftPaddle)
                {
                    drawRectangle.X = (int)(playingArea.X + playingArea.Width * 0.1);
                    drawRectangle.Y = playingArea.Y + playingArea.Height / 2;
                    healAnimation.Rotation = (float)Math.PI / 2.0f;
                }
                else if (owner.paddle == world.RightPaddle)
                {
                    drawRectangle.X = (int)(playingArea.X + playingArea.Width * 0.9);
                    drawRectangle.Y = playingArea.Y + playingArea.Height / 2;
                    healAnimation.Rotation = (float)Math.PI * 3.0f / 2.0f;
                }

                healAnimation.DestinationRectangle = drawRectangle;
            }

            this.animations.Add(this.healAnimation);
            // AnimationEndedHandler later removes the animation and raises Deactivated.
            this.healAnimation.AnimationEnded += new EventHandler(AnimationEndedHandler);
            healAnimation.StartAnimation();
        }

        void AnimationEndedHandler(object sender, EventArgs args)
        {
            // Delegate equality compares target and method, so this new delegate detaches the one
            // added in Activate.
            healAnimation.AnimationEnded -= new EventHandler(AnimationEndedHandler);
            animations.Remove(healAnimation);
            this.BeDeactivated(this, new PowerUpEventArgs(this, null));
        }
    }

    public class PaddleExtensionPowerUp : PowerUp
    {
        Paddle paddle;
        /// <summary>
        /// How long the expansion lasts once the power-up has been taken.
        /// </summary>
        TimeSpan period = new TimeSpan(0, 0, 8);
        TimeSpan periodElapsed = TimeSpan.Zero;

        public PaddleExtensionPowerUp(Vector2 position, Vector2 velocity, float width, float height)
            : base(position, velocity, width, height)
        {
        }

        public override void Activate(PongWorld world, Rectangle playingArea, Player[] players, Player owner, Ball ball, Dictionary<Ball, int> damageDictionary, Dictionary<PhysicalObject, Sprite> spriteDictionary, List<OneTimeAnimation> animations)
        {
            if (owner != null)
            {
                SoundManager.Instance.PlayFX(SoundFX.ExtensionPowerup);
                this.paddle = owner.paddle;
                this.paddle.Expand();
            }
            this.IsOnScreen = false;
        }

        public void Deactivate()
        {
            SoundManager.Instance.PlayFX(SoundFX.ExtensionPowerdown);

            if (this.paddle != null)
                this.paddle.Contract();

            this.BeDeactivated(this, new PowerUpEventArgs(this, null));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Timing starts only after Activate has taken the power-up off screen; the base Update
            // still moves it.
            if (this.IsOnScreen)
                return;

            periodElapsed += gameTime.ElapsedGameTime;

            if (periodElapsed > period)
                this.Deactivate();
        }
    }
}

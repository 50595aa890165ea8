using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    /// <summary>
    /// Makes a ball deal damage 2 until that ball goes out of bounds.
    /// </summary>
    public class DoubleDamagePowerUp : PowerUp
    {
        public DoubleDamagePowerUp(Vector2 position, Vector2 velocity, float width, float height) : base(position, velocity, width, height)
        {
        }

        public override void Activate(PongWorld world, Rectangle playingArea, Player[] players, 
            Player owner, Ball ball, Dictionary<Ball, int> damageDictionary, 
            Dictionary<PhysicalObject, Sprite> spriteDictionary, List<OneTimeAnimation> animations)
        {

            // These are stored because the out-of-bounds handler runs later and needs the same
            // ball and world.
            this.ball = ball;
            this.damageDictionary = damageDictionary;
            this.spriteDictionary = spriteDictionary;
            this.world = world;
            //No longer part of gameplay, but we don't want to Remove it
            //from the array because this Power-Up object still exists
            IsOnScreen = false;
            SoundManager.Instance.PlayFX(SoundFX.DoubleDamagePowerup);
            //Tell the damageDictionary
            damageDictionary[ball] = 2;

            //Change the ball sprite effect to reflect this
            spriteDictionary[ball] = SpriteMetaData.BackgroundLoadSprite(
                new SpriteMetaData(SpriteType.LoopingFilmStrip, @"Filmstrip\DoubleDamageMeteor_0", 11, 100, 100, 60));
            //subscribe to the ball out of bounds event
            //this lets us know when to change the ball back
            world.BallOutOfBounds += new BallEventHandler(BallOutOfBoundsHandler);
        }

        private void BallOutOfBoundsHandler(Object sender, BallEventArgs args)
        {
            // Other balls leaving the field are ignored, so only the boosted ball ends the effect.
            if (args.Ball == ball) {
                // Removing a new delegate instance works because delegate equality compares target
                // and method.
                world.BallOutOfBounds -= new BallEventHandler(BallOutOfBoundsHandler);
                //This power-down doesn't require any animation
                BeDeactivated(this, new PowerUpEventArgs(this, null));
            }
        }
        
    }
}

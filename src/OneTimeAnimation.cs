/*
 * Base for sprites that play once, adding start and end events, placement fields and a running
 * flag to Sprite. Subclasses override StartAnimation and call the base version to raise
 * AnimationStarted. They call EndAnimation from Update when their last frame is reached. Both
 * events are raised with null event data.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    public abstract class OneTimeAnimation : Sprite
    {
        #region Animation events
        public event EventHandler AnimationStarted;
        public event EventHandler AnimationEnded;//even more evented than an event
        #endregion
        #region All that hard work passing variables down to subclasses
        /// <summary>
        /// Placement values for whoever draws the animation; this class only stores them.
        /// </summary>
        public Rectangle DestinationRectangle;
        public Vector2 Origin;
        public float Rotation;
        #endregion
        #region Flags
        protected bool isRunning;
        #endregion
        #region Overridden ctors
        public OneTimeAnimation()
        {
            
        }
        public OneTimeAnimation(Rectangle destinationRectangle, Vector2 origin, float rotation)
        {
            DestinationRectangle = destinationRectangle;
            Origin = origin;
            Rotation = rotation;
        }
        #endregion

        #region Overridden animation control
        protected void EndAnimation()
        {
            // Cleared before notifying, so handlers already see the animation as stopped.
            isRunning = false;
            if (AnimationEnded != null)
            {
                AnimationEnded(this, null);
            }
        }
        public virtual void StartAnimation()
        {
            isRunning = true;
            if (AnimationStarted != null)
            {
                AnimationStarted(this, null);
            }
        }
        #endregion
    }
}

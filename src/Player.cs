using System;
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
	/// <summary>
	/// An innovative implementation of a paddle controller is to delegate the functionality
	/// entirely to a controller rather than knowing about a specific paddle.  This can make
	/// switching between different controllers more easy.
	/// </summary>
	public abstract class Player
	{
        public readonly Paddle paddle;
        private int damage;
        public readonly string Name;

        public Player(Paddle paddle, string name)
        {
            this.paddle = paddle;
            Name = name;

            // Goes through the property, which may be overridden in a subclass.
            Damage = 0;
        }
        public virtual bool IsConnected()
        {
            return true;
        }
		public abstract void Update(GameTime gameTime);

        public virtual int Damage
        {
            get
            {
                return Math.Max(0, damage);
            }
            set
            {
                // Once damage is negative, only setting it to zero is accepted; the getter never
                // reports below zero.
                if (damage >= 0 || value == 0)
                {
                    damage = value;
                }
            }
        }
    }
}

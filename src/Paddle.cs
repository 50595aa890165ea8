/*
 * A Pong paddle that slides along one axis of a 0 to 1 strip and clamps itself to a dead-zone
 * margin at each end. It can be lengthened and restored, and it computes an inverse-square pull on
 * a ball toward a planet position, scaled by its gravity field.
 */
using BrariRa;
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
	public class Paddle : PhysicalObject
	{
		#region Constants (4)

		private const float deadZone = 0.1f;
		///<summary>StandardLength = 0.2f</summary>
		public const float StandardLength = 0.2f; //one fifth of the playing area
		///<summary>StandardThickness = 0.7f</summary>
		public const float StandardThickness = 0.7f;
		///<summary>ExtendedLength = 0.28f</summary>
		public const float ExtendedLength = 0.28f;
		private const float gamma = 0.1f;
		#endregion Constants 

		#region Fields (1) 

		///<summary>Direction of the paddle going towards the positive part of the 0.1 to 0.9 strip</summary>
		public readonly Vector2 PositiveDirection;

		private readonly float originalLength;
		private bool vertical = false;
		private bool isExpanded = false;

		public int PlayerIndex = -1;
		public float gravity = 0;
		#endregion Fields 

		#region Constructors (1) 

		public Paddle(Vector2 position, float width, float height, Vector2 positiveDirection, Vector2 planetPosition, int playerIndex) : base(position, Vector2.Zero, width, height)
		{
			this.PositiveDirection = positiveDirection;

			// Any positive X component in the direction makes the paddle horizontal, so Length
			// maps to width. A zero or negative X makes it vertical, so Length maps to height.
			if (Vector2.Dot(positiveDirection, Vector2.UnitX) > 0)
			{
				vertical = false;
			}
			else
			{
				vertical = true;
			}

			// This is read after vertical is set so it takes the correct side of Bounds. Expand
			// and Contract both scale from this value.
			this.originalLength = Length;
			this.planetPosition = planetPosition;
			PlayerIndex = playerIndex;
		}

		#endregion Constructors 

		public override void Collide(PhysicalObject otherObject)
		{
			return;
		}

		#region Properties (2) 

		///<summary>The length of the paddle along its direction of travel</summary>
		public float Length
		{
			get
			{
				if (this.vertical)
					return Bounds.Height;
				return Bounds.Width;
			}
			set
			{
				if (this.vertical)
					Bounds.Height = value;
				else
					Bounds.Width = value;
			}
		}

		///<summary>Velocity of the paddle along the PositiveRight ray</summary>
		/// <param name="velocity">Speed to set the paddle's velocity as in the PositiveRight direction.</param>
		public void SetVelocity(float velocity)
		{
			this.Velocity = velocity * PositiveDirection;
			Vector2 position = this.Position;

			// This is the low-end check: the trailing edge (projected centre minus half the
			// length) has passed deadZone. For example, a centre at 0.12 with length 0.2 gives
			// 0.02 − 0.1 = −0.08, so the paddle moves +0.08 to a centre of 0.20, leaving its edge
			// exactly at 0.1.
			if (velocity < 0 && Vector2.Dot(PositiveDirection, position) - Length / 2f < deadZone)
			{
				this.Position -= (Vector2.Dot(PositiveDirection, position) - Length / 2f - deadZone) * PositiveDirection;
				this.Velocity = Vector2.Zero;
				return;
			}

			// This mirrors the low end: the overshoot past 1 − deadZone is subtracted, so the
			// leading edge lands exactly on 0.9 and the paddle stops.
			if (velocity > 0 && Vector2.Dot(PositiveDirection, position) + Length / 2f > 1 - deadZone)
			{
				this.Position -= (Vector2.Dot(PositiveDirection, position) + Length / 2f + deadZone - 1) * PositiveDirection;
				this.Velocity = Vector2.Zero;
			}
		}

		public bool IsExpanded
		{
			get { return isExpanded; }
		}

		public void Expand()
		{	
			// The paddle becomes 1.4 times its original length. Repeated calls do not compound,
			// because each one scales from originalLength rather than the current length.
			Length = 1.4f * originalLength;
			isExpanded = true;
		}
		
		public void Contract()
		{
			Length = originalLength;
			isExpanded = false;
		}
		#region Fields (1) 
		private Vector2 planetPosition;
		#endregion Fields 

		public Vector2 ApplyGravity(Ball ball)
		{
			Vector2 gravityVector;
			Vector2 planetDirection = this.planetPosition - ball.Position;
			// The squared distance is taken before Normalize turns planetDirection into a unit
			// vector. The pull is gamma × gravity / distance², so with gravity at its default of 0
			// a ball away from the planet feels no pull.
			float distanceSquared = planetDirection.LengthSquared();
			planetDirection.Normalize();
			gravityVector = gamma / distanceSquared * planetDirection * this.gravity;
			return gravityVector;
		}
		#endregion Properties 
	}
}

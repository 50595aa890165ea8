/*
 * Base for moving game objects that hold an axis-aligned rectangle and a velocity; Position reads
 * and writes the rectangle's center. Update moves the center by velocity times elapsed seconds,
 * and two static tests check overlap as rectangles or as circles.
 */
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
    public abstract class PhysicalObject
    {
        public Vector2 Velocity;
        public RectangleF Bounds;

        public Vector2 Position
        {
            get { return new Vector2(Bounds.X + Bounds.Width / 2.0f, Bounds.Y + Bounds.Height / 2.0f); }
            set
            {
                Bounds.X = value.X - Bounds.Width / 2.0f;
                Bounds.Y = value.Y - Bounds.Height / 2.0f;
            }
        }

        public PhysicalObject(Vector2 position, Vector2 velocity, float width, float height)
        {
            Velocity = velocity;
            Bounds.Width = width;
            Bounds.Height = height;

            // Bounds stores the top-left corner, so the given center is shifted by half the size.
            Bounds.X = position.X - width / 2.0f;
            Bounds.Y = position.Y - height / 2.0f;
        }

        public virtual void Update(GameTime gameTime)
        {
            Position += Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public abstract void Collide(PhysicalObject otherObject);

        public static bool RectangleCollisionTest(PhysicalObject a, PhysicalObject b)
        {
            return a.Bounds.Intersects(b.Bounds);
        }

        public static bool CircleCollisionTest(PhysicalObject a, PhysicalObject b)
        {
            // Widths serve as diameters and heights are ignored. Example: two objects 0.04 wide
            // collide when their centers are less than 0.04 apart.
            return (a.Position - b.Position).Length() < (a.Bounds.Width / 2.0f + b.Bounds.Width / 2.0f);
        }
    }
}

using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public float Left { get { return this.X; } }
        public float Right { get { return this.X + this.Width; } }
        public float Top { get { return this.Y; } }
        public float Bottom { get { return this.Y + this.Height; } }

        public RectangleF(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public bool Intersects(RectangleF other)
        {
            // Only the corners of this rectangle are tested against the inside of the other, with
            // strict bounds. A rectangle that fully contains the other, or shares an edge with it,
            // reports no intersection, and the test is not symmetric.
            if (this.Left < other.Right && this.Left > other.Left)
            {
                if (this.Top < other.Bottom && this.Top > other.Top)
                    return true;
                if (this.Bottom < other.Bottom && this.Bottom > other.Top)
                    return true;
            }
            else if (this.Right < other.Right && this.Right > other.Left)
            {
                if (this.Top < other.Bottom && this.Top > other.Top)
                    return true;
                if (this.Bottom < other.Bottom && this.Bottom > other.Top)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A static field, not readonly, so any code can reassign it.
        /// </summary>
        public static RectangleF Zero = new RectangleF(0, 0, 0, 0);
    }
}

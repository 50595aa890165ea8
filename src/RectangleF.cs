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
            // The two intersect when their spans overlap on both axes, with strict bounds, so
            // rectangles that only share an edge do not. Equal edges and one rectangle inside the
            // other count, and the test is symmetric.
            if (this.Left < other.Right && other.Left < this.Right)
            {
                if (this.Top < other.Bottom && other.Top < this.Bottom)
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

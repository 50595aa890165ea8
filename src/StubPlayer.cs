/*
 * A Player with a fixed name whose Update does nothing each frame.
 */
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
    public class StubPlayer : Player
    {
        public StubPlayer(Paddle paddle) : base(paddle, "Stubalicious")
        {
        }

        public override void Update(GameTime gameTime)
        {
        }
    }
}

/*
 * Base for screens linked through ParentState. Update returns the state to run next, which is
 * itself to stay on screen.
 */
namespace BrariRa.Pong
{
    public abstract class GameState
    {
        public readonly GameState ParentState;

        public GameState(GameState parentState)
        {
            this.ParentState = parentState;
        }

        public abstract GameState Update(Microsoft.Xna.Framework.GameTime gameTime);
        public abstract void Render();
        public abstract void Dispose();
    }
}

/*
 * A state that, on its first Update, builds a one-ball world with a single human player on the
 * bottom paddle using gamepad one, then hands off to PlayingState under the same parent.
 */
using BrariRa.Pong;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
	public class TestState : GameState
	{
		private Game game;

		public TestState(GameState parentState, Game game) : base(parentState)
		{
			this.game = game;
		}

		public override GameState Update(GameTime gameTime)
		{
			PongWorld world = new PongWorld();
			world.AddBall();
			Player[] players = {new HumanPlayer(world.BottomPaddle, Gamepad.PlayerOne, PlayerIndex.One)};

			return new PlayingState(ParentState, this.game, world, players);
		}

		public override void Render()
		{
			return;
		}

		public override void Dispose()
		{
			return;
		}

	}
}

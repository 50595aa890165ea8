using BrariRa.Pong;
using Microsoft.Xna.Framework;
using Xunit;
using Button = BrariRa.Pong.VirtualGamePads.Button;

namespace Pong.Tests
{
    [Collection("Game")]
    public class GameTests
    {
        private readonly GameDriver driver;

        public GameTests(GameDriver driver)
        {
            this.driver = driver;
        }

        [Fact]
        public void TheIntroLeadsToTheMainMenu()
        {
            driver.Start(() => new IntroState(null, driver.Game));
            driver.Until(() => driver.State is MainMenuState, 20);
        }

        [Fact]
        public void PadOneSeatsTheBottomPlayerAndStartFillsTheOtherSeatsWithComputers()
        {
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Press(0, Button.A);
            Assert.IsType<LobbyState>(driver.State);
            driver.Press(0, Button.A);
            driver.Press(0, Button.Start);

            LoadingState loading = Assert.IsType<LoadingState>(driver.State);
            PongWorld world = GameDriver.Field<PongWorld>(loading, "world");
            Player[] players = GameDriver.Field<Player[]>(loading, "players");
            HumanPlayer human = Assert.IsType<HumanPlayer>(players[0]);
            Assert.Equal("Player 1", human.Name);
            Assert.Same(world.BottomPaddle, human.paddle);
            Assert.Equal(PlayerIndex.One, human.playerIndex);
            for (int seat = 1; seat < 4; seat++)
                Assert.IsType<ComputerPlayer>(players[seat]);
        }
    }
}

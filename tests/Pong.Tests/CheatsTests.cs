/*
 * Checks that Cheats.CheckForCheat finds the heal code with other buttons on both sides of it,
 * raising CheatEnabled once with that cheat and player, and that the code's first 15 buttons alone
 * return false and raise nothing.
 */
using System.Collections.Generic;
using BrariRa.Pong;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pong.Tests
{
    public class CheatsTests
    {
        [Fact]
        public void CheckForCheatFindsACodeInsideLongerInputAndNotAPartOfOne()
        {
            PongWorld world = new PongWorld();
            ComputerPlayer player = new ComputerPlayer(world.BottomPaddle, world);
            List<CheatEventArgs> raised = new List<CheatEventArgs>();
            CheatEventHandler handler = (sender, args) => raised.Add(args);
            // CheatEnabled is static, so the handler is removed in finally; otherwise later tests
            // would keep adding to this list.
            Cheats.CheatEnabled += handler;
            try
            {
                // Two stray buttons come before the code and one after it, so a match must not be
                // tied to either end of the buffer.
                List<Buttons> buffer = new List<Buttons> { Buttons.B, Buttons.DPadLeft };
                buffer.AddRange(Cheats.healCheat);
                buffer.Add(Buttons.X);
                Assert.True(Cheats.CheckForCheat(buffer, player));
                Assert.Single(raised);
                Assert.Equal(CheatType.Heal, raised[0].Cheat);
                Assert.Same(player, raised[0].Player);

                raised.Clear();
                Assert.False(Cheats.CheckForCheat(new List<Buttons>(Cheats.healCheat).GetRange(0, 15), player));
                Assert.Empty(raised);
            }
            finally
            {
                Cheats.CheatEnabled -= handler;
            }
        }
    }
}

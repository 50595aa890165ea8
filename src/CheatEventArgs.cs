/*
 * Carries a CheatType and a Player as event data, both set once by the constructor.
 */
using System;

namespace BrariRa.Pong
{
    public class CheatEventArgs : EventArgs
    {
        public readonly CheatType Cheat;
        public readonly Player Player;
        public CheatEventArgs(CheatType cheat, Player player)
        {
            Cheat = cheat;
            Player = player;
        }
    }
}

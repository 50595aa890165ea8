/*
 * Holds the gamepad button sequences that unlock cheats and finds them in a buffer of recent
 * presses. The static constructor builds seven 16-button codes and registers each one under its
 * CheatType in CheatList. CheckForCheat then scans a caller's buffer against every entry. On the
 * first match it raises CheatEnabled and marks a human player as a cheater in the statistics.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace BrariRa.Pong
{
    public static class Cheats
    {
        /// <summary>
        /// Every code built below has exactly this many buttons, so a buffer with fewer than 16
        /// entries can never match.
        /// </summary>
        public const int MaxCheatCodeSize = 16;

        public static readonly Dictionary<CheatType, Buttons[]> CheatList;
        public static readonly Buttons[] yoDawgCheat;
        public static readonly Buttons[] teamCheat;
        public static readonly Buttons[] healCheat;
        public static readonly Buttons[] fireCheat;
        public static readonly Buttons[] extendCheat;
        public static readonly Buttons[] ballStormCheat;
        public static readonly Buttons[] ballCheat;

        /// <summary>
        /// CheckForCheat raises this with a null sender, because the class is static; the args
        /// carry the matched CheatType and the player.
        /// </summary>
        public static event CheatEventHandler CheatEnabled;

        static Cheats()
        {
            yoDawgCheat = new Buttons[] { 
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y, 
                Buttons.DPadUp, Buttons.DPadUp,
                Buttons.DPadDown, Buttons.DPadDown,
                Buttons.DPadLeft, Buttons.DPadLeft,
                Buttons.DPadRight, Buttons.DPadRight };

            teamCheat = new Buttons[] { 
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y, 
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadLeft, Buttons.DPadRight,
                Buttons.DPadLeft, Buttons.DPadRight };

            healCheat = new Buttons[] {
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown,
                Buttons.DPadUp, Buttons.DPadDown
            };

            // Alternates DPadRight and DPadLeft eight times; a step of 2 divides 16 evenly, so i +
            // 1 stays in range.
            fireCheat = new Buttons[MaxCheatCodeSize];
            for (int i = 0; i < fireCheat.Length; i += 2)
            {
                fireCheat[i] = Buttons.DPadRight;
                fireCheat[i + 1] = Buttons.DPadLeft;
            }

            extendCheat = new Buttons[MaxCheatCodeSize];
            // Repeats Up, Left, Down, Right four times, filling indices 0 to 15.
            for (int i = 0; i < extendCheat.Length; i += 4)
            {
                extendCheat[i] = Buttons.DPadUp;
                extendCheat[i + 1] = Buttons.DPadLeft;
                extendCheat[i + 2] = Buttons.DPadDown;
                extendCheat[i + 3] = Buttons.DPadRight;
            }

            ballStormCheat = new Buttons[MaxCheatCodeSize];
            // Only the first 12 slots get the Up, Right, Down, Left cycle (three rounds); indices
            // 12 to 15 are set to A below.
            for (int i = 0; i < 12; i += 4)
            {
                ballStormCheat[i] = Buttons.DPadUp;
                ballStormCheat[i + 1] = Buttons.DPadRight;
                ballStormCheat[i + 2] = Buttons.DPadDown;
                ballStormCheat[i + 3] = Buttons.DPadLeft;
            }
            ballStormCheat[12] = Buttons.A;
            ballStormCheat[13] = Buttons.A;
            ballStormCheat[14] = Buttons.A;
            ballStormCheat[15] = Buttons.A;

            ballCheat = new Buttons[MaxCheatCodeSize] { 
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y, 
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
                Buttons.A, Buttons.A, Buttons.B ,Buttons.B,
                Buttons.X, Buttons.X, Buttons.Y, Buttons.Y};

            // Each CheatType is added once; Add throws on a duplicate key, so a repeated type
            // would make the static constructor fail.
            CheatList = new Dictionary<CheatType, Buttons[]>();

            CheatList.Add(CheatType.YoDawg, yoDawgCheat);
            CheatList.Add(CheatType.Heal, healCheat);
            CheatList.Add(CheatType.Fire, fireCheat);
            CheatList.Add(CheatType.PetHeads, ballCheat);
            CheatList.Add(CheatType.Extend, extendCheat);
            CheatList.Add(CheatType.BallStorm, ballStormCheat);
            CheatList.Add(CheatType.Team, teamCheat);
        }

        public static bool CheckForCheat(List<Buttons> buffer, Player player)
        {
            foreach (var keyValue in CheatList)
            {
                int foundOffset = -1;
                bool found = false;
                // Finds each next occurrence of the code's first button after the previous hit,
                // and stops once the search start would pass the end. Example: in a 20-entry
                // buffer with that button at 2 and 9, the code is tried at offset 2, then at
                // offset 9.
                while (foundOffset+1 < buffer.Count && (foundOffset = buffer.IndexOf(keyValue.Value[0], foundOffset+1)) > -1)
                {
                    found = true;
                    // A match needs the whole code to fit from this offset; any later offset
                    // leaves even less room, so the search for this code ends here.
                    if (buffer.Count - foundOffset < keyValue.Value.Length)
                    {
                        found = false;
                        break;
                    }
                    // Compares every position without stopping early; any mismatch clears found,
                    // and the while loop moves on to the next candidate offset.
                    for (int i = 0; i < keyValue.Value.Length; i++)
                    {
                        if (keyValue.Value[i] != buffer[foundOffset + i])
                        {
                            found = false;
                        }
                    }
                    if (found)
                    {
                        if (Cheats.CheatEnabled != null)
                        {
                            Cheats.CheatEnabled(null, new CheatEventArgs(keyValue.Key, player));
                        }
                        // Only human players get a statistics slot, indexed by playerIndex; other
                        // kinds of player still raised the event above.
                        HumanPlayer hp = player as HumanPlayer;
                        if (hp != null)
                        {
                            StatisticsManager.Instance.playerStatistics[hp.playerIndex].cheater = true;
                        }

                        // Returns at the first hit, so one call enables at most one cheat, even if
                        // the buffer holds several codes.
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

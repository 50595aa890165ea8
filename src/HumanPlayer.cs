/*
 * Maps one gamepad onto a paddle. Stick input becomes paddle velocity along the paddle's axis, and
 * the larger trigger sets paddle gravity while damage is below the maximum. Face-button and D-pad
 * clicks feed a rolling buffer that is checked against cheat codes every frame. The player's name
 * comes from the signed-in gamer at the same index when there is one. Using gravity and taking
 * damage both make the pad vibrate, and gravity time is added to the player's statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace BrariRa.Pong
{
    public class HumanPlayer : Player
    {
        public readonly Gamepad gamepad;
        public PlayerIndex playerIndex;
        /// <summary>
        /// Minimum stick deflection along the paddle axis that counts as movement.
        /// </summary>
        private static float movementThreshold = 0.05f;

        /// <summary>
        /// Recent button clicks in the order they happened; the oldest entries are dropped first.
        /// </summary>
        private List<Buttons> CheatCodeBuffer = new List<Buttons>(Cheats.MaxCheatCodeSize);

        private static string GetName(PlayerIndex index)
        {
            Gamer result = null;
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == index)
                {
                    result = gamer;
                    break;
                }
            }

            // PlayerIndex.One is 0, so a pad with no signed-in gamer at index One is named "Player
            // 1".
            return result != null ? result.Gamertag : string.Format("Player {0}", (int)index + 1);
        }

        public HumanPlayer(Paddle paddle, Gamepad gamepad, PlayerIndex playerIndex)
            : base(paddle, GetName(playerIndex))
        {
            this.gamepad = gamepad;
            this.playerIndex = playerIndex;
        }

        public override bool IsConnected()
        {
            return gamepad.IsConnected;
        }

        public override void Update(GameTime gameTime)
        {
            // The chosen stick vector, with Y already flipped, is projected onto the paddle's
            // axis, so only deflection along the paddle moves it.
            paddle.SetVelocity(Vector2.Dot(GetLeftStickDominant(), paddle.PositiveDirection));
            if (Damage < PlayingState.DamageMax)
            {
                // Gravity strength follows whichever trigger is pressed further, from 0 to 1.
                paddle.gravity = Math.Max(gamepad.Triggers.Right, gamepad.Triggers.Left);
                if (paddle.gravity > 0)
                {
                    gamepad.SetVibration(0.0f, 0.2f, 10.0);
                    StatisticsManager.Instance.playerStatistics[playerIndex].usingGravityTime += gameTime.ElapsedGameTime;
                }
            }
            else
                paddle.gravity = 0;

            // Cheats

            if (gamepad.ButtonClick(Buttons.A))
                CheatCodeBuffer.Add(Buttons.A);

            if (gamepad.ButtonClick(Buttons.B))
                CheatCodeBuffer.Add(Buttons.B);

            if (gamepad.ButtonClick(Buttons.X))
                CheatCodeBuffer.Add(Buttons.X);

            if (gamepad.ButtonClick(Buttons.Y))
                CheatCodeBuffer.Add(Buttons.Y);

            if (gamepad.ButtonClick(Buttons.DPadUp))
                CheatCodeBuffer.Add(Buttons.DPadUp);
            if (gamepad.ButtonClick(Buttons.DPadDown))
                CheatCodeBuffer.Add(Buttons.DPadDown);
            if (gamepad.ButtonClick(Buttons.DPadLeft))
                CheatCodeBuffer.Add(Buttons.DPadLeft);
            if (gamepad.ButtonClick(Buttons.DPadRight))
                CheatCodeBuffer.Add(Buttons.DPadRight);

            // Keeps the buffer as a sliding window of the latest clicks so that a code can match
            // at its end.
            if (CheatCodeBuffer.Count > Cheats.MaxCheatCodeSize)
                CheatCodeBuffer.RemoveAt(0);

            // Clearing after a match stops the same presses from triggering the cheat again on the
            // next frame.
            if(Cheats.CheckForCheat(CheatCodeBuffer, this))
                CheatCodeBuffer.Clear();
        }

        private Vector2 GetLeftStickDominant()
        {
            Vector2 result = Vector2.Zero;

            // The left stick wins if it moves along the paddle axis by more than 0.05, otherwise
            // the right stick if it does, otherwise the left stick. Example: left (0.02, 0) and
            // right (0.5, 0) on axis (1, 0) pick the right stick.
            if (Math.Abs(Vector2.Dot(gamepad.ThumbSticks.Left, paddle.PositiveDirection)) > movementThreshold)
                result = gamepad.ThumbSticks.Left;
            else if (Math.Abs(Vector2.Dot(gamepad.ThumbSticks.Right, paddle.PositiveDirection)) > movementThreshold)
                result = gamepad.ThumbSticks.Right;
            else
                result = gamepad.ThumbSticks.Left;

            // Stick Y grows upward while screen Y grows downward, so Y is negated.
            result.Y *= -1.0f;
            return result;
        }

        private Vector2 GetRightStickDominant()
        {
            Vector2 result = Vector2.Zero;

            if (Math.Abs(Vector2.Dot(gamepad.ThumbSticks.Right, paddle.PositiveDirection)) > movementThreshold)
                result = gamepad.ThumbSticks.Right;
            else if (Math.Abs(Vector2.Dot(gamepad.ThumbSticks.Left, paddle.PositiveDirection)) > movementThreshold)
                result = gamepad.ThumbSticks.Left;
            else
                result = gamepad.ThumbSticks.Right;

            result.Y *= -1.0f;
            return result;
        }

        public override int Damage
        {
            get
            {
                return base.Damage;
            }
            set
            {
                // Only an increase in damage vibrates the pad; healing or an unchanged value does
                // not.
                if (value > Damage)
                    gamepad.SetVibration(1.0f, 0.5f, 1000);
                base.Damage = value;
            }
        }
    }
}

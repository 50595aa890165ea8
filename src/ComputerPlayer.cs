/*
 * Drives a computer-controlled paddle each frame and gives each such player a name from a fixed
 * pool. At construction it draws a name that is not yet in the static used list, so names stay
 * distinct until ClearUsedNames empties that list. Update finds the nearest ball and steers toward
 * it at a fixed speed once it is close enough. It also turns on paddle gravity after more than two
 * seconds without a ball coming near, as long as damage is below the maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace BrariRa.Pong
{
    public class ComputerPlayer : Player
    {
        private static readonly List<string> names = new List<string>();
        private static readonly List<string> usedNames = new List<string>();
        private static readonly Random random = new Random();
        public readonly PongWorld pongworld;

        static ComputerPlayer()
        {
            names.Add("Toaster");
            names.Add("Calculator");
            names.Add("Hair Dryer");
            names.Add("Appliance");
            names.Add("Blender");
            names.Add("Television");
            names.Add("Radio");
            names.Add("Refrigerator");
            names.Add("Dish Washer");
        }

        /// <summary>
        /// Picks names at random until it finds one absent from usedNames, then records it so later
        /// computer players get different names.
        /// </summary>
        private static string GetComputerName()
        {
            string name = names[random.Next(names.Count)];
            while (usedNames.Contains(name))
                name = names[random.Next(names.Count)];
            usedNames.Add(name);
            return name;
        }

        public static void ClearUsedNames()
        {
            usedNames.Clear();
        }

        /// <summary>
        /// Time since a ball was last within 0.3 of the paddle; Update adds to it every frame and
        /// resets it.
        /// </summary>
        TimeSpan timeWithoutBall = TimeSpan.Zero;

        public ComputerPlayer(Paddle paddle, PongWorld pongworld)
            : base(paddle, GetComputerName())
        {
            this.pongworld = pongworld;
        }

        public override void Update(GameTime gameTime)
        {
            timeWithoutBall += gameTime.ElapsedGameTime;
            // Gravity switches on only after more than two seconds without a close ball, and it
            // stays off once damage reaches the maximum.
            if (this.Damage < PlayingState.DamageMax && timeWithoutBall.TotalSeconds > 2)
                paddle.gravity = 1;
            else
                paddle.gravity = 0;

            if (pongworld.Balls.Count > 0)
            {
                Ball closestBall = pongworld.Balls[0];
                float distance = (paddle.Position - pongworld.Balls[0].Position).Length();
                // Linear scan for the nearest ball; because the test is <=, a tie goes to the
                // later ball in the list.
                for (int i = 1; i < pongworld.Balls.Count; i++)
                {
                    float newDistance = (paddle.Position - pongworld.Balls[i].Position).Length();
                    if (newDistance <= distance)
                    {
                        closestBall = pongworld.Balls[i];
                        distance = newDistance;
                    }
                }

                Vector2 diff = closestBall.Position - paddle.Position;

                // Balls farther than 0.65 are ignored, so the paddle stops and the near-ball timer
                // keeps running.
                if (distance > 0.65)
                {
                    paddle.SetVelocity(0.0f);
                    return;
                }

                if (distance < 0.3)
                    timeWithoutBall = TimeSpan.Zero;
                

                // Only the offset along the paddle's axis matters. Example: offset (0.2, -0.3) on
                // axis (1, 0) gives 0.2, which is above the 0.001 buffer, so velocity becomes 0.6;
                // a value within ±0.001 is passed through unchanged.
                float dir = Vector2.Dot(diff, paddle.PositiveDirection);
                float buffer = 0.001f;
                float value = 0.6f;

                if (dir > buffer)
                    dir = value;
                else if (dir < -buffer)
                    dir = -value;

                paddle.SetVelocity(dir);
            }
            else
            {
                paddle.SetVelocity(0.0f);
            }
        }
    }
}

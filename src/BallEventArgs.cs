/*
 * Event data that hands the affected Ball to event handlers.
 */
using System;

namespace BrariRa.Pong
{
    public class BallEventArgs : EventArgs
    {
        public Ball Ball;

        public BallEventArgs(Ball ball)
        {
            this.Ball = ball;
        }
    }
}

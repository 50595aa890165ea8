/*
 * Delegate signatures for game events: ball-paddle collisions, object deaths, power-ups, ball
 * events and cheats.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace BrariRa.Pong
{
    public delegate void BallPaddleCollisionHandler(Paddle paddle);
    public delegate void PhysicalObjectDiedHandler(Object sender, PhysicalObjectDiedArgs args);
    public delegate void PowerUpEventHandler(Object sender, PowerUpEventArgs args);
    public delegate void BallEventHandler(Object sender, BallEventArgs args);
    /// <summary>
    /// Matches Cheats.CheatEnabled, which passes a null sender.
    /// </summary>
    public delegate void CheatEventHandler(Object sender, CheatEventArgs args);

}

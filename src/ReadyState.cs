/*
 * Adds a ball to the world and returns to the parent state. When built with isFirstReady, it plays
 * the Ready sound once and waits for more than one second of game time before adding the ball.
 * Otherwise it adds the ball on its first Update. It draws nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    public class ReadyState : GameState
    {
        private Game game;
        private PongWorld world;
        private TimeSpan timeElapsed = TimeSpan.Zero;
        private bool isFirstReady;
        private bool isFirstReadyStateOfTheGame;

        public ReadyState(GameState parentState, Game game, PongWorld world, bool isFirstReady) : base(parentState)
        {
            this.isFirstReady = isFirstReady;
            this.game = game;
            this.world = world;
            isFirstReadyStateOfTheGame = true;
        }

        public override GameState Update(GameTime gameTime)
        {
            if (isFirstReady)
            {
                if (isFirstReadyStateOfTheGame)
                {
                    SoundManager.Instance.PlayFX(SoundFX.Ready);
                    isFirstReadyStateOfTheGame = false;
                }
                // Time is tested before it is added, so the ball appears on the first Update after
                // more than a second has built up.
                if (timeElapsed.TotalSeconds > 1)
                {
                    world.AddBall();
                    return ParentState;
                }
                timeElapsed += gameTime.ElapsedGameTime;
                return this;
            }
            world.AddBall();
            return ParentState;
        }

        public override void Render()
        {
        }

        public override void Dispose()
        {
        }
    }
}

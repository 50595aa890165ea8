using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using BrariRa.Pong;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pong.Tests
{
    /// <summary>
    /// Runs one PongGame, started as Program.Main starts it, on a thread of its own; a test hands
    /// it steps that run on that thread after a frame's update.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public PongGame Game;
        public VirtualGamePads Pads;
        private readonly ConcurrentQueue<Func<bool>> steps = new ConcurrentQueue<Func<bool>>();
        private readonly Thread thread;
        private Exception failure;

        public GameDriver()
        {
            ManualResetEventSlim started = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                try
                {
                    Game = new PongGame();
                    Pads = VirtualGamePads.Attach(Game);
                    Game.Components.Add(new Stepper(Game, this));
                    started.Set();
                    Game.Run();
                }
                catch (Exception e)
                {
                    failure = e;
                    started.Set();
                }
            });
            thread.Start();
            started.Wait();
        }

        private class Stepper : GameComponent
        {
            private readonly GameDriver driver;

            public Stepper(Game game, GameDriver driver) : base(game)
            {
                this.driver = driver;
            }

            public override void Update(GameTime gameTime)
            {
                Func<bool> step;
                if (driver.steps.TryPeek(out step) && step())
                    driver.steps.TryDequeue(out step);
            }
        }

        /// <summary>
        /// Runs the condition after each frame until it holds; fails after the timeout or if the
        /// game has thrown.
        /// </summary>
        public void Until(Func<bool> condition, double seconds = 30)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            steps.Enqueue(() =>
            {
                if (!condition())
                    return false;
                done.Set();
                return true;
            });
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done.Wait(50))
            {
                if (failure != null)
                    throw new Exception("The game stopped", failure);
                if (DateTime.Now > end)
                    throw new TimeoutException("Not reached in " + seconds + " s; the state is " + State);
            }
        }

        public void Do(Action action)
        {
            Until(() => { action(); return true; });
        }

        public void Frames(int count)
        {
            Until(() => --count <= 0);
        }

        public void Seconds(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Until(() => DateTime.Now >= end, seconds + 30);
        }

        /// <summary>
        /// Holds a button down for a few frames, then lets it go.
        /// </summary>
        public void Press(int pad, VirtualGamePads.Button button)
        {
            Do(() => Pads.SetButton(pad, button, true));
            Frames(2);
            Do(() => Pads.SetButton(pad, button, false));
            Frames(2);
        }

        [DllImport(VirtualGamePads.Sdl)] private static extern int SDL_PushEvent(byte[] sdlEvent);

        /// <summary>
        /// Hands SDL a key going down or up, as the game window's keyboard would; the key is an
        /// SDL key code (13 is Enter).
        /// </summary>
        public void Key(int sdlKey, bool down)
        {
            byte[] sdlEvent = new byte[56];
            BitConverter.GetBytes(down ? 0x300 : 0x301).CopyTo(sdlEvent, 0);
            sdlEvent[12] = (byte)(down ? 1 : 0);
            BitConverter.GetBytes(sdlKey).CopyTo(sdlEvent, 20);
            Do(() => SDL_PushEvent(sdlEvent));
            Frames(2);
        }

        public GameState State
        {
            get { return Field<GameState>(Game, "currentState"); }
        }

        /// <summary>
        /// Disposes the states running now and puts the given one in their place.
        /// </summary>
        public T Start<T>(Func<T> state) where T : GameState
        {
            T started = null;
            Do(() =>
            {
                for (GameState old = State; old != null; old = old.ParentState)
                    old.Dispose();
                started = state();
                Set(Game, "currentState", started);
            });
            return started;
        }

        private static FieldInfo FieldInfo(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// Reads a field the game keeps to itself.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)FieldInfo(owner, name).GetValue(owner);
        }

        public static void Set(object owner, string name, object value)
        {
            FieldInfo(owner, name).SetValue(owner, value);
        }

        public void Dispose()
        {
            if (failure == null)
                Do(() => Game.Exit());
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameDriver>
    {
    }
}

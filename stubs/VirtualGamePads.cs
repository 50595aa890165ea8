// Stand-in for four Xbox 360 controllers, which these machines do not have: four virtual game
// controllers attached through SDL, the library MonoGame reads controllers from, so that
// GamePad.GetState sees them as pads one to four. Each frame the game window's keyboard drives
// the chosen pad (README.md has the key map); F9 unplugs the chosen pad or plugs it back.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    public class VirtualGamePads : GameComponent
    {
        // The same library MonoGame loaded: the package's copy on x86, Debian's on Arm.
        internal const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] private static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(Sdl)] private static extern int SDL_NumJoysticks();
        [DllImport(Sdl)] private static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern bool SDL_SetHint(string name, string value);

        /// <summary>
        /// SDL's order for a virtual game controller's buttons.
        /// </summary>
        public enum Button { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight }

        /// <summary>
        /// SDL's order for its axes; up is negative, and a trigger rests at short.MinValue.
        /// </summary>
        public enum Axis { LeftX, LeftY, RightX, RightY, LeftTrigger, RightTrigger }

        private readonly IntPtr[] pads = new IntPtr[4];
        private int chosenPad;
        private KeyboardState previousKeys;

        private VirtualGamePads(Game game)
            : base(game)
        {
            // The window may not have the focus under a bare X server; pads still count.
            SDL_SetHint("SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS", "1");
            for (int pad = 0; pad < pads.Length; pad++)
                Plug(pad);
        }

        /// <summary>
        /// Attaches the four pads to a game whose window (and so SDL) is already made, and reads
        /// the keyboard in its updates.
        /// </summary>
        public static VirtualGamePads Attach(Game game)
        {
            VirtualGamePads gamePads = new VirtualGamePads(game);
            game.Components.Add(gamePads);
            return gamePads;
        }

        public bool IsPlugged(int pad)
        {
            return pads[pad] != IntPtr.Zero;
        }

        /// <summary>
        /// Unplugs a plugged pad, or plugs an unplugged one back; MonoGame gives it the first free
        /// player index, which is its own.
        /// </summary>
        public void Plug(int pad)
        {
            if (IsPlugged(pad))
            {
                int instance = SDL_JoystickInstanceID(pads[pad]);
                for (int device = 0; device < SDL_NumJoysticks(); device++)
                {
                    if (SDL_JoystickGetDeviceInstanceID(device) == instance)
                        SDL_JoystickDetachVirtual(device);
                }
                SDL_JoystickClose(pads[pad]);
                pads[pad] = IntPtr.Zero;
                return;
            }
            pads[pad] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            SetAxis(pad, Axis.LeftTrigger, short.MinValue);
            SetAxis(pad, Axis.RightTrigger, short.MinValue);
        }

        public void SetButton(int pad, Button button, bool down)
        {
            if (IsPlugged(pad))
                SDL_JoystickSetVirtualButton(pads[pad], (int)button, (byte)(down ? 1 : 0));
        }

        public void SetAxis(int pad, Axis axis, short value)
        {
            if (IsPlugged(pad))
                SDL_JoystickSetVirtualAxis(pads[pad], (int)axis, value);
        }

        /// <summary>
        /// Sets the chosen pad from the keyboard whenever a key changes, so that a pad's state set
        /// by other calls stays while the keyboard is still.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            if (keys == previousKeys)
                return;

            for (int pad = 0; pad < pads.Length; pad++)
            {
                if (Pressed(keys, Keys.F1 + pad))
                    chosenPad = pad;
            }
            if (Pressed(keys, Keys.F9))
                Plug(chosenPad);

            SetAxis(chosenPad, Axis.LeftX, Direction(keys, Keys.Left, Keys.Right));
            SetAxis(chosenPad, Axis.LeftY, Direction(keys, Keys.Up, Keys.Down));
            SetAxis(chosenPad, Axis.RightTrigger, keys.IsKeyDown(Keys.Space) ? short.MaxValue : short.MinValue);
            SetButton(chosenPad, Button.DPadUp, keys.IsKeyDown(Keys.I));
            SetButton(chosenPad, Button.DPadLeft, keys.IsKeyDown(Keys.J));
            SetButton(chosenPad, Button.DPadDown, keys.IsKeyDown(Keys.K));
            SetButton(chosenPad, Button.DPadRight, keys.IsKeyDown(Keys.L));
            SetButton(chosenPad, Button.A, keys.IsKeyDown(Keys.A));
            SetButton(chosenPad, Button.B, keys.IsKeyDown(Keys.B));
            SetButton(chosenPad, Button.X, keys.IsKeyDown(Keys.X));
            SetButton(chosenPad, Button.Y, keys.IsKeyDown(Keys.Y));
            SetButton(chosenPad, Button.Start, keys.IsKeyDown(Keys.Enter));
            SetButton(chosenPad, Button.Back, keys.IsKeyDown(Keys.Back));
            previousKeys = keys;
        }

        private bool Pressed(KeyboardState keys, Keys key)
        {
            return keys.IsKeyDown(key) && previousKeys.IsKeyUp(key);
        }

        private static short Direction(KeyboardState keys, Keys negative, Keys positive)
        {
            if (keys.IsKeyDown(negative))
                return short.MinValue;
            return keys.IsKeyDown(positive) ? short.MaxValue : (short)0;
        }
    }
}

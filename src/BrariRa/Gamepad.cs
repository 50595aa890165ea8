using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrariRa
{
    /// <summary>
    /// Wraps one controller and keeps the previous frame's state, so presses can be detected as
    /// edges.
    /// </summary>
    public class Gamepad
    {
        public static Gamepad PlayerOne = new Gamepad(0);
        public static Gamepad PlayerTwo = new Gamepad(1);
        public static Gamepad PlayerThree = new Gamepad(2);
        public static Gamepad PlayerFour = new Gamepad(3);
        
        public GamePadDeadZone GamePadDeadZone = GamePadDeadZone.IndependentAxes;

        readonly int index;
        private GamePadState currentState;
        private GamePadState previousState;

        double vibrationTimeMs;

        readonly PlayerIndex playerIndex;

        #region Static Methods

        /// <summary>
        /// Returns the shared instance for player index i (0 to 3), the one the static Update
        /// refreshes each frame.
        /// </summary>
        public static Gamepad GetPlayer(int i)
        {
            return new Gamepad[] { PlayerOne, PlayerTwo, PlayerThree, PlayerFour }[i];
        }

        /// <summary>
        /// Buttons are checked in the given order and players in order one to four; the first match
        /// wins, so ties go to the earlier button and player.
        /// </summary>
        public static Gamepad AnyPlayerButtonClick(params Buttons[] buttons)
        {
            foreach (Buttons button in buttons)
            {
                if (PlayerOne.ButtonClick(button))
                    return PlayerOne;
                if (PlayerTwo.ButtonClick(button))
                    return PlayerTwo;
                if (PlayerThree.ButtonClick(button))
                    return PlayerThree;
                if (PlayerFour.ButtonClick(button))
                    return PlayerFour;
            }
            return null;
        }

        /// <summary>
        /// Must run once per frame before any ButtonClick check, or presses are missed or repeated.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            PlayerOne.UpdateInstance(gameTime);
            PlayerTwo.UpdateInstance(gameTime);
            PlayerThree.UpdateInstance(gameTime);
            PlayerFour.UpdateInstance(gameTime);
        }

        #endregion

        #region Constructors

        private Gamepad(int index)
        {
            this.index = index;
            this.playerIndex = (PlayerIndex)index;
        }

        #endregion

        #region Getters

        public GamePadCapabilities Capabilities { get { return GamePad.GetCapabilities((PlayerIndex)this.index); } }
        public GamePadButtons Buttons { get { return this.State.Buttons; } }
        public GamePadDPad DPad { get { return this.State.DPad; } }
        public bool IsConnected { get { return this.State.IsConnected; } }
        public int PacketNumber { get { return this.State.PacketNumber; } }
        public GamePadThumbSticks ThumbSticks { get { return this.State.ThumbSticks; } }
        public GamePadTriggers Triggers { get { return this.State.Triggers; } }
        public GamePadState State { get { return this.currentState; } }

        #endregion

        /// <summary>
        /// Updates the Gamepad to the gamePad's Gamepad State for the current frame.
        /// </summary>
        private void UpdateInstance(GameTime gameTime)
        {
            // Vibration is counted down with this frame's elapsed time before the new input is
            // read.
            this.UpdateVibration(gameTime);
            this.previousState = this.currentState;
            this.currentState = GamePad.GetState(this.playerIndex, this.GamePadDeadZone);
        }

        /// <summary>
        /// True only on the frame the button goes from up to down.
        /// </summary>
        public bool ButtonClick(Buttons button)
        {
            return this.State.IsButtonDown(button) && previousState.IsButtonUp(button);
        }

        #region Vibration

        /// <summary>
        /// Sets the Vibration settings of the gamePad.
        /// </summary>
        /// <param name="lowFreqMotor">The speed of the low frequency motor between 0(off) and 1(full)</param>
        /// <param name="highFreqMotor">The speed of the high frequency motor between 0(off) and 1(full)</param>
        public bool SetVibration(float lowFreqMotor, float highFreqMotor)
        {
            return GamePad.SetVibration(this.playerIndex, lowFreqMotor, highFreqMotor);
        }

        /// <summary>
        /// Sets the Vibration settings of the gamePad and turns off the vibration after a specified time.
        /// </summary>
        /// <param name="lowFreqMotor">The speed of the low frequency motor</param>
        /// <param name="highFreqMotor">The speed of the high frequency motor</param>
        /// <param name="vibrationTimeMs">The amount of time in milliseconds to stay vibrating at this setting</param>
        public bool SetVibration(float lowFreqMotor, float highFreqMotor, double vibrationTimeMs)
        {
            this.vibrationTimeMs = vibrationTimeMs;
            return this.SetVibration(lowFreqMotor, highFreqMotor);
        }

	    /// <summary>
	    /// Determines if the vibration needs to be turned off and does so if necessary.
	    /// </summary>
        private void UpdateVibration(GameTime gameTime)
        {
            //update vibration
            if (vibrationTimeMs > 0)
            {
                vibrationTimeMs -= gameTime.ElapsedGameTime.TotalMilliseconds;

                if (vibrationTimeMs <= 0)
                {
                    this.SetVibration(0, 0);
                }
            }
        }

        #endregion
    }
}

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    /// <summary>
    /// MenuInputALll is a hack to convert XNA gamepad/keyboard input into a
    /// simple controller. It has boolean members for common operations needed
    /// to control a simple GUI like this game: movevement direction, select, and cancel.
    /// The operator should create an instance of this class for each GUI and call update.
    /// </summary>
    /// <remarks>
    /// When I was creating this class, I wanted a design that would accept input
    /// from ALLLLL the players, and all the conditional operators (&gt;, &lt;) clawed me.
    /// </remarks>
    public class MenuInputAll
    {
        // Declarations up here
        private Dictionary<Keys, bool> wasUp = new Dictionary<Keys, bool>();
        /// <summary>
        /// A stick must be pushed past 70% of its travel to count as a move, which ignores slight
        /// drift near the centre.
        /// </summary>
        private const float MOVE_THREASHOLD = 0.7f;
        /// <summary>
        /// After any move, further moves are blocked for 150 ms, so a held direction repeats about
        /// six or seven times a second.
        /// </summary>
        private const double MOVE_COOL_DOWN_MS = 150.0;
        private double nextMoveTime = 0.0;

        public MenuInputAll() 
        {
            // Each instance keeps its own key states, taken as the keyboard stands now, so a key
            // held down while a menu opens does not read as a fresh click.
            wasUp[Keys.Space] = Keyboard.GetState().IsKeyUp(Keys.Space);
            wasUp[Keys.Enter] = Keyboard.GetState().IsKeyUp(Keys.Enter);
            wasUp[Keys.Escape] = Keyboard.GetState().IsKeyUp(Keys.Escape);
        }

        public bool MoveUp;
        public bool MoveDown;
        public bool MoveLeft;
        public bool MoveRight;
        public bool Select;
        public bool Cancel;

        public void Update(GameTime gameTime)
        {
            bool move = gameTime.TotalGameTime.TotalMilliseconds >= nextMoveTime;

            // Every move reads true on the first frame once the cooldown is over, even for a held
            // direction, because there is no edge test. The keyboard is checked again in each
            // player block, which does not change the result.
            MoveUp = (move &&
                (( Gamepad.PlayerOne.DPad.Up == ButtonState.Pressed) ||
                    (Gamepad.PlayerOne.ThumbSticks.Left.Y > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerOne.ThumbSticks.Right.Y > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Up)));
            MoveDown = (move &&
                (( Gamepad.PlayerOne.DPad.Down == ButtonState.Pressed) ||
                    (Gamepad.PlayerOne.ThumbSticks.Left.Y < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerOne.ThumbSticks.Right.Y < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Down)));
            MoveLeft = (move &&
                (( Gamepad.PlayerOne.DPad.Left == ButtonState.Pressed) ||
                    (Gamepad.PlayerOne.ThumbSticks.Left.X < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerOne.ThumbSticks.Right.X < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Left)));
            MoveRight = (move &&
                (( Gamepad.PlayerOne.DPad.Right == ButtonState.Pressed) ||
                    (Gamepad.PlayerOne.ThumbSticks.Left.X > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerOne.ThumbSticks.Right.X > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Right)));
            MoveUp = MoveUp || ((move &&
                (( Gamepad.PlayerTwo.DPad.Up == ButtonState.Pressed) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Left.Y > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Right.Y > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Up))));
            MoveDown = MoveDown || ((move &&
                (( Gamepad.PlayerTwo.DPad.Down == ButtonState.Pressed) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Left.Y < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Right.Y < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Down))));
            MoveLeft = MoveLeft || ((move &&
                (( Gamepad.PlayerTwo.DPad.Left == ButtonState.Pressed) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Left.X < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Right.X < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Left))));
            MoveRight = MoveRight || ((move &&
                (( Gamepad.PlayerTwo.DPad.Right == ButtonState.Pressed) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Left.X > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerTwo.ThumbSticks.Right.X > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Right))));
            MoveUp = MoveUp || ((move &&
                (( Gamepad.PlayerThree.DPad.Up == ButtonState.Pressed) ||
                    (Gamepad.PlayerThree.ThumbSticks.Left.Y > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerThree.ThumbSticks.Right.Y > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Up))));
            MoveDown = MoveDown || ((move &&
                (( Gamepad.PlayerThree.DPad.Down == ButtonState.Pressed) ||
                    (Gamepad.PlayerThree.ThumbSticks.Left.Y < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerThree.ThumbSticks.Right.Y < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Down))));
            MoveLeft = MoveLeft || ((move &&
                (( Gamepad.PlayerThree.DPad.Left == ButtonState.Pressed) ||
                    (Gamepad.PlayerThree.ThumbSticks.Left.X < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerThree.ThumbSticks.Right.X < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Left))));
            MoveRight = MoveRight || ((move &&
                (( Gamepad.PlayerThree.DPad.Right == ButtonState.Pressed) ||
                    (Gamepad.PlayerThree.ThumbSticks.Left.X > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerThree.ThumbSticks.Right.X > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Right))));
            MoveUp = MoveUp || ((move &&
                (( Gamepad.PlayerFour.DPad.Up == ButtonState.Pressed) ||
                    (Gamepad.PlayerFour.ThumbSticks.Left.Y > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerFour.ThumbSticks.Right.Y > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Up))));
            MoveDown = MoveDown || ((move &&
                (( Gamepad.PlayerFour.DPad.Down == ButtonState.Pressed) ||
                    (Gamepad.PlayerFour.ThumbSticks.Left.Y < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerFour.ThumbSticks.Right.Y < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Down))));
            MoveLeft = MoveLeft || ((move &&
                (( Gamepad.PlayerFour.DPad.Left == ButtonState.Pressed) ||
                    (Gamepad.PlayerFour.ThumbSticks.Left.X < -MOVE_THREASHOLD) ||
                    (Gamepad.PlayerFour.ThumbSticks.Right.X < -MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Left))));
            MoveRight = MoveRight || ((move &&
                (( Gamepad.PlayerFour.DPad.Right == ButtonState.Pressed) ||
                    (Gamepad.PlayerFour.ThumbSticks.Left.X > MOVE_THREASHOLD) ||
                    (Gamepad.PlayerFour.ThumbSticks.Right.X > MOVE_THREASHOLD) || Keyboard.GetState().IsKeyDown(Keys.Right))));

            // A, Enter, or space. The keys are joined with | so every KeyClick runs and keeps its
            // key state current.
            Select = (Gamepad.PlayerOne.ButtonClick(Buttons.A) |
                (KeyClick(Keys.Space) | KeyClick(Keys.Enter)));
            Select = Select || Gamepad.PlayerTwo.ButtonClick(Buttons.A);
            Select = Select || Gamepad.PlayerThree.ButtonClick(Buttons.A);
            Select = Select || Gamepad.PlayerFour.ButtonClick(Buttons.A);

            // B or Escape
            Cancel = (Gamepad.PlayerOne.ButtonClick(Buttons.B) |
                (KeyClick(Keys.Escape)));
            Cancel = Cancel || Gamepad.PlayerTwo.ButtonClick(Buttons.B);
            Cancel = Cancel || Gamepad.PlayerThree.ButtonClick(Buttons.B);
            Cancel = Cancel || Gamepad.PlayerFour.ButtonClick(Buttons.B);


            //Update the next move time if anything moved
            if (MoveUp || MoveDown || MoveLeft || MoveRight)
            {
                // The cooldown restarts only when some direction fired, so the first move after
                // idle is never delayed.
                nextMoveTime = gameTime.TotalGameTime.TotalMilliseconds + MOVE_COOL_DOWN_MS;
            }
        }

        
        /// <summary>
        /// Helper safe method to determine if a key was clicked
        /// </summary>
        /// <returns></returns>
        private bool KeyClick(Keys key)
        {
            bool result;
            // The keyboard is read once, so the click and the stored state agree.
            bool isUp = Keyboard.GetState().IsKeyUp(key);
            // wasUp has entries only for Space, Enter and Escape; any other key throws
            // KeyNotFoundException.
            if (wasUp[key])
                result = isUp == false;
            else
                result = false;

            wasUp[key] = isUp;
            return result;
        }
    }
}

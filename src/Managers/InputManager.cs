/*
 * Tracks gamepad input for four players as two snapshots per player, this frame's and last
 * frame's, so callers can ask whether a button is held or whether it went down just now. Update
 * shifts each player's current state into previous and reads a fresh one, and every query reads or
 * compares these two arrays. All queries except GPPressed(player, button) use CurrentPlayer's
 * slot, so CurrentPlayer must name the player being served before asking.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    /// <summary>
    /// Keeps this frame's and last frame's pad states for the four players. Player One's comes
    /// through the pad stand-in, which also reads the keyboard.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Indexed by (int)PlayerIndex, so slots 0..3 cover players One to Four.
        /// </summary>
        GamePadState[] current = new GamePadState[4];
        GamePadState[] previous = new GamePadState[4];
        PlayerIndex currentPlayer = PlayerIndex.One;

        public PlayerIndex CurrentPlayer
        {
            get { return currentPlayer; }
            set { currentPlayer = value; }
        }

        public GamePadTriggers Triggers
        {
            get { return current[(int)currentPlayer].Triggers; }
        }

        /// <summary>
        /// Must run exactly once per frame before any query: a second call in the same frame copies
        /// current into previous, so every GPPressed and LTPressed/RTPressed would read false.
        /// </summary>
        public void Update()
        {
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
            {
                previous[(int)p] = current[(int)p];
                // Player One goes through PadStandIn.GetState, which returns a connected pad as
                // read or else a state built from the keyboard and held buttons.
                current[(int)p] = p == PlayerIndex.One ? PadStandIn.GetState() : GamePad.GetState(p);
            }
        }

        /// <summary>
        /// Down this frame and up the frame before.
        /// </summary>
        public bool GPPressed(PlayerIndex player, Buttons button)
        {
            // True only on the first frame of a hold; a button held for 10 frames gives true once.
            return current[(int)player].IsButtonDown(button) && previous[(int)player].IsButtonUp(button);
        }

        public bool GPPressed(Buttons button)
        {
            return GPPressed(currentPlayer, button);
        }

        public bool GPIsPressed(Buttons button)
        {
            return current[(int)currentPlayer].IsButtonDown(button);
        }

        public bool GPUp()
        {
            // Either the D-pad or the left stick pushed up counts, each judged by its own edge.
            return GPPressed(Buttons.DPadUp) || GPPressed(Buttons.LeftThumbstickUp);
        }

        public bool GPDown()
        {
            return GPPressed(Buttons.DPadDown) || GPPressed(Buttons.LeftThumbstickDown);
        }

        public bool GPLeft()
        {
            return GPPressed(Buttons.DPadLeft) || GPPressed(Buttons.LeftThumbstickLeft);
        }

        public bool GPRight()
        {
            return GPPressed(Buttons.DPadRight) || GPPressed(Buttons.LeftThumbstickRight);
        }

        public bool GPIsUp()
        {
            return GPIsPressed(Buttons.DPadUp) || GPIsPressed(Buttons.LeftThumbstickUp);
        }

        public bool GPIsDown()
        {
            return GPIsPressed(Buttons.DPadDown) || GPIsPressed(Buttons.LeftThumbstickDown);
        }

        public GamePadTriggers GPTriggers()
        {
            return Triggers;
        }

        /// <summary>
        /// The left trigger newly pulled past half way.
        /// </summary>
        public bool LTPressed()
        {
            // Fires only when crossing 0.5 upward: 0.3 then 0.7 gives true, 0.7 then 0.9 gives
            // false; keyboard triggers jump 0 to 1, so they fire on the key's first frame.
            return current[(int)currentPlayer].Triggers.Left > 0.5f && previous[(int)currentPlayer].Triggers.Left <= 0.5f;
        }

        public bool RTPressed()
        {
            return current[(int)currentPlayer].Triggers.Right > 0.5f && previous[(int)currentPlayer].Triggers.Right <= 0.5f;
        }
    }
}

// Stand-in for player One's Xbox 360 controller, which these machines do not have. A connected pad
// is read as it is; otherwise the keyboard makes the pad state: Enter = Start, Escape = Back,
// A/B/X/Y = A/B/X/Y, Q/E = left/right shoulder, 1/3 = left/right trigger (fully pulled),
// arrow keys = D-pad, L/R = left/right stick click. A test holds and releases buttons with Hold
// and Release.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    public static class PadStandIn
    {
        static readonly Dictionary<Keys, Buttons> KeyMap = new Dictionary<Keys, Buttons>
        {
            { Keys.Enter, Buttons.Start }, { Keys.Escape, Buttons.Back },
            { Keys.A, Buttons.A }, { Keys.B, Buttons.B }, { Keys.X, Buttons.X }, { Keys.Y, Buttons.Y },
            { Keys.Q, Buttons.LeftShoulder }, { Keys.E, Buttons.RightShoulder },
            { Keys.D1, Buttons.LeftTrigger }, { Keys.D3, Buttons.RightTrigger },
            { Keys.Up, Buttons.DPadUp }, { Keys.Down, Buttons.DPadDown },
            { Keys.Left, Buttons.DPadLeft }, { Keys.Right, Buttons.DPadRight },
            { Keys.L, Buttons.LeftStick }, { Keys.R, Buttons.RightStick },
        };

        static readonly HashSet<Buttons> held = new HashSet<Buttons>();

        public static void Hold(Buttons button)
        {
            held.Add(button);
        }

        public static void Release(Buttons button)
        {
            held.Remove(button);
        }

        public static GamePadState GetState()
        {
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            if (pad.IsConnected)
                return pad;
            List<Buttons> down = new List<Buttons>(held);
            KeyboardState keys = Keyboard.GetState();
            foreach (KeyValuePair<Keys, Buttons> key in KeyMap)
                if (keys.IsKeyDown(key.Key))
                    down.Add(key.Value);
            float left = down.Contains(Buttons.LeftTrigger) ? 1.0f : 0.0f;
            float right = down.Contains(Buttons.RightTrigger) ? 1.0f : 0.0f;
            return new GamePadState(Vector2.Zero, Vector2.Zero, left, right, down.ToArray());
        }
    }
}

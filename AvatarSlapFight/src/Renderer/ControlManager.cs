using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Renderer
{
    /// <summary>
    /// The four controllers, indexed 0..3. Game1 feeds the keyboard and the pads' states each frame;
    /// the keyboard is mapped onto pad 0. Pressed* answer true on the frame a button goes down,
    /// Holding* while it is held. An index outside 0..3 (such as -1, no menu controller yet)
    /// answers false or zero.
    /// </summary>
    public static class ControlManager
    {
        private const int NumPads = 4;
        // Stick deflection and trigger pull that count as a press.
        private const float PressThreshold = 0.5f;
        // Rumble fades by this much every frame.
        private const float VibrationFade = 0.05f;

        private static GamePadState[] m_current = new GamePadState[NumPads];
        private static GamePadState[] m_previous = new GamePadState[NumPads];
        private static float[] m_vibration = new float[NumPads];

        // Keys that stand in for pad 0's buttons.
        private static readonly Keys[] m_keys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Space, Keys.Enter,
            Keys.Back, Keys.X, Keys.Y, Keys.D1, Keys.D3, Keys.Escape, Keys.Tab };
        private static readonly Buttons[] m_keyButtons = { Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.A, Buttons.A,
            Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.Start, Buttons.Back };

        // The real buttons of a pad, the triggers included.
        private static readonly Buttons[] m_allButtons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.Start,
            Buttons.BigButton, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.LeftTrigger, Buttons.RightTrigger };

        static ControlManager()
        {
            ActiveMenuIndex = -1;
        }

        /// <summary>
        /// The controller that drives the menus; below 0 while none has been chosen.
        /// </summary>
        public static int ActiveMenuIndex { get; set; }

        /// <summary>
        /// Takes this frame's input. pads holds the states of pads 0..3 (missing entries count as
        /// disconnected pads); the keyboard is added to pad 0: arrows = D-pad, W/A/S/D = left stick,
        /// I/J/K/L = right stick, Space or Enter = A, Backspace = B, X = X, Y = Y, Q = left trigger,
        /// E = right trigger, 1 = left shoulder, 3 = right shoulder, Escape = Start, Tab = Back.
        /// </summary>
        public static void Update(KeyboardState keyboard, GamePadState[] pads)
        {
            for (int i = 0; i < NumPads; i++)
            {
                m_previous[i] = m_current[i];
                m_current[i] = (pads != null && i < pads.Length) ? pads[i] : new GamePadState();
            }
            m_current[0] = AddKeyboard(m_current[0], keyboard);

            for (int i = 0; i < NumPads; i++)
            {
                if (m_vibration[i] > 0)
                {
                    m_vibration[i] = Math.Max(0, m_vibration[i] - VibrationFade);
                    GamePad.SetVibration(i, m_vibration[i], m_vibration[i]);
                }
            }
        }

        private static GamePadState AddKeyboard(GamePadState pad, KeyboardState keyboard)
        {
            Buttons buttons = 0;
            for (int i = 0; i < m_allButtons.Length; i++)
            {
                if (m_allButtons[i] != Buttons.LeftTrigger && m_allButtons[i] != Buttons.RightTrigger && pad.IsButtonDown(m_allButtons[i]))
                {
                    buttons |= m_allButtons[i];
                }
            }
            for (int i = 0; i < m_keys.Length; i++)
            {
                if (keyboard.IsKeyDown(m_keys[i]))
                {
                    buttons |= m_keyButtons[i];
                }
            }

            Vector2 left = KeyAxis(keyboard, Keys.A, Keys.D, Keys.S, Keys.W);
            Vector2 right = KeyAxis(keyboard, Keys.J, Keys.L, Keys.K, Keys.I);
            if (left == Vector2.Zero)
            {
                left = pad.ThumbSticks.Left;
            }
            if (right == Vector2.Zero)
            {
                right = pad.ThumbSticks.Right;
            }
            float leftTrigger = keyboard.IsKeyDown(Keys.Q) ? 1.0f : pad.Triggers.Left;
            float rightTrigger = keyboard.IsKeyDown(Keys.E) ? 1.0f : pad.Triggers.Right;
            return new GamePadState(left, right, leftTrigger, rightTrigger, buttons);
        }

        private static Vector2 KeyAxis(KeyboardState keyboard, Keys negX, Keys posX, Keys negY, Keys posY)
        {
            Vector2 v = Vector2.Zero;
            if (keyboard.IsKeyDown(negX)) v.X -= 1;
            if (keyboard.IsKeyDown(posX)) v.X += 1;
            if (keyboard.IsKeyDown(negY)) v.Y -= 1;
            if (keyboard.IsKeyDown(posY)) v.Y += 1;
            return v;
        }

        private static bool IsValid(int index)
        {
            return index >= 0 && index < NumPads;
        }

        private static bool IsDown(GamePadState state, Buttons button)
        {
            if (button == Buttons.LeftTrigger)
            {
                return state.Triggers.Left > PressThreshold;
            }
            if (button == Buttons.RightTrigger)
            {
                return state.Triggers.Right > PressThreshold;
            }
            return state.IsButtonDown(button);
        }

        /// <summary>
        /// True on the frame the button went down.
        /// </summary>
        public static bool PressedButton(int index, Buttons button)
        {
            return IsValid(index) && IsDown(m_current[index], button) && !IsDown(m_previous[index], button);
        }

        /// <summary>
        /// True on the frame the button was let go.
        /// </summary>
        public static bool ReleasedButton(int index, Buttons button)
        {
            return IsValid(index) && !IsDown(m_current[index], button) && IsDown(m_previous[index], button);
        }

        /// <summary>
        /// True while the button is held.
        /// </summary>
        public static bool HoldingButton(int index, Buttons button)
        {
            return IsValid(index) && IsDown(m_current[index], button);
        }

        /// <summary>
        /// Confirm: the A button.
        /// </summary>
        public static bool PressedActivate(int index)
        {
            return PressedButton(index, Buttons.A);
        }

        /// <summary>
        /// The Back button (B is asked for separately by the callers).
        /// </summary>
        public static bool PressedBackButton(int index)
        {
            return PressedButton(index, Buttons.Back);
        }

        public static bool PressedStart(int index)
        {
            return PressedButton(index, Buttons.Start);
        }

        // Menu directions: the D-pad or the left stick pushed past the threshold.
        private static bool Up(GamePadState s)
        {
            return s.DPad.Up == ButtonState.Pressed || s.ThumbSticks.Left.Y > PressThreshold;
        }

        private static bool Down(GamePadState s)
        {
            return s.DPad.Down == ButtonState.Pressed || s.ThumbSticks.Left.Y < -PressThreshold;
        }

        private static bool Left(GamePadState s)
        {
            return s.DPad.Left == ButtonState.Pressed || s.ThumbSticks.Left.X < -PressThreshold;
        }

        private static bool Right(GamePadState s)
        {
            return s.DPad.Right == ButtonState.Pressed || s.ThumbSticks.Left.X > PressThreshold;
        }

        public static bool PressedUp(int index)
        {
            return IsValid(index) && Up(m_current[index]) && !Up(m_previous[index]);
        }

        public static bool PressedDown(int index)
        {
            return IsValid(index) && Down(m_current[index]) && !Down(m_previous[index]);
        }

        public static bool PressedLeft(int index)
        {
            return IsValid(index) && Left(m_current[index]) && !Left(m_previous[index]);
        }

        public static bool PressedRight(int index)
        {
            return IsValid(index) && Right(m_current[index]) && !Right(m_previous[index]);
        }

        /// <summary>
        /// How far left is held, 0..1: 1 for the D-pad, else the left stick's deflection.
        /// </summary>
        public static float HoldingLeft(int index)
        {
            if (!IsValid(index))
            {
                return 0;
            }
            if (m_current[index].DPad.Left == ButtonState.Pressed)
            {
                return 1;
            }
            return MathHelper.Clamp(-m_current[index].ThumbSticks.Left.X, 0, 1);
        }

        /// <summary>
        /// How far right is held, 0..1.
        /// </summary>
        public static float HoldingRight(int index)
        {
            if (!IsValid(index))
            {
                return 0;
            }
            if (m_current[index].DPad.Right == ButtonState.Pressed)
            {
                return 1;
            }
            return MathHelper.Clamp(m_current[index].ThumbSticks.Left.X, 0, 1);
        }

        /// <summary>
        /// Left thumbstick, -1..1 on each axis, +Y up.
        /// </summary>
        public static Vector2 LeftStick(int index)
        {
            return IsValid(index) ? m_current[index].ThumbSticks.Left : Vector2.Zero;
        }

        /// <summary>
        /// Right thumbstick, -1..1 on each axis, +Y up.
        /// </summary>
        public static Vector2 RightStick(int index)
        {
            return IsValid(index) ? m_current[index].ThumbSticks.Right : Vector2.Zero;
        }

        /// <summary>
        /// How far a trigger (Buttons.LeftTrigger or Buttons.RightTrigger) is pulled, 0..1.
        /// </summary>
        public static float TriggerVal(int index, Buttons trigger)
        {
            if (!IsValid(index))
            {
                return 0;
            }
            if (trigger == Buttons.LeftTrigger)
            {
                return m_current[index].Triggers.Left;
            }
            if (trigger == Buttons.RightTrigger)
            {
                return m_current[index].Triggers.Right;
            }
            return 0;
        }

        /// <summary>
        /// The first controller that pressed any button this frame, or -1.
        /// </summary>
        public static int DetectInput()
        {
            for (int i = 0; i < NumPads; i++)
            {
                for (int j = 0; j < m_allButtons.Length; j++)
                {
                    if (PressedButton(i, m_allButtons[j]))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Rumbles the controller at the given strength (0..1); it fades out over the next frames.
        /// </summary>
        public static void SetVibration(int index, float amount)
        {
            if (!IsValid(index))
            {
                return;
            }
            m_vibration[index] = MathHelper.Clamp(amount, 0, 1);
            GamePad.SetVibration(index, m_vibration[index], m_vibration[index]);
        }
    }
}

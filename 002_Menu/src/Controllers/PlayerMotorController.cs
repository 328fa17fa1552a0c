/*
 * Drives one revolute motor's servo target from a single gamepad control of the player at
 * ControlManager.ActiveMenuIndex. Update, called each frame, reads that control as a fraction,
 * scales the activate position by it while the control is in use, and writes the default position
 * once when it is let go. The motor is passed in and is never activated or switched to another
 * mode here, so the goal matters only while other code keeps it in servo mode.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using XNA = Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity.Motors;

namespace Controllers
{
    public class PlayerMotorController
    {
        RevoluteMotor m_motor;
        /// <summary>
        /// The single button, trigger or stick half that feeds this motor.
        /// </summary>
        CONTROL_TYPES m_activator;
        float m_defaultPos;
        float m_activatePos;
        /// <summary>
        /// Records that the default has already been written, so a release is applied once rather
        /// than on every idle frame.
        /// </summary>
        Boolean m_bReleased;

        public PlayerMotorController(RevoluteMotor m, CONTROL_TYPES t, float defaultVal, float activate)
        {
            m_motor = m;
            m_activator = t;
            m_defaultPos = defaultVal;
            m_activatePos = activate;
            // Starting as false makes the first Update without input write the default.
            m_bReleased = false;
        }

        public void Update(TimeTracker gameTime)
        {
            // Stays 0 for any control type not handled below.
            float percent = 0;
            switch (m_activator)
            {
                case CONTROL_TYPES.A:
                    {
                        // Buttons give only 0 or 1, so the goal jumps straight between the default
                        // and activate positions.
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.B:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.B) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.X:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.X) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.Y:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Y) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.LB:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.RB:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.LS:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftStick) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.RS:
                    {
                        percent = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightStick) ? 1 : 0;
                        break;
                    }
                case CONTROL_TYPES.LT:
                    {
                        // Trigger values pass through unchanged, so the goal moves in proportion
                        // to how far the trigger is pressed.
                        percent = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger);
                        break;
                    }
                case CONTROL_TYPES.RT:
                    {
                        percent = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger);
                        break;
                    }
                case CONTROL_TYPES.LS_LEFT:
                    {
                        // Negating and clamping at zero lets each stick direction use only its own
                        // half of the axis: X = -0.4 gives 0.4 here and 0 for LS_RIGHT.
                        percent = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                        break;
                    }
                case CONTROL_TYPES.LS_RIGHT:
                    {
                        percent = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                        break;
                    }
                case CONTROL_TYPES.LS_UP:
                    {
                        percent = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                        break;
                    }
                case CONTROL_TYPES.LS_DOWN:
                    {
                        percent = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                        break;
                    }
                case CONTROL_TYPES.RS_LEFT:
                    {
                        percent = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                        break;
                    }
                case CONTROL_TYPES.RS_RIGHT:
                    {
                        percent = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                        break;
                    }
                case CONTROL_TYPES.RS_UP:
                    {
                        percent = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                        break;
                    }
                case CONTROL_TYPES.RS_DOWN:
                    {
                        percent = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                        break;
                    }
            }

            if (percent > 0)
            {
                // The goal scales from zero, not from the default: with activatePos 2 and a
                // trigger at 0.25 the goal becomes 0.5.
                m_motor.Settings.Servo.Goal = m_activatePos * percent;
                m_bReleased = false;
            }
            else
            {
                // After the release, later idle frames leave the goal alone, so a goal set
                // elsewhere in the meantime is not overwritten.
                if (!m_bReleased)
                {
                    m_motor.Settings.Servo.Goal = m_defaultPos;
                    m_bReleased = true;
                }
            }
        }

    }
}

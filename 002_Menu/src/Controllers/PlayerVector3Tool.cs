/*
 * Turns one controller input, picked at construction, into a Vector3 each time GetVal is called.
 * GetVal reads the active menu's controller through ControlManager and reduces the input to a
 * strength. The face buttons, shoulder buttons and stick clicks give 0 or 1, the triggers give
 * their trigger value, and each stick direction gives the positive part of one axis. A positive
 * strength returns the activation vector scaled by it; otherwise the default vector comes back
 * unchanged.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Controllers
{
    public class PlayerVector3Tool
    {
        //Fields
        private CONTROL_TYPES m_activator;//Buttons that translate the controller

        /// <summary>
        /// Returned as it stands whenever the input reads zero or less.
        /// </summary>
        private Vector3 m_defaultPos;           // means of defaulting the translation of the player
        /// <summary>
        /// Multiplied by the input strength in GetVal rather than added to m_defaultPos.
        /// </summary>
        private Vector3 m_activatePos;          // this should be  == m_defaultPos + translation
        /// <summary>
        /// Set true by any idle call and false by any active call.
        /// </summary>
        private bool m_bReleased;

        /// <summary>
        /// t chooses which branch of the switch in GetVal is read on every call.
        /// </summary>
        public PlayerVector3Tool(CONTROL_TYPES t, Vector3 defaultVal, Vector3 activate)
        {

            this.m_activator = t;
            this.m_defaultPos = defaultVal;
            this.m_activatePos = activate;

            m_bReleased = false;
        }

        public Vector3 GetVal(TimeTracker gameTime)
        {
            // Stays 0 when m_activator matches none of the cases, so the default vector is
            // returned.
            float enable=0.0f;

            switch(m_activator)
            {
                case CONTROL_TYPES.A:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.A) ? 1 : 0;
                    break;

                case CONTROL_TYPES.B:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) ? 1 : 0;
                    break;

                case CONTROL_TYPES.X:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.X) ? 1 : 0;
                    break;

                case CONTROL_TYPES.Y:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y) ? 1 : 0;
                    break;

                case CONTROL_TYPES.LB:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder) ? 1 : 0;
                    break;

                case CONTROL_TYPES.RB:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder) ? 1 : 0;
                    break;

                case CONTROL_TYPES.LS:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.LeftStick) ? 1 : 0;
                    break;

                case CONTROL_TYPES.RS:
                    enable = ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.RightStick) ? 1 : 0;
                    break;

                case CONTROL_TYPES.LT:
                    enable = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger);
                    break;

                case CONTROL_TYPES.RT:
                    enable = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger);
                    break;

                // Negating X and clamping at zero keeps only leftward deflection: an X of -0.6
                // gives enable 0.6, and an X of 0.4 gives 0.
                case CONTROL_TYPES.LS_LEFT:
                    //As the paddle updates the activation per frame obviously the return for default should be off
                    //as the default value has been set to a valid movement
                    enable = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    break;

                case CONTROL_TYPES.LS_RIGHT:
                    enable = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    break;

                // Up uses positive Y as it stands and down negates it, so each direction ignores
                // the opposite half of the axis.
                case CONTROL_TYPES.LS_UP:
                    enable = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                    break;

                case CONTROL_TYPES.LS_DOWN:
                    enable = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                    break;

                case CONTROL_TYPES.RS_LEFT:
                    enable = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                    break;

                case CONTROL_TYPES.RS_RIGHT:
                    enable = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                    break;

                case CONTROL_TYPES.RS_UP:
                    enable = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                    break;

                case CONTROL_TYPES.RS_DOWN:
                    enable = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                    break;

            }



            // Example: enable 0.5 with an activation of (0, 2, 0) returns (0, 1, 0).
            if (enable > 0)
            {
                m_bReleased = false;
                return m_activatePos * enable;
            }
            else
            {
                if(!m_bReleased)
                {
                    m_bReleased = true;
                }
                return m_defaultPos;
            }

        }
    }
}

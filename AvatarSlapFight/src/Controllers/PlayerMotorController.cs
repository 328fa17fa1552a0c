/*
 * Drives one revolute motor's servo goal from one gamepad control of the active menu player. Each
 * Update reads the chosen control as a non-negative strength, scales the activated angle by it,
 * and returns the goal to its default position once the control goes idle. The motor is shared
 * with whoever built it. This controller only writes the servo goal, so the physics space does the
 * actual turning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Paths.PathFollowing;
using Renderer;
using BEPUphysics.Constraints.TwoEntity.Motors;
namespace Controllers
{
    
    public class PlayerMotorController
    {
        /// <summary>
        /// Motor whose Settings.Servo.Goal is rewritten by Update.
        /// </summary>
        private RevoluteMotor m_motor;
        private CONTROL_TYPES m_activator;
        /// <summary>
        /// Goal angle used while the control is idle.
        /// </summary>
        private float m_defaultPos;
        /// <summary>
        /// Goal angle at full strength. Partial analog input gives a proportional fraction of it.
        /// </summary>
        private float m_activatePos;
        /// <summary>
        /// Set after the default goal has been written, so an idle control does not rewrite the
        /// goal every frame.
        /// </summary>
        private bool m_bReleased;

        public PlayerMotorController(RevoluteMotor m, CONTROL_TYPES t, float defaultVal, float activate)
        {
            m_motor = m;
            m_activator = t;
            m_defaultPos = defaultVal;
            m_activatePos = activate;
            m_bReleased = false;
        }

        public void Update(TimeTracker gameTime)
        {
            float val = 0.0f;

            // Buttons give 0 or 1. Triggers give whatever TriggerVal returns. Stick directions
            // keep only one half of an axis.
            switch(m_activator)
            {
                case CONTROL_TYPES.A:
                    // HoldingButton keeps the goal for as long as the button is held.
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A) ? 1 : 0);
                    break;
                case CONTROL_TYPES.B:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.B) ? 1 : 0);
                    break;
                case CONTROL_TYPES.X:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.X) ? 1 : 0);
                    break;
                case CONTROL_TYPES.Y:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Y) ? 1 : 0);
                    break;
                case CONTROL_TYPES.LB:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder) ? 1 : 0);
                    break;
                case CONTROL_TYPES.RB:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder) ? 1 : 0);
                    break;
                case CONTROL_TYPES.LS:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftStick) ? 1 : 0);
                    break;
                case CONTROL_TYPES.RS:
                    val = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightStick) ? 1 : 0);
                    break;
                case CONTROL_TYPES.LT:
                    // Analog case, so the goal can sit anywhere between zero and the activated
                    // angle.
                    val = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger)  ;
                    break;
                case CONTROL_TYPES.RT:
                    val = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger)  ;
                    break;
                case CONTROL_TYPES.LS_LEFT:
                    // Negating and clamping at zero isolates one direction: stick X of -0.6 gives
                    // LS_LEFT 0.6 and LS_RIGHT 0.
                    val = System.Math.Max(0.0f, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.LS_RIGHT:
                    val = System.Math.Max(0.0f, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    
                    break;
                case CONTROL_TYPES.LS_UP:
                    val = System.Math.Max(0.0f, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
            
                    break;
                case CONTROL_TYPES.LS_DOWN:
                    val = System.Math.Max(0.0f, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                    break;

                case CONTROL_TYPES.RS_LEFT:
                    val = System.Math.Max(0.0f, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.RS_RIGHT:
                    val = System.Math.Max(0.0f, ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.RS_UP:
                    val = System.Math.Max(0.0f, ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                    break;
                case CONTROL_TYPES.RS_DOWN:
                    val = System.Math.Max(0.0f, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                    break;
            }

            // Any positive strength counts as active. Zero covers the released button, the
            // unpressed trigger and the stick pushed the other way.
            if (val > 0)
            {
               
                // Example: activatePos 1.5 with val 0.5 gives a goal of 0.75.
                m_motor.Settings.Servo.Goal = m_activatePos * val;
                m_bReleased = false;
            }
            else
            {
                // Because m_bReleased starts false, the first idle Update also writes the default
                // goal.
                if (!m_bReleased)
                {
                    m_motor.Settings.Servo.Goal = m_defaultPos;
                    m_bReleased = true;
                }
            }

        }
    }
}

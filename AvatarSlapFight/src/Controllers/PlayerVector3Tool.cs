/*
 * Turns one gamepad control, read from the pad at ControlManager.ActiveMenuIndex, into a Vector3
 * each time GetVal is called. The control is fixed when the object is built. Buttons count as 0 or
 * 1, triggers give their own value, and a stick direction takes one signed half of an axis. A
 * positive amount scales the active vector; otherwise the rest vector comes back unchanged. The
 * only state kept between calls is the release flag.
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
    
    /// <summary>
    /// Maps one gamepad input to a Vector3 that blends between a rest value and an active value.
    /// </summary>
    public class PlayerVector3Tool 
    {
        /// <summary>
        /// Picks which branch of the switch in GetVal is read; a value with no case leaves the
        /// amount at 0, so GetVal returns the rest value.
        /// </summary>
        private CONTROL_TYPES m_activator;
        private Vector3 m_defaultPos;
        /// <summary>
        /// Multiplied by the input amount rather than blended from m_defaultPos, so the output
        /// jumps at the threshold: with default (0,1,0) and activate (0,2,0), an amount of 0.1
        /// gives (0,0.2,0) while 0 gives (0,1,0).
        /// </summary>
        private Vector3 m_activatePos;
        private bool m_bReleased;
        

        public PlayerVector3Tool(CONTROL_TYPES t, Vector3 defaultVal, Vector3 activate)
        {
            
            m_activator = t;
            m_defaultPos = defaultVal;
            m_activatePos = activate;
            // Starts false, so the first call with no input flips it to true.
            m_bReleased = false;
        }

        public Vector3 GetVal(TimeTracker gameTime)
        {
            // Stays 0 when no case matches or the control is idle, which selects the rest branch
            // below.
            float val = 0.0f;

            switch (m_activator)
            {
                case CONTROL_TYPES.A:
                    // HoldingButton keeps the value for as long as the button is held.
                    val =ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A)? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.B:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.B)? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.X:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.X) ? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.Y:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Y) ? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.LB:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder) ? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.RB:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder) ? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.LS:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftStick) ? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.RS:
                    val = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightStick) ? 1.0f : 0.0f;
                    break;
                case CONTROL_TYPES.LT:
                    // Triggers pass through whatever graded value TriggerVal returns, unlike the
                    // buttons above, so the output scales smoothly with pressure.
                    val = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger);
                    break;
                case CONTROL_TYPES.RT:
                    val = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger);
                    break;
                case CONTROL_TYPES.LS_LEFT:
                    // Each stick direction keeps one signed half of an axis: X of -0.7 gives
                    // LS_LEFT 0.7, while any X of 0 or above gives 0, so pushing right never
                    // counts as left.
                    val = System.Math.Max(0.0f, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.LS_RIGHT:
                    val = System.Math.Max(0.0f, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);

                    break;
                case CONTROL_TYPES.LS_UP:
                    // Positive Y is taken as up here and negative Y as down in LS_DOWN; the
                    // right-stick cases below use the same sign rules.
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

            // The result is scaled by input: activate (0,2,0) at 0.25 gives (0,0.5,0). A result of
            // exactly 0 returns the rest value instead.
            if (val > 0)
            {
                // Cleared on any positive amount so the next idle call sets it again.
                m_bReleased = false;
                return m_activatePos * val;
            }
            else
            {
                // m_bReleased is kept in step with PlayerMotorController but does not change the
                // returned value.
                if (!m_bReleased)
                {
                    m_bReleased = true;
                }
                return m_defaultPos;
            }

        }


    }
}

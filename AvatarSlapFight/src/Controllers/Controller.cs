/*
 * Defines two enums: the joint modes none, angle and spin, and the gamepad inputs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Controllers
{
    public enum JOINT_MODE
    {
        NONE,
        ANGLE,
        SPIN
    }

    public enum CONTROL_TYPES
    {
        LS_UP,
        LS_DOWN,
        LS_LEFT,
        LS_RIGHT,
        RS_UP,
        RS_DOWN,
        RS_LEFT,
        RS_RIGHT,
        X,
        Y,
        A,
        B,
        LT,
        RT,
        LB,
        RB,
        LS,
        RS,
        /// <summary>
        /// Comes after the eighteen inputs, so its value is 18, their count.
        /// </summary>
        MAX_TYPE
    }
}

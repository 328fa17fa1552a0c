/*
 * Declares joint modes and controller inputs; MAX_TYPE comes last, so its value equals the count
 * of the eighteen inputs before it.
 */
using Avatar;

namespace Controllers
{
    public enum JOINT_MODE { NONE, ANGLE, SPIN };

    public enum CONTROL_TYPES { 
        LS_UP, LS_DOWN, LS_LEFT, LS_RIGHT, 
        RS_UP, RS_DOWN, RS_LEFT, RS_RIGHT,
        X, Y, A, B, LT, RT, LB, RB, LS, RS, 
        MAX_TYPE
    };
}

/*
 * Names the gamepad controls a menu prompt can show; NIL goes with prompts that name no control.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;

namespace AvatarSlapFight
{
    public enum BUTTON_TYPES
    {
        NIL,
        A,
        B,
        X,
        Y,
        LT,
        RT,
        LB,
        RB,
        LS,
        RS,
        START,
        BACK,
        DPAD_LR,
        DPAD_UD,
    }


}

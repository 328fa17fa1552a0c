/*
 * Maps a controller button type to a 30 by 30 pixel cell cut from one button sprite strip.
 * GetButton picks the cell index for the type, and GetIt builds a flat-colored sprite from that
 * cell, requested from TextureContainer at layer 1000.
 */
#region Using Statements
using Renderer;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
#endregion

namespace AvatarSlapFight
{
    /// <summary>
    /// Getting textures for buttonimages!
    /// </summary>
    public class ButtonManager
    {
        /// <summary>
        /// Given a ButtonImage enum get the image instance
        /// </summary>
        /// <param name="t">Button type</param>
        /// <returns>The spriteinstance</returns>
        public static SpriteInstance GetButton(BUTTON_TYPES t)
        {
            // The cell order is not the enum order: LS uses cell 5 and RS cell 4, and both D-pad
            // types share cell 6.
            switch (t)
            {
                case BUTTON_TYPES.A:
                    return GetIt(0);
                case BUTTON_TYPES.B:
                    return GetIt(1);
                case BUTTON_TYPES.X:
                    return GetIt(2);
                case BUTTON_TYPES.Y:
                    return GetIt(3);
                case BUTTON_TYPES.LS:
                    return GetIt(5);
                case BUTTON_TYPES.RS:
                    return GetIt(4);
                case BUTTON_TYPES.DPAD_LR:
                    return GetIt(6);
                case BUTTON_TYPES.DPAD_UD:
                    return GetIt(6);
                case BUTTON_TYPES.RB:
                    return GetIt(7);
                case BUTTON_TYPES.LB:
                    return GetIt(8);
                case BUTTON_TYPES.RT:
                    return GetIt(9);
                case BUTTON_TYPES.LT:
                    return GetIt(10);
                case BUTTON_TYPES.BACK:
                    return GetIt(11);
                case BUTTON_TYPES.START:
                    return GetIt(12);
            }
            // Any type without a case falls through to null, so callers must check the result
            // before drawing it.
            return null;
        }

        private static SpriteInstance GetIt(int i)
        {
            // Cells sit 31 pixels apart behind a 1 pixel border, so cell 3, for example, starts at
            // x = 3 * 31 + 1 = 94.
            Rectangle rect = new Rectangle((i * 31) + 1, 1, 30, 30);
            SpriteInstance spr = TextureContainer.GetSprite("images/BP3_SSTRIP_32", rect, Vector2.Zero, 1000);
            spr.FlatColor = true;
            return spr;
        }
    }
}

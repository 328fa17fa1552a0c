/*
 * Menu container that adds nothing to SelItemContainer beyond calling its constructor.
 */
using Microsoft.Xna.Framework;
using Menu.Tools;

namespace Menu
{
    class SpinItemContainer: SelItemContainer
    {
        public SpinItemContainer():base(){

        }
    }
}

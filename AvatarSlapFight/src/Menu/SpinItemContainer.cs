/*
 * Subclasses Tools.SelItemContainer, adding only a constructor that calls the base one.
 */
using Renderer;
using Microsoft.Xna.Framework;

namespace Menu
{
    class SpinItemContainer : Tools.SelItemContainer
    {
        public SpinItemContainer()
            : base()
        {

        }
    }
}

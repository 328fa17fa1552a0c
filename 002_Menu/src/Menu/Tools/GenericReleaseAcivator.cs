using Renderer;
using Menu;
using Screens;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    public class GenericReleaseAcivator : MenuItem
    {
        public delegate void PressActivator();
        Buttons button;
        PressActivator activator;
        

        public GenericReleaseAcivator(
            GameScreen screen, Buttons b, PressActivator activate)
            : base(screen)
        {
            activator = activate;
            button = b;
        }

        public GenericReleaseAcivator(Buttons b, PressActivator activate)
        {
            activator = activate;
            button = b;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // This fires on every frame the button is not held, not only on the frame it is
            // released.
            if (!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, button))
            {
                activator();
            }
        }

    }
}

using Menu;
using Screens;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    public class GenericAcivator : MenuItem
    {
        public delegate void PressActivator();
        Buttons button;
        PressActivator activator;
        

        public GenericAcivator(
            GameScreen screen, Buttons b, PressActivator activate)
            : base(screen)
        {
            activator = activate;
            button = b;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Only the controller at ActiveMenuIndex is read.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, button))
            {
                // A null activator throws here, when the button is pressed.
                activator();
            }
        }

    }
}

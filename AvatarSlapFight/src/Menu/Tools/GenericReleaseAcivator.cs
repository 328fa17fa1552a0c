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
        bool m_bHeld;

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
            // Fires once when the button is let go: on the frame it is released, or on the first
            // frame this item is handled after it was last seen held (as after a pause).
            bool held = ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, button);
            if (!held && (m_bHeld || ControlManager.ReleasedButton(ControlManager.ActiveMenuIndex, button)))
            {
                activator();
            }
            m_bHeld = held;
        }

    }
}

/*
 * Menu entry that calls a delegate on the frame the given button is pressed on the active menu
 * controller. The screen constructor gives an input-only entry. The icon constructor sets no
 * screen and draws the icon with a text label when the icon exists.
 */
using Renderer;
using Menu;
using Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AvatarSlapFight;

namespace Menu.Tools
{
    public class GenericAcivator : MenuItem
    {
        public delegate void PressActivator();
        Buttons button;
        PressActivator activator;
        SpriteInstance m_spr;
        string m_text;

        public GenericAcivator(
            GameScreen screen, Buttons b, PressActivator activate)
            : base(screen)
        {
            activator = activate;
            button = b;
        }

        public GenericAcivator(Buttons b, PressActivator activate, string text, BUTTON_TYPES icon)
        {
            activator = activate;
            button = b;
            m_text = text;
            m_spr = ButtonManager.GetButton(icon);
            // The hidden entry (no icon) takes no room in the menu.
            if (m_spr != null)
                m_size = new Vector2(300f, 35f);
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
            if (m_spr != null)
            {
                // The icon sits half the 35-unit height below pos, and the label starts half the
                // icon's surface width to the right.
                m_spr.Position = pos + new Vector2(0, Size.Y / 2f);
                m_spr.Draw(gameTime);
                SceneRenderer.DrawString(fonts.TextBox, m_text, pos + new Vector2(m_spr.SurfaceScale.X / 2f, 0), Color.Black, 1000f);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, button))
            {
                activator();
            }
        }

    }
}

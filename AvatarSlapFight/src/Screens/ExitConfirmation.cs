/*
 * Shows a leave-the-scene confirmation box with one or two lines of text and three choices:
 * cancel, save then exit, or exit without saving. The owning screen calls Update, HandleInput and
 * Draw each frame. HandleInput moves a single highlighted item, wrapping at both ends, and runs
 * that item's action on activate. Start, B or Back return to the pause menu instead.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public class ExitConfirmation
    {
        List<string> m_text;
        List<BasicTextMenuItem> m_menuItems;
        int m_iSelected;
        GameScreen m_screen;
        SpriteInstance m_bg;

        public ExitConfirmation(GameScreen screen)
        {
            m_bg = TextureContainer.GetSprite("images/menuBg", minLayer: 1000);
            m_bg.SurfaceScale = new Vector2(600, 400);
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0, -100);

            m_screen = screen;

            m_menuItems = new List<BasicTextMenuItem>();

            m_text = new List<string>();

            m_text.Add("Are you sure you wish to leave?");

            // The second warning line is added only inside a network session where this machine is
            // hosting. Without a session, IsHosting is not called.
            if (m_screen.CurNetworkSession != null && m_screen.IsHosting())
            {
                m_text.Add("Leaving will close this scene for all players.");
            }
            // Item order matters: index 0 is Cancel, so the box opens with Cancel highlighted.
            m_menuItems.Add(new BasicTextMenuItem("Cancel", Return));
            m_menuItems.Add(new BasicTextMenuItem("Save Scene and Exit", SaveExit));
            m_menuItems.Add(new BasicTextMenuItem("Exit Without Saving", Exit));

            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        public void Return()
        {
            m_screen.ActivePauseMenu.ExitSubMenu();
        }

        public void SaveExit()
        {
            // Saved as a new scene, the way SaveMenu's New Scene saves.
            new SaveMenu(m_screen).Save();
            m_screen.Exit();
        }

        public void Exit()
        {
            m_screen.Exit();
        }

        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            // Text starts 200 units above the camera position and each line advances 60, with an
            // extra 60 before the items. With two text lines, the first item sits at camera y - 20
            // (-200 + 120 + 60). Each item then advances by its own height.
            Vector2 position = SceneRenderer.GetCameraPosition() - new Vector2(0, 200);
            for (int i = 0; i < m_text.Count; i++)
            {
                SceneRenderer.DrawStringCentered(fonts.Nevis36, m_text[i], position, Color.Black, 10000.0f);
                position += new Vector2(0, 60);
            }
            position += new Vector2(0, 60);
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Draw(gameTime, position);
                position += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // The else-if means an activate press in the same frame as a cancel input is ignored.
            // Up/down navigation below is still checked either way.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                Return();
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                // The old item is cleared before the new one is set, so only one item is
                // highlighted. With three items, Down from index 2 wraps to 0.
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
        }

        public void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }
    }
}

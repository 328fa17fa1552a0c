/*
 * Small overlay menu that lists every remote gamer of the current network session, followed by a
 * Cancel entry. Choosing a gamer removes that gamer's machine from the session when this machine
 * is hosting. Any choice, or a Start, B or Back press, calls ClearSubMenus on the owning options
 * menu. Selection wraps at both ends, and the highlighted row is tracked by toggling IsActivated
 * on the old and new items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    public class KickSelector
    {
        private List<BasicTextMenuItem> m_menuItems;
        private SpriteInstance m_bg;
        private int m_iSelected;
        private OptionsMenu m_menu;
        private GameScreen m_screen;
        /// <summary>
        /// This list runs parallel to m_menuItems: the gamer at index i belongs to menu row i.
        /// Cancel, added last, has no entry here.
        /// </summary>
        private List<NetworkGamer> m_gamers = new List<NetworkGamer>();
        public KickSelector( OptionsMenu menu , GameScreen screen)
        {
            this.m_bg = TextureContainer.GetSprite("images/menuBg");
            this.m_screen = screen;
            this.m_menu = menu;
            m_menuItems = new List<BasicTextMenuItem>();

            m_bg.SurfaceScale = new Vector2(250, 240);
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0, -100);

            // Local gamers are skipped, so the list shows only other machines' players.
            foreach (NetworkGamer g in m_screen.CurNetworkSession.AllGamers)
            {
                if (!g.IsLocal)
                {
                    m_menuItems.Add(new BasicTextMenuItem(g.DisplayName, new MenuAction(KickPlayer)));
                    m_gamers.Add(g);
                }
            }

            m_menuItems.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));
            m_iSelected = 0;
            // The Cancel row guarantees at least one row, so index 0 always exists.
            m_menuItems[0].IsActivated = true;
        }
        /// <summary>
        /// Removes the selected gamer's machine from the session (only the host may) and closes.
        /// </summary>
        public void KickPlayer()
        {
            if (m_screen.IsHosting())
            {
                // KickPlayer is bound only to gamer rows, so m_iSelected is below the gamer count
                // here. The whole machine is removed, so every gamer on it leaves too.
                m_gamers[m_iSelected].Machine.RemoveFromSession();
            }
            Return();
        }
        public void Return()
        {
            m_menu.ClearSubMenus();
        }
        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            // Rows start at the camera position minus 200 on Y, and each row is placed after the
            // previous one by its own height.
            Vector2 pos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200.0f);

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Draw(gameTime, pos);
                pos = pos + new Vector2(0, m_menuItems[i].Size.Y);
            }
        }
        public void HandleInput(TimeTracker gameTime)
        {
            if ((ControlManager.PressedStart(ControlManager.ActiveMenuIndex)) 
                || (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                || (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex)))
            {
                Return();
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }
            // This check is separate from the close-and-activate branch, so a move can still apply
            // in the same call after either of those.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                // Selection wraps around. With 3 rows, down from row 2 gives 3, which becomes 0;
                // up from 0 gives -1, which becomes 2.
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

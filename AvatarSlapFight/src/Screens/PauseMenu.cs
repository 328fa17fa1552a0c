/*
 * Pause overlay for a game screen, with two layouts. Once the player is done it offers Restart,
 * Purchase and Exit; otherwise it offers Resume, Restart, Purchase and Exit, plus Save Scene and
 * Options when the screen is not playing. Choosing Options, Save Scene, or an Exit that needs
 * confirmation creates a sub-menu. While any sub-menu exists, Draw, HandleInput and Update go to
 * it alone, checked in the order save, options, exit, and ExitSubMenu clears all three to bring
 * the list back. Update also drops the Purchase row once the game is no longer a trial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    public class PauseMenu
    {
        private List<BasicTextMenuItem> m_menuItems;
        private OptionsMenu m_optMenu;
        private ExitConfirmation m_exitMenu;
        private SaveMenu m_saveMenu;
        private int m_iSelected;
        private GameScreen m_screen;
        private SpriteInstance m_bg;
        /// <summary>
        /// This flag is true when the player had finished at construction. It selects the shorter
        /// layout, removes Resume and makes the close buttons do nothing.
        /// </summary>
        bool Done;
        public PauseMenu(GameScreen screen , RagdollPlayer player)
        {
            m_bg = TextureContainer.GetSprite("images/menuBg");

            m_bg.SurfaceScale = new Vector2(250, 170);
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0,-140);

            this.m_screen = screen;
            m_menuItems = new List<BasicTextMenuItem>();
            // A null player counts as not done.
            Done = (player != null) && player.Done;
            if (Done)
            {
                // The finished layout uses a larger background placed 70 lower, matching the
                // 150-unit lower start of its rows in Draw.
                m_bg.SurfaceScale = new Vector2(450, 270);
                m_bg.Position += new Vector2(0,70);
                m_menuItems.Add(new BasicTextMenuItem("Restart", new MenuAction(Restart)));
                m_menuItems.Add(new BasicTextMenuItem("Purchase", new MenuAction(Purchase)));
                m_menuItems.Add(new BasicTextMenuItem("Exit to Menu", new MenuAction(Exit)));
            }
            else
            {
                m_menuItems.Add(new BasicTextMenuItem("Resume", new MenuAction(Unpause)));
                m_menuItems.Add(new BasicTextMenuItem("Restart", new MenuAction(Restart)));
                m_menuItems.Add(new BasicTextMenuItem("Purchase", new MenuAction(Purchase)));
                // Save Scene and Options are offered only when the screen is not playing.
                if (!m_screen.IsPlaying)
                {
                    m_menuItems.Add(new BasicTextMenuItem("Save Scene", new MenuAction(SaveScene)));
                    m_menuItems.Add(new BasicTextMenuItem("Options", new MenuAction(OpenOptions)));
                    // The background grows for the two items, keeping its top edge.
                    m_bg.SurfaceScale += new Vector2(0, 40);
                    m_bg.Position += new Vector2(0, 20);
                }
                m_menuItems.Add(new BasicTextMenuItem("Exit to Menu", new MenuAction(Exit)));
            }
            m_iSelected = 0;
            this.m_optMenu = null;
            this.m_exitMenu = null;
            this.m_saveMenu = null;
            // Every layout has at least three rows, so index 0 exists.
            m_menuItems[0].IsActivated = true;
        }
        public void Exit()
        {
            // Where the scene can be saved, leaving asks first.
            if (!Done && !m_screen.IsPlaying)
            {
                this.m_exitMenu = new ExitConfirmation(m_screen);
                return;
            }
            m_screen.Exit();
        }
        public void Restart()
        {
            m_screen.Restart();
        }
        public void OpenOptions()
        {
            this.m_optMenu = new OptionsMenu(m_screen);
        }
        public void SaveScene()
        {
            this.m_saveMenu = new SaveMenu(m_screen);
        }
        public void Purchase()
        {
            // The purchase screen is shown for the controller that is driving the menu.
            m_screen.World.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }
        public void Unpause()
        {
            m_screen.Unpause();
        }
        public void Draw(TimeTracker gameTime)
        {
            if (m_saveMenu != null)
            {
                this.m_saveMenu.Draw(gameTime);
            }
            else if (this.m_optMenu != null)
            {
                this.m_optMenu.Draw(gameTime);
            }
            else if (this.m_exitMenu != null)
            {
                this.m_exitMenu.Draw(gameTime);
            }
            else
            {
                m_bg.Draw(gameTime);
                // Rows start at the camera position minus 200 on Y, or minus 50 when done, and
                // each row is placed after the previous one by its height.
                Vector2 pos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200.0f);
                if (Done)
                {
                    pos += new Vector2(0, 150.0f);
                }
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Draw(gameTime, pos);
                    pos = pos + new Vector2(0, m_menuItems[i].Size.Y);
                }
            }
        }
        public void HandleInput(TimeTracker gameTime)
        {
            if (this.m_saveMenu != null)
            {
                this.m_saveMenu.HandleInput(gameTime);
            }
            else if (this.m_optMenu != null)
            {
                this.m_optMenu.HandleInput(gameTime);
            }
            else if (this.m_exitMenu != null)
            {
                this.m_exitMenu.HandleInput(gameTime);
            }
            else
            {
                // In the finished layout, Start, B and Back do nothing, so a row has to be chosen.
                // Otherwise these buttons resume play.
                if ((ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
                    || (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                    || (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex)))
                {
                    if (!Done)
                    {
                        Unpause();
                    }
                }
                else
                {
                    // Up and down wrap around the list: with 5 rows, down from 4 returns to 0 and
                    // up from 0 goes to 4. Only one of move or activate is handled per call.
                    if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                    {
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
                    else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                    {
                        m_menuItems[m_iSelected].ActivationAction();
                    }
                }
            }
        }
        public void Update(TimeTracker gameTime)
        {
            for (int j = 0; j < m_menuItems.Count; j++)
            {
                // Delegate equality matches any row whose action is Purchase on this same menu,
                // because two delegates to the same method on the same target compare equal. After
                // one such row is removed, the loop stops and selection returns to the first row,
                // so a six-row menu drops to five.
                if ((m_menuItems[j].ActivationAction == new MenuAction(Purchase)) && (!m_screen.World.Game.IsTrial))
                {
                    m_menuItems.RemoveAt(j);
                    m_iSelected = 0;
                    m_menuItems[m_iSelected].IsActivated = true;
                    break;
                }
            }
            // While a sub-menu is open, the menu's own rows are not updated.
            if (this.m_saveMenu != null)
            {
                this.m_saveMenu.Update(gameTime);
            }
            else if (this.m_optMenu != null)
            {
                this.m_optMenu.Update(gameTime);
            }
            else if (this.m_exitMenu != null)
            {
                this.m_exitMenu.Update(gameTime);
            }
            else
            {
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Update(gameTime);
                }
            }
        }
        /// <summary>
        /// This clears every sub-menu at once, so whichever one was open, the next frame shows the
        /// main list again with the selection it had before.
        /// </summary>
        public void ExitSubMenu()
        {
            this.m_optMenu = null;
            this.m_saveMenu = null;
            this.m_exitMenu = null;
        }
    }
}

/*
 * Title menu listing the top-level actions: load, new, samples, purchase, about and exit. Each
 * item carries a MenuAction. The load and new actions pop this screen from ScreenStorage and
 * construct the next screen. HandleInput moves a wrapping highlight. Update removes the Purchase
 * entry once the game is no longer a trial, then updates all items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;


namespace Screens
{
    public class StartMenu : Screen
    {
        private AvatarSlapFight.World currentSimulation;
        private List<BasicTextMenuItem> m_menuItems;
        private int m_iSelected;

        public StartMenu(AvatarSlapFight.World sim)
            :base(false, false, false)
        {
            // Resets the controlling player to index 0 whenever this menu is built.
            ControlManager.ActiveMenuIndex = 0; 
            m_menuItems = new List<BasicTextMenuItem>();
            currentSimulation = sim;
            m_menuItems.Add(new BasicTextMenuItem("Load Scene", new MenuAction(LoadScene)));
            
            m_menuItems.Add(new BasicTextMenuItem("New Scene", new MenuAction(CreateNew)));
            m_menuItems.Add(new BasicTextMenuItem("Samples", new MenuAction(LoadSample)));
            m_menuItems.Add(new BasicTextMenuItem("Purchase", new MenuAction(Purchase)));
            m_menuItems.Add(new BasicTextMenuItem("About", new MenuAction(LoadAbout)));
            m_menuItems.Add(new BasicTextMenuItem("Exit to Dash", new MenuAction(ExitGame)));
            // Highlights the first entry, "Load Scene".
            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        public void CreateNew()
        {
            // Pops this screen first, then builds the next one. The next screen is not kept here,
            // so its constructor has to register itself.
            ScreenStorage.PopScreen("");
            new ServerOptionScreen(true, -1, currentSimulation);
        }

        public void LoadScene()
        {
            ScreenStorage.PopScreen("");
            // The flag chooses between the player's saved scenes (true) and the bundled samples
            // (false, used by LoadSample).
            new LoadScreen(true, currentSimulation);
        }

        public void LoadSample()
        {
            ScreenStorage.PopScreen("");
            new LoadScreen(false, currentSimulation);
        }

        public void Purchase()
        {
            // Passes the active player index so the purchase screen is tied to that player.
            currentSimulation.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }

        public void LoadAbout()
        {
            new AboutScreen();
        }

        public void ExitGame()
        {
            currentSimulation.Game.Exit();
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Items are stacked top-down from 200 units above the camera, with no scrolling, since
            // the list is fixed and short.
            Vector2 pos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200);

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                
                m_menuItems[i].Draw(gameTime, pos);
                pos += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                (m_menuItems[m_iSelected]).IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                (m_menuItems[m_iSelected]).IsActivated = true;
            }
            else
            {
                if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    (m_menuItems[m_iSelected]).IsActivated = false;
                    m_iSelected--;
                    if (m_iSelected < 0)
                    {
                        m_iSelected = m_menuItems.Count - 1;
                    }
                    (m_menuItems[m_iSelected]).IsActivated = true;
                }
            }

            // Unlike navigation, activation is not in an else branch. If Down and Activate arrive
            // in the same frame, the newly highlighted item runs.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                (m_menuItems[m_iSelected]).ActivationAction.Invoke();
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                // Delegate equality compares target and method, so a fresh MenuAction(Purchase)
                // matches the stored Purchase item.
                if (m_menuItems[i].ActivationAction == new MenuAction(Purchase))
                {
                    if (!currentSimulation.Game.IsTrial)
                    {
                        // Removing the item shifts later indices, so the selection is reset to 0
                        // and the loop stops.
                        m_menuItems.RemoveAt(i);
                        m_iSelected = 0;
                        (m_menuItems[m_iSelected]).IsActivated = true;
                        break;
                    }
                }
            }
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }
    }
}

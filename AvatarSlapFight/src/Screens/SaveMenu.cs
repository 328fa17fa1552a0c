/*
 * Pause submenu that saves the current scene, either to a new save file or over an existing one.
 * Its list holds "New Scene" at index 0, one entry per existing save file at indices 1 to n, and
 * "Cancel" last. So a file's list index is its SaveManager index plus one. HandleInput moves the
 * highlighted index and invokes the highlighted item's action. Save writes the scene of the owning
 * GameScreen and unpauses it, while Return hands control back to the pause menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Renderer3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    public class SaveMenu
    {
        private List<MenuSelectionItem> m_menuItems;
        private SpriteInstance m_bg;
        private int m_iSelected;
        private GameScreen m_screen; 

        public SaveMenu(GameScreen screen)
        {
            m_screen = screen;
            m_menuItems = new List<MenuSelectionItem>();
            m_bg = TextureContainer.GetSprite("images/menuBg", new Vector2(0, 0), 1000);
            // File names and ModifiedTimesList are read by the same index, so the two lists are
            // taken to be parallel.
            List<String> fileNames = AvatarSlapFight.SaveManager.FileNameList;
            
            // Runs one extra time for the "New Scene" entry at i == 0, then maps i to file i-1.
            for (int i = 0; i < fileNames.Count + 1; i++)
            {
                SpriteInstance s = TextureContainer.GetSprite("images/whitesquare", new Vector2(0, 0), 1000);
                s.WidthScale = 100;
                List<String> text = new List<String>();
                if(i == 0)
                {
                    text.Add("New Scene");
                }
                else
                {
                    text.Add(fileNames[i-1]);
                    // Fields are joined without zero padding, so a time of 9:05:03 shows as
                    // "9:5:3".
                    text.Add("Last Changed: " + AvatarSlapFight.SaveManager.ModifiedTimesList[i-1].Year + "/"
                        + AvatarSlapFight.SaveManager.ModifiedTimesList[i - 1].Month + "/"
                        + AvatarSlapFight.SaveManager.ModifiedTimesList[i - 1].Day + " at "
                        + AvatarSlapFight.SaveManager.ModifiedTimesList[i - 1].Hour + ":"
                        + AvatarSlapFight.SaveManager.ModifiedTimesList[i - 1].Minute + ":"
                        + AvatarSlapFight.SaveManager.ModifiedTimesList[i - 1].Second);
                    
                }
                // Every save slot, new or existing, shares the Save action. The slot is told apart
                // by m_iSelected when it runs.
                m_menuItems.Add(new ImageDescriptionItem(s, text, new MenuAction(Save)));
            }
            // Cancel comes last, at index fileNames.Count + 1.
            m_menuItems.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));
            m_iSelected = 0;
            (m_menuItems[0]).IsActivated = true;
        }
        

        public void Save()
        {
            // Index 0 creates a file named after the save count. With 3 saves the new file is
            // "Save4".
            if (m_iSelected == 0)
            {
                String s = "Save" + (AvatarSlapFight.SaveManager.NumSaves + 1);

                AvatarSlapFight.SaveManager.NewFile(s);

                AvatarSlapFight.SaveManager.SaveScene(s, m_screen.Scene);
            }
            else
            {
                // Subtracts one to undo the "New Scene" offset: list index 1 is the first saved
                // file.
                String file = AvatarSlapFight.SaveManager.FileNameList[m_iSelected - 1];

                AvatarSlapFight.SaveManager.UpdateFile(file);

                AvatarSlapFight.SaveManager.SaveScene(file, m_screen.Scene);
            }

            
            // Saving closes the whole pause state, not just this submenu as Return does.
            m_screen.Unpause();
        }

        public void Return()
        {
            m_screen.ActivePauseMenu.ExitSubMenu();    
        }

        public void Draw(TimeTracker gameTime)
        {
            // Starts 200 units above the camera position and lays items out downward by each
            // item's height.
            Vector2 pos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200);

            // Scrolls so the selection stays in the third slot. With m_iSelected 4, the start
            // moves up by the heights of items 2 and 3.
            if (m_iSelected > 2)
            {
                for (int i = 2; i < m_iSelected; i++)
                {
                    pos -= new Vector2(0, m_menuItems[i].Size.Y);
                }
            }
            for (int i = 0; i < m_menuItems.Count; i++)
            {

                m_menuItems[i].Draw(gameTime, pos);
                pos += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            
            
            // Start, B and Back all cancel. Navigation and activation are checked only when none
            // of them was pressed.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                Return();
            }
            else
            {
                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    (m_menuItems[m_iSelected]).IsActivated = false;
                    m_iSelected++;
                    // Down wraps from Cancel to "New Scene", and Up wraps the other way.
                    if (m_iSelected >= m_menuItems.Count)
                    {
                        m_iSelected = 0;
                    }
                    (m_menuItems[m_iSelected]).IsActivated = true;
                }
                else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    (m_menuItems[m_iSelected]).IsActivated = false;
                    m_iSelected--;
                    if (m_iSelected < 0)
                    {
                        m_iSelected = m_menuItems.Count - 1;
                    }
                    (m_menuItems[m_iSelected]).IsActivated = true;
                }

                else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    (m_menuItems[m_iSelected]).ActivationAction.Invoke();
                }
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

/*
 * A title screen that shows a grid of level thumbnails above a short list of text items (Purchase,
 * About, Exit to Dash) and the player's avatar. m_iSelected runs over the grid rows first and then
 * over the text items, while m_iSelected2 picks the column within a grid row. Up and down move
 * through that combined range with wrap-around, and left and right wrap within a row. Activating a
 * thumbnail loads its level file into a new GameScreen once the avatar is ready, but in trial mode
 * only the first row can be played. Update drops the Purchase item once the game is no longer a
 * trial.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using AvatarSlapFight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Renderer;

#endregion

namespace Screens
{
    public class GameStartMenu : Screen
    {
        private World currentSimulation;
        private List<BasicTextMenuItem> m_menuItems;
        private int m_iSelected, m_iSelected2, m_iWaitTime;
        private Avatar.AvatarHandler m_playerAva;
        private SoundEffect m_selected, m_click1, m_click2;


        /// <summary>
        /// Static, so it is shared by all instances and holds the path passed to the latest
        /// LoadMyLevel.
        /// </summary>
        public static string LastFileLoaded = "";
        /// <summary>
        /// These are three parallel row lists: for a grid cell [row][column], m_availLevels holds
        /// the level file path, m_levelNums the level number and m_levels the thumbnail sprite.
        /// </summary>
        private List<List<string>> m_availLevels;
        private List<List<int>> m_levelNums;
        private List<List<SpriteInstance>> m_levels;
        SpriteInstance m_bg, m_sel, m_lock;


        /// <summary>
        /// Build the start menu with the level selection grid
        /// </summary>
        public GameStartMenu(World sim, Avatar.AvatarHandler avatar)
            : base(false, false, false)
        {
            m_playerAva = avatar;
            m_selected = SoundManager.GetSoundEffect("sounds/selected");
            m_click1 = SoundManager.GetSoundEffect("sounds/click2");
            m_click2 = SoundManager.GetSoundEffect("sounds/click3");

            m_menuItems = new List<BasicTextMenuItem>();
            currentSimulation = sim;

            m_availLevels = new List<List<string>>();
            m_levels = new List<List<SpriteInstance>>();
            int subMen = 0;
            m_levelNums = new List<List<int>>();

            // This is the display order of the levels. Each entry is a zero-based level index, so
            // the thumbnail in slot i is level order[i] + 1.
            List<int> order = new List<int> { 0,1,8,5,2,3,7,9,10,11,12 };
            for (int i = 0; i < order.Count; i++)
            {
                int j =order[i];
                // A new row starts every four thumbnails, so the 11 entries fill rows of 4, 4 and
                // 3.
                if (subMen % 4 == 0)
                {
                    m_levels.Add(new List<SpriteInstance>());
                    m_availLevels.Add(new List<string>());
                    m_levelNums.Add(new List<int>());
                }
                // Slot 5, for example, lands in row 1, column 1 at (-300 + 220, -200 + 120) =
                // (-80, -80), and with order[5] = 3 it shows menuscreen4 and loads levels/Lev4.
                m_levels.Last().Add(TextureContainer.GetSprite("images/menuscreen/menuscreen" + (j + 1), new Vector2(-300 + 220 * (subMen % 4), -200 + 120 * (subMen / 4)), 100));
                m_levels.Last().Last().WidthScale = 200;
                m_availLevels.Last().Add("levels/Lev" + (j+1));
                m_levelNums.Last().Add(j+1);
                subMen++;
            }

            m_bg = TextureContainer.GetSprite("images/quickscreen", Vector2.Zero, 1);
            m_bg.FlatColor = true;
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim();
            m_bg.Color = Color.Gray;

            m_sel = TextureContainer.GetSprite("images/menuBg", new Vector2(0, 180), 2);
            m_sel.FlatColor = true;
            m_sel.SurfaceScale = new Vector2(m_sel.SurfaceScale.X, 150);
            

            m_menuItems.Add(new BasicTextMenuItem("Purchase", Purchase));
            m_menuItems.Add(new BasicTextMenuItem("About", LoadAbout));
            m_menuItems.Add(new BasicTextMenuItem("Exit to Dash", ExitGame));

            m_lock = TextureContainer.GetSprite("images/lock", new Vector2(0, 0), 120);
            m_lock.FlatColor = true;

            

            m_iSelected = 0;
            m_iSelected2 = 0;
            // The selection starts on the first grid row, so no text item is marked active.
            m_menuItems[0].IsActivated = false;
        }

        public void LoadMyLevel(string fileName, int levelNum)
        {
            LastFileLoaded = fileName;
            System.IO.StreamReader reader = new System.IO.StreamReader(fileName);
            // The file is closed even when a broken level stops LoadData.
            using (System.IO.BinaryReader bread = new System.IO.BinaryReader(reader.BaseStream))
            {
                // The new GameScreen reads the level from the binary stream through its Scene and
                // is given the level number.
                new GameScreen(currentSimulation, null, true, m_playerAva, levelNum).Scene.LoadData(bread);
            }
        }

        public void LoadLevel()
        {
            // The grid row and column index the same cell in the path list and the number list.
            LoadMyLevel(m_availLevels[m_iSelected][m_iSelected2], m_levelNums[m_iSelected][m_iSelected2]);
        }

        public void Purchase()
        {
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


        /// <summary>
        /// Draw all the menuitems
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(TimeTracker gameTime)
        {
            m_sel.Draw(gameTime);
            m_playerAva.Draw(Matrix.CreateTranslation(new Vector3(0, 0, -100)),Matrix.Identity);

            Vector2 pos = SceneRenderer.GetCameraPosition() + new Vector2(0, 140);

           

            for (int i = 0; i < m_levels.Count; i++)
            {
                for (int j = 0; j < m_levels[i].Count; j++)
                {
                    // Only the selected thumbnail is drawn flat-colored, and its sprite page is
                    // copied into the full-screen background, so the backdrop shows the
                    // highlighted level.
                    if (m_iSelected == i && m_iSelected2 == j)
                    {
                        m_levels[i][j].FlatColor = true;
                        m_bg.GetSpriteImage().SetSpritePage(m_levels[i][j].GetSpriteImage().GetSpritePage());
                        // In trial mode, rows after the first are locked, and the lock is drawn
                        // only over the selected thumbnail.
                        if (i > 0&&currentSimulation.Game.IsTrial)
                        {
                            m_lock.Position = m_levels[i][j].Position;
                            m_lock.Draw(gameTime);
                        }
                    }
                    else
                    {
                        m_levels[i][j].FlatColor = false;
                    }
                    m_levels[i][j].Draw(gameTime);
                }
            }

            // Text items stack downward from 140 below the camera position, each advanced by its
            // own height.
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Draw(gameTime, pos);

                pos += new Vector2(0, m_menuItems[i].Size.Y);
            }

            m_bg.Draw(gameTime);
        }

        /// <summary>
        /// Update the selection if some buttinos are pressed
        /// </summary>
        /// <param name="gameTime">Time since last update</param>
        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_click2, 1, 0, 0);
                // Leaving a text item clears its highlight before the index moves, and the new
                // index highlights whichever text item it lands on.
                if (m_iSelected >= m_levels.Count)
                {
                    m_menuItems[m_iSelected - m_levels.Count].IsActivated = false;
                }
                m_iSelected++;
                // The combined range is the grid rows plus the text items; with three rows and
                // three items, pressing down at index 5 wraps to 0.
                if (m_iSelected >= m_levels.Count+m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                if (m_iSelected >= m_levels.Count)
                {
                    m_menuItems[m_iSelected - m_levels.Count].IsActivated = true;
                }
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_click1, 1, 0, 0);
                if(m_iSelected>=m_levels.Count)
                {
                    m_menuItems[m_iSelected - m_levels.Count].IsActivated = false;
                }
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count + m_levels.Count - 1;
                }
                if (m_iSelected >= m_levels.Count)
                {
                    m_menuItems[m_iSelected - m_levels.Count].IsActivated = true;
                }
            }

            // Left and right act only on a grid row. The column is wrapped against the current
            // row's length on every frame, which also fixes a column carried over from a longer
            // row: column 3 moved into the three-entry last row becomes 0.
            if (m_iSelected < m_levels.Count)
            {
                if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex))
                {
                    SoundManager.AddSoundToPlay(m_click1, 1, 0, 0);
                    m_iSelected2--;
                }
                else if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex))
                {
                    SoundManager.AddSoundToPlay(m_click2, 1, 0, 0);
                    m_iSelected2++;
                }
                if (m_iSelected2 >= m_levels[m_iSelected].Count)
                {
                    m_iSelected2 = 0;
                }
                else if (m_iSelected2 < 0)
                {
                    m_iSelected2 = m_levels[m_iSelected].Count - 1;
                }
            }
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_selected, 1, 0, 0);
                if (m_iSelected >= m_levels.Count)
                {
                    m_menuItems[m_iSelected - m_levels.Count].ActivationAction();
                }
                else
                {
                    // In trial mode, any row after the first opens the purchase screen instead of
                    // loading.
                    if (m_iSelected > 0 && currentSimulation.Game.IsTrial)
                    {
                        currentSimulation.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
                    }
                    else
                    {
                        // With the avatar not ready, activating a thumbnail only plays the sound.
                        if (m_playerAva.IsReady)
                        {
                            LoadLevel();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the avatar and the menu items, dropping the purchase item once the game is bought
        /// </summary>
        /// <param name="gameTime">Time since last update</param>
        public override void Update(TimeTracker gameTime)
        {
            m_playerAva.Update();
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                // Purchase is found by its delegate rather than by index; once it is removed, the
                // selection resets to the first grid row and the loop stops.
                if (m_menuItems[i].ActivationAction == Purchase && !currentSimulation.Game.IsTrial)
                {
                    m_menuItems.RemoveAt(i);
                    m_iSelected = 0;
                    break;
                }
            }
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }
    }
}

/*
 * Start-up menu that lists two local scene modes, thirteen bundled levels and Back; the selection
 * moves with up and down and runs with activate. The edit and play entries build a game screen
 * and, when a save slot index was given, load that saved scene into it through SaveManager. Level
 * entries read a file from levels/ straight into a new scene. The player's avatar is updated and
 * drawn alongside the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Renderer;
using AvatarSlapFight;
using System.IO;
namespace Screens
{
    public class ServerOptionScreen : Screen
    {
        public static NetworkSessionType AVAILTYPE = NetworkSessionType.PlayerMatch;

        private World currentSimulation;
        private List<BasicTextMenuItem> m_menuItems;
        private Int32 m_iSelected;
        private String m_fileToLoad;
        private Avatar.AvatarHandler m_playerAva;
        public ServerOptionScreen(bool madeByPlayer, int index, World sim)
            :base(false, false, false)
        {
            m_playerAva = new Avatar.AvatarHandler(ControlManager.ActiveMenuIndex);
            m_fileToLoad = "";
            // A negative index means no save slot: m_fileToLoad stays empty and the edit and play
            // entries start with an empty scene.
            if (index >= 0)
            {
                m_fileToLoad = SaveManager.FileNameList[index];
            }

            m_menuItems = new List<BasicTextMenuItem>();
            currentSimulation = sim;

            m_menuItems.Add(new BasicTextMenuItem("Local Scene Edit",new MenuAction(CreateLocal)));
            m_menuItems.Add(new BasicTextMenuItem("Local Scene Play", new MenuAction(CreateLocalPlay)));
            // Level entries sit at menu indexes 2..14, and LoadLevel relies on this layout.
            for (Int32 i = 0; i < 13; ++i)
            {
                m_menuItems.Add(new BasicTextMenuItem("Local Level" + (i + 1), new MenuAction(LoadLevel)));
            }

            m_menuItems.Add(new BasicTextMenuItem("Back", new MenuAction(GoBack)));
            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        public void CreateLocal()
        {
            GameStartMenu.LastFileLoaded = m_fileToLoad;
            // The third argument is false here and true in CreateLocalPlay; that flag is the only
            // difference between the two entries.
            GameScreen created = new GameScreen(currentSimulation, null, false, m_playerAva, 0);
            if (m_fileToLoad.Length > 0)
            {
                SaveManager.LoadScene(m_fileToLoad, created.Scene);
            }
        }
        public void LoadMyLevel(String fileName)
        {
            GameStartMenu.LastFileLoaded = fileName;
			// Reads from a plain file path, not from isolated storage.
			StreamReader streamReader = new StreamReader(fileName);
            BinaryReader reader = new BinaryReader(streamReader.BaseStream);            
            GameScreen created = new GameScreen(currentSimulation, null, false, m_playerAva, 0);
            created.Scene.LoadData(reader);
            reader.Close();
            
        }
        public void LoadLevel()
        {
            // Menu index minus one gives the level number: selecting "Local Level1" at index 2
            // loads levels/Lev1, and index 14 loads levels/Lev13.
            LoadMyLevel("levels/Lev" + (m_iSelected - 1));
        }
        public void CreateLocalPlay()
        {
            GameStartMenu.LastFileLoaded = m_fileToLoad;
            GameScreen created = new GameScreen(currentSimulation, null, true, m_playerAva, 0);
            if (m_fileToLoad.Length > 0)
            {
                SaveManager.LoadScene(m_fileToLoad, created.Scene);
            }
        }

        public void GoBack()
        {
            // Pops this screen, then constructs the start menu over the same simulation.
            ScreenStorage.PopScreen("");
            new StartMenu(currentSimulation);
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Items stack downward from 200 units above the camera, each one offset by the height
            // of the item before it.
            Vector2 scenePos = SceneRenderer.GetCameraPosition()-new Vector2(0,200);

            for (int i = 0; i < m_menuItems.Count; ++i)
            {
                m_menuItems[i].Draw(gameTime,scenePos);
                scenePos += new Vector2(0,m_menuItems[i].Size.Y);
            }
            m_playerAva.Draw(Matrix.Identity, currentSimulation.Game.Camera.ProjectionMatrix);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The selection wraps at both ends, and only the selected item is activated at a time.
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

            // Checked after the move, so activation fires on the item selected in this same frame.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; ++i)
            {
                m_menuItems[i].Update(gameTime);
            }
            m_playerAva.Update();
        }
    }
}

/*
 * Shows a vertical list of levels to load, either the player's saves with their modification times
 * or thirteen sample levels, followed by a Cancel row. Up and down move one highlighted index that
 * wraps at both ends. Activate runs the highlighted row's action, X deletes a save, and Back
 * returns to the start menu. Load passes the chosen save index, or a level path built from the
 * index, to a ServerOptionScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Avatar;

using AvatarSlapFight;
using Renderer;

namespace Screens
{
    public class LoadScreen : Screen
    {
        public LoadScreen(bool isSavedByPlayer, World sim) : base(false, false, false)
        {
            m_sim = sim;
            m_iconImageButtons = new List<MenuSelectionItem>();
            m_iIndex = 0;
            m_isSavedByPlayer = isSavedByPlayer;
            // For saves, row i describes FileNameList[i] and ModifiedTimesList[i], so both lists
            // must keep the same order.
            List<string> names = SaveManager.FileNameList;
            if (!isSavedByPlayer)
            {
                // The samples are the levels the game ships, levels/Lev1..Lev13.
                names = new List<string>();
                for (int i = 1; i <= 13; i++)
                    names.Add("Lev" + i);
            }
            for (int i = 0; i < names.Count; i++)
            {
                SpriteInstance spr = TextureContainer.GetSprite("images/whitesquare", default(Vector2), 1000f);
                spr.WidthScale = 100f;

                List<string> details = new List<string>();
                details.Add(names[i]);
                // The time fields are joined without zero padding, so a minute of 7 shows as "7".
                if (isSavedByPlayer)
                    details.Add("Last Changed: " + SaveManager.ModifiedTimesList[i].Year + "/" + SaveManager.ModifiedTimesList[i].Month + "/" + SaveManager.ModifiedTimesList[i].Day + " at " + SaveManager.ModifiedTimesList[i].Hour + ":" + SaveManager.ModifiedTimesList[i].Minute + ":" + SaveManager.ModifiedTimesList[i].Second);
                m_iconImageButtons.Add(new ImageDescriptionItem(spr, details, new MenuAction(Load)));
            }
            // Cancel is always the last row, so the list is never empty and the first row can be
            // highlighted below.
            m_iconImageButtons.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));

            m_iconImageButtons[0].IsActivated = true;
        }

        private List<MenuSelectionItem> m_iconImageButtons;
        /// <summary>
        /// The highlighted row. Load also uses it as the save index, or as the sample number minus
        /// one.
        /// </summary>
        private int m_iIndex;
        private World m_sim;
        private bool m_isSavedByPlayer;

        public void Return()
        {
            ScreenStorage.PopScreen("");
            new StartMenu(m_sim);
        }

        public void Load()
        {
            // set the level's file name
            if (m_isSavedByPlayer)
                new ServerOptionScreen(true, m_iIndex, m_sim);
            else
                new ServerOptionScreen(false, -1, m_sim).LoadMyLevel("levels/Lev" + (m_iIndex + 1));
        }

        public override void Draw(TimeTracker gameTime)
        {
            Vector2 pos = SceneRenderer.GetCameraPosition() + new Vector2(0, -300f);
            // The first three rows keep the list at the top. From index 3 on, the list scrolls up
            // one row per step, using the first row's height for every row. For example, index 4
            // with rows 140 high shifts the list up by 280.
            pos += new Vector2(0, System.Math.Min(0, -(m_iIndex - 2) * m_iconImageButtons[0].Size.Y));
            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Draw(gameTime, pos);
                pos += new Vector2(0, m_iconImageButtons[i].Size.Y);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Update(gameTime);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // move up and down the stack
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                // The old row is un-highlighted before the index moves, so only one row is
                // highlighted at a time.
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iIndex++;
                if (m_iIndex >= m_iconImageButtons.Count)
                {
                    m_iIndex = 0;
                }
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iIndex--;
                if (m_iIndex < 0)
                {
                    m_iIndex = m_iconImageButtons.Count - 1;
                }
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }

            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].ActivationAction.Invoke();
            }

            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.X))
            {
                // Deleting works only for saves and never on the Cancel row. Highlighting then
                // returns to the first row.
                if (m_isSavedByPlayer && m_iIndex < m_iconImageButtons.Count - 1)
                {
                    SaveManager.DeleteFile(SaveManager.FileNameList[m_iIndex]);
                    m_iconImageButtons[m_iIndex].IsActivated = false;
                    m_iconImageButtons.RemoveAt(m_iIndex);
                    m_iIndex = 0;
                    m_iconImageButtons[m_iIndex].IsActivated = true;
                }
            }

            if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen("");
                new StartMenu(m_sim);
            }
        }
    }
}

/*
 * Shows a vertical list of choices, 30 pixels per row, with a cursor row and a separately kept
 * selected row. HandleInput moves the cursor, and on activate it copies the cursor into the
 * selection and passes that index to the change delegate. Going past the first or last row sets
 * MoveUp or MoveDown so focus leaves the item. Draw walks the rows top to bottom, putting the
 * black cursor highlight (only while IsInside) and the red selection box behind each row's text.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;

#endregion

namespace Menu.Tools
{
    /// <summary>
    /// A menu item holding a list of choices. Move the cursor with up or down and activate to select a choice, which calls the change method with its index
    /// </summary>
    public class MultiSelection : SelMenuItem
    {
        public delegate void ChangeAction(int index);

        private ChangeAction m_activate;
        private List<string> m_text;
        /// <summary>
        /// m_iSelected is the confirmed choice shown in red; m_iCursorPos is the row under the
        /// cursor, which changes without calling the delegate.
        /// </summary>
        private int m_iSelected, m_iCursorPos;
        private SpriteInstance m_spr, m_spr2;


        public MultiSelection(List<string> text, ChangeAction activate)
        {
            this.m_activate = activate;
            this.m_text = text;
            m_iCursorPos = 0;
            // Height covers every row, so three choices make the item 90 pixels tall.
            Height = m_text.Count * 30;
            m_iSelected = 0;
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10);
            m_spr.Alpha = .5f;
            m_spr.Color = Color.Red;
            m_spr2 = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10);
            m_spr2.Color = Color.Black;
            m_spr2.Alpha = .3f;
        }

        /// <summary>
        /// Select the item under the cursor or move the cursor
        /// </summary>
        /// <param name="gameTime"></param>
        public override void HandleInput(TimeTracker gameTime)
        {
            // Activation is tested apart from the up/down checks, so one frame can both select and
            // move the cursor.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iSelected = m_iCursorPos;
                if (m_iSelected == m_text.Count)
                {
                    m_iSelected = 0;
                }
                m_activate(m_iSelected);
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_iCursorPos++;
                // With three choices, the cursor at 2 plus one press gives 3, which is clamped
                // back to 2 while MoveDown passes focus to the next item.
                if (m_iCursorPos >= m_text.Count)
                {
                    m_iCursorPos = m_text.Count-1;
                    MoveDown = true;
                }
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iCursorPos--;
                if (m_iCursorPos < 0)
                {
                    m_iCursorPos = 0;
                    MoveUp = true;
                }
            }
        }


        /// <summary>
        /// Draw the text
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pos"></param>
        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            for (int i = 0; i < m_text.Count; i++)
            {
                if (IsInside&&i == m_iCursorPos)
                {
                    
                    m_spr2.SurfaceScale = new Vector2(200, 30);
                    m_spr2.Position = pos + m_spr2.SurfaceScale / 2;
  
                    m_spr2.Draw(gameTime);
                }
                if (i == m_iSelected)
                {

                    m_spr.SurfaceScale = new Vector2(200, 30);
                    m_spr.Position = pos + m_spr.SurfaceScale / 2;

                    m_spr.Draw(gameTime);
                }
                SceneRenderer.DrawString(fonts.menuFont, m_text[i], pos, Color.Black, 1000);
                // Each row starts 30 pixels below the last, matching the per-row share of Height.
                pos += new Vector2(0, 30);
            }
        }
    }
}

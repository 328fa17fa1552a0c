/*
 * A vertical list of options, one 30-unit row each. Every activate press moves the highlight to
 * the next option, cycling, and passes the new index to a callback. The constructor prepares a
 * translucent red square sprite, which Draw stretches behind the current row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Menu.Tools
{
    public class MultiSelection : SelMenuItem
    {
        public delegate void ChangeAction(int index);
        private ChangeAction m_activate;
        private List<string> m_text;
        private int m_iSelected;
        private SpriteInstance m_spr;

        public MultiSelection(List<string> text, ChangeAction activate)
        {
            m_activate = activate;
            m_text = text;
            // The height covers every row, so three options give 90.
            Height = m_text.Count*30;
            m_iSelected = 0;

            m_spr = TextureContainer.GetSprite("images/whitesquare",
                Microsoft.Xna.Framework.Vector2.Zero, -10);
            m_spr.Alpha = 0.2f;
            m_spr.Color = Color.Red;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iSelected++;
                // Wraps to the first option. With three entries, index 2 advances to 3 and is
                // reset to 0 before the callback sees it.
                if (m_iSelected == m_text.Count)
                    m_iSelected = 0;
                m_activate(m_iSelected);
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            for (int i = 0; i < m_text.Count; i++)
            {
                if (i == m_iSelected)
                {
                    m_spr.SurfaceScale = new Vector2(200, 30);
                    // The sprite is offset by half of its 200 by 30 size, so the square sits
                    // centred over this row.
                    m_spr.Position = pos + m_spr.SurfaceScale / 2f;
                    m_spr.Draw(gameTime);
                }
                SceneRenderer.DrawString(fonts.Arial, m_text[i], pos, Color.Black, 1000);
                pos += new Vector2(0, 30);
            }
        }
    }
}

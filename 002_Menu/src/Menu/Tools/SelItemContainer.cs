/*
 * A nestable submenu that holds a list of items. Once entered, it routes up and down navigation, B
 * to leave, and per-frame input to the focused child. While it is not entered, an activate press
 * enters it. A child container's IsInside flag decides whether this level or that child handles
 * navigation, so presses flow down to the deepest entered container. Draw highlights the focused
 * row with a translucent black square and stacks the children vertically.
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
    public class SelItemContainer : SelMenuItem
    {
        private List<SelMenuItem> m_HeldItems;
        private int m_iInnerIndex;
        private SpriteInstance m_spr;

        public SelItemContainer()
        {
            m_HeldItems = new List<SelMenuItem>();
            m_iInnerIndex = 0;
            // Initial height, replaced by the sum of the child heights on the first Draw.
            Height = 20;

            m_spr = TextureContainer.GetSprite("images/whitesquare",
                Microsoft.Xna.Framework.Vector2.Zero, -10);
            m_spr.Color = Color.Black;
            m_spr.Alpha = 0.3f;
        }

        /// <summary>
        /// Gets/sets whether this sub menu is inside right now or not.
        /// Is controlled by the items pressing buttons.
        /// </summary>
        public bool IsInside { get; set; }

        /// <summary>
        /// Adds a menu item to this container.
        /// </summary>
        /// <param name="m"></param>
        public void AddItem(SelMenuItem m)
        {
            m_HeldItems.Add(m);
        }

        public List<SelMenuItem> MenuItems
        {
            get { return m_HeldItems; }
        }

        /// <summary>
        /// Removes the item from the list inside.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveItem(int index)
        {
            // Subtracts the removed item's height so the total stays correct until the next Draw
            // recomputes it.
            Height -= m_HeldItems[index].Height;
            m_HeldItems.RemoveAt(index);
            // Focus on the removed last row moves to the new last row.
            m_iInnerIndex = Math.Min(m_iInnerIndex, Math.Max(0, m_HeldItems.Count - 1));
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (IsInside)
            {
                // Navigation is handled here only when the focused child is not an entered
                // container. Otherwise the child consumes the presses itself.
                if ((!(m_HeldItems[m_iInnerIndex] is SelItemContainer)) ||
                    (!((SelItemContainer)m_HeldItems[m_iInnerIndex]).IsInside))
                {
                    if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                    {
                        m_iInnerIndex++;
                        if (m_iInnerIndex >= m_HeldItems.Count)
                            m_iInnerIndex = m_HeldItems.Count - 1;
                    }
                    else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                    {
                        m_iInnerIndex--;
                        if (m_iInnerIndex < 0)
                            m_iInnerIndex = 0;
                    }
                    if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                    {
                        // Leaving resets focus to the first row for the next entry.
                        m_iInnerIndex = 0;
                        IsInside = false;
                    }
                }
                // The focused child also receives this frame's input, including a frame in which a
                // press just moved focus onto it. After B, that child is the first one.
                m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
            }
            else
            {
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    IsInside = true;
                    // With a single child, entering also forwards the same press to it, so a
                    // one-item submenu acts on the first press.
                    if (m_HeldItems.Count == 1)
                        m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
                }
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            if (IsInside)
            {
                if ((!(m_HeldItems[m_iInnerIndex] is SelItemContainer)) ||
                    (!((SelItemContainer)m_HeldItems[m_iInnerIndex]).IsInside))
                {
                    Vector2 framePos = pos;
                    // Sums the heights of the rows above the focus. Children of height 30 and 90,
                    // with focus on index 2, put the frame 120 below pos.
                    for (int i = 0; i < m_iInnerIndex; i++)
                        framePos += new Vector2(0, m_HeldItems[i].Height);
                    m_spr.SurfaceScale = new Vector2(200, m_HeldItems[m_iInnerIndex].Height);
                    m_spr.Position = framePos + new Vector2(200, m_HeldItems[m_iInnerIndex].Height)/2f;
                    m_spr.Draw(gameTime);
                }
            }

            float height = 0;
            for (int i = 0; i < m_HeldItems.Count; i++)
            {
                height += m_HeldItems[i].Height;
                m_HeldItems[i].Draw(gameTime, pos);
                pos += new Vector2(0, m_HeldItems[i].Height);
            }
            // Recomputed from the children each frame, so a parent container lays out its siblings
            // using the latest totals.
            Height = height;
        }
    }
}

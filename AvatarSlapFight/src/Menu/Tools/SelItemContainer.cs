/*
 * Vertical list of menu items with one focused row; the list can itself be nested inside another
 * list. While entered, it passes each frame's input to the focused child. When the child leaves or
 * raises MoveUp or MoveDown, focus moves to the neighbouring row, and at either end the container
 * raises its own flag so the enclosing list can move past it. Draw stacks the children top to
 * bottom and recomputes Height as their sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    public class SelItemContainer : SelMenuItem
    {
        private List<SelMenuItem> m_HeldItems;
        private int m_iInnerIndex;
        public SelItemContainer()
        {
            m_HeldItems = new List<SelMenuItem>();
            m_iInnerIndex = 0;
            // Height is a placeholder until the first Draw replaces it with the children's summed
            // height.
            Height = 20.0f;
        }

        public void AddItem(SelMenuItem m)
        {
            m_HeldItems.Add(m);
        }

        public List<SelMenuItem> MenuItems
        {
            get { return m_HeldItems; }
        }

        public void RemoveItem(int index)
        {
            // The removed row's height is subtracted before the row is dropped. An index out of
            // range throws from the list.
            Height -= m_HeldItems[index].Height;
            m_HeldItems.RemoveAt(index);
            // Focus on the removed last row moves to the new last row.
            m_iInnerIndex = Math.Min(m_iInnerIndex, Math.Max(0, m_HeldItems.Count - 1));
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The container needs at least one item, because indexing the focused row of an empty
            // list throws.
            if (IsInside)
            {
                // The focused child is marked as entered every frame before its input runs, so a
                // row becomes active as soon as focus moves onto it.
                m_HeldItems[m_iInnerIndex].IsInside = true;
                m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
                if (!m_HeldItems[m_iInnerIndex].IsInside || m_HeldItems[m_iInnerIndex].MoveDown
                    || m_HeldItems[m_iInnerIndex].MoveUp)
                {
                    if ((ControlManager.PressedDown(ControlManager.ActiveMenuIndex)) || (m_HeldItems[m_iInnerIndex].MoveDown))
                    {
                        m_HeldItems[m_iInnerIndex].MoveDown = false;
                        m_HeldItems[m_iInnerIndex].IsInside = false;

                        m_iInnerIndex++;
                        // Moving past the last row keeps focus there and hands the move to the
                        // parent. For example, with 3 rows and focus at 2, a down press gives 3,
                        // which is clamped back to 2, and MoveDown is set.
                        if (m_iInnerIndex >= m_HeldItems.Count)
                        {
                            m_iInnerIndex = m_HeldItems.Count - 1;
                            MoveDown = true;
                        }
                    }
                    else if ((ControlManager.PressedUp(ControlManager.ActiveMenuIndex)) || (m_HeldItems[m_iInnerIndex].MoveUp))
                    {
                        m_HeldItems[m_iInnerIndex].MoveUp = false;
                        m_HeldItems[m_iInnerIndex].IsInside = false;
                        m_iInnerIndex--;
                        if (m_iInnerIndex < 0)
                        {
                            m_iInnerIndex = 0;
                            MoveUp = true;
                        }
                    }
                }
                // B leaves the container and resets focus to its first row. With a nested
                // container in focus the press is that container's, so only the innermost leaves.
                else if (!(m_HeldItems[m_iInnerIndex] is SelItemContainer) && ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    m_iInnerIndex = 0;
                    IsInside = false;
                }
            }
            else
            {
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    IsInside = true;
                    // With a single row, the same activate press is also handled by that row in
                    // this frame.
                    if (m_HeldItems.Count == 1)
                    {
                        m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
                    }
                }
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            float height = 0.0f;
            for (int i = 0; i < m_HeldItems.Count; i++)
            {
                height += m_HeldItems[i].Height;
                m_HeldItems[i].Draw(gameTime, pos);
                pos = pos + new Vector2(0, m_HeldItems[i].Height);
            }
            Height = height;
        }
    }
}

/*
 * Keeps an ordered list of menu items over one background sprite. SetRenderScale sizes the
 * background from the items, HandleInput passes input to every item in list order, and Draw paints
 * the background and then stacks the items top to bottom in that same order.
 */
using System.Collections.Generic;

using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Menu
{
    public class MenuContainer
    {

        List<MenuItem> m_menuItems;

        SpriteInstance m_spr;

        

        public MenuContainer()
        {
            m_spr = TextureContainer.GetSprite("images/menuBg", new Vector2(-300, -300), 100);
            m_spr.FlatColor = true;
            m_menuItems = new List<MenuItem>();
        }

        public void AddItem(MenuItem item)
        {
            m_menuItems.Add(item);
        }

        public void SetRenderScale()
        {
            // Width is the widest item and height is the sum of all heights: items of (100,20) and
            // (150,30) give (150,50).
            Vector2 scale = new Vector2();
            for (int i = 0; i < m_menuItems.Count; ++i )
            {
                if (scale.X < m_menuItems[i].Size.X)
                {
                    scale.X = m_menuItems[i].Size.X;
                }
                scale.Y += m_menuItems[i].Size.Y;
            }

            // With (150,50) the surface becomes (220,50) and the sprite moves down 25. Each call
            // moves it down again, so it runs once, after the last AddItem.
            m_spr.SurfaceScale = scale + new Vector2(70, 0);
            m_spr.Position += new Vector2(0, m_spr.SurfaceScale.Y/2);
          
        }

        
        public void HandleInput(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; ++i)
            {
                m_menuItems[i].HandleInput(gameTime);
            }
        }

        public void Draw(TimeTracker gameTime)
        {          
            m_spr.Draw(gameTime);
            // Starts half the surface up and left of the sprite position, plus 30 to the right:
            // position (-300,-275) with surface (220,50) gives (-380,-300).
            Vector2 v = m_spr.Position - m_spr.SurfaceScale / 2 + new Vector2(30, 0);
            for (int i = 0; i < m_menuItems.Count; ++i)
            {
                m_menuItems[i].Draw(v, gameTime);
                v.Y += m_menuItems[i].Size.Y;
            }
        }
    }
}

/*
 * Holds an ordered list of menu items drawn over a background sprite. Input and draw calls are
 * forwarded to each item in the order the items were added.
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
        public MenuContainer() {
            // The background sprite is placed at (-300,-300); only SetRenderScale sets its size
            // and colour.
            m_spr = TextureContainer.GetSprite("images/whitesquare", new Vector2(-300,-300), 100);


            m_menuItems = new List<MenuItem>();
        }
        public void AddItem(MenuItem item) {
            m_menuItems.Add(item);
        }

        public void SetRenderScale() {
            Vector2 temp;
            temp = new Vector2();
            for (int i = 0; i < m_menuItems.Count; i++) {
                if(temp.X < m_menuItems[i].Size.X)
                    temp.X = m_menuItems[i].Size.X;
                temp.Y += m_menuItems[i].Size.Y;
            }
            // Whatever was measured above, the background ends up at a fixed 200 by 200 and tinted
            // red.
            temp = new Vector2(200,200);
            m_spr.SurfaceScale = temp;
            m_spr.Color = Color.Red;
        }
        public void HandleInput(TimeTracker gameTime) {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].HandleInput(gameTime);
            }

        }
        public void Draw(TimeTracker gameTime) {
            // The background is drawn before the items so they appear on top of it.
            m_spr.Draw(gameTime);
            for(int i = 0; i < m_menuItems.Count; i++){
                m_menuItems[i].Draw();
            }
        }

    }
}

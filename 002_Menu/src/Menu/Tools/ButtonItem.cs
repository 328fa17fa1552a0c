/*
 * A single-row menu entry that draws its text label and calls the stored callback whenever an
 * activate press is reported for the active menu controller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Menu.Tools
{
    public class ButtonItem : SelMenuItem
    {
        public delegate void ButtonAction();
        private ButtonAction m_activate;
        private string m_text;

        /// <summary>
        /// Button item. You can press A on this, and the associates action gets
        /// invoked.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="activate"></param>
        public ButtonItem(string text, ButtonAction activate)
        {
            m_activate = activate;
            m_text = text;
            // Fixed row height. A containing SelItemContainer stacks items by these heights.
            Height = 30;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                // Invoked on every frame the press is reported, so the delegate must be non-null.
                m_activate();
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            SceneRenderer.DrawString(fonts.Arial, m_text, pos, Color.Black, 1000);
        }
    }
}

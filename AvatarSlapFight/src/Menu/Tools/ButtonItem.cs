#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
#endregion

namespace Menu.Tools
{
    /// <summary>
    /// A menu item mean for text that will activated a specified method when ever its activated. You can activatet his menu item by pressning up or down and then space or enter
    /// </summary>
    public class ButtonItem : SelMenuItem
    {
        /// <summary>
        /// The callback has no arguments; the item does not pass itself or any state.
        /// </summary>
        public delegate void ButtonAction();

        private ButtonAction m_activate;
        private string m_text;
        private SpriteInstance m_spr;

        public ButtonItem(string text, ButtonAction activate)
        {
            this.m_activate = activate;
            this.m_text = text;
            this.Height = 30;
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10);
            m_spr.Color = Color.Black;
            m_spr.Alpha = .3f;
        }

        /// <summary>
        /// Activate the selected item
        /// </summary>
        /// <param name="gameTime"></param>
        public override void HandleInput(TimeTracker gameTime)
        {
            // Activation is checked before movement, so one frame can run the action and also set
            // a move flag.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_activate();
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                // MoveDown and MoveUp ask the owning menu to change focus; this item does not move
                // itself.
                MoveDown = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                MoveUp = true;
            }
        }


        /// <summary>
        /// Draw the text
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pos"></param>
        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            // The highlight is 200 wide and Height tall. Its position is the centre, which is why
            // half the size is added to the text origin.
            if (IsInside)
            {
                m_spr.SurfaceScale = new Vector2(200, Height);
                m_spr.Position = pos + new Vector2(200,Height) / 2;
                m_spr.Draw(gameTime);
            }
            SceneRenderer.DrawString(fonts.menuFont, m_text, pos, Color.Black, 1000);
        }
    }
}

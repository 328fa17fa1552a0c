/*
 * Holds a float between a minimum and a maximum that changes while left or right is held, calling
 * the change delegate with the new value on each frame it moves. The step scales with hold
 * strength and frame time and is then clamped to the range. Up and down only set MoveUp or
 * MoveDown so the menu can move focus on. Draw shows the label and, 200 pixels to its right, the
 * current value.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
#endregion

namespace Menu.Tools
{
    /// <summary>
    /// A menu item holding a value between a minimum and a maximum. Holding left or right changes the value and calls the change method with it
    /// </summary>
    public class SliderItem : SelMenuItem
    {
        public delegate void ChangeAction(float val);

        private ChangeAction m_activate;
        private string m_text;
        private float m_fMinVal, m_fMaxVal, m_fCurPos,m_fChangeSpeed;
        private SpriteInstance m_spr;

        public SliderItem(string text, ChangeAction activate,float minVal, float maxVal, float changeSpeed, float startPos)
        {
            this.m_activate = activate;
            this.m_text = text;
            this.m_fMinVal = minVal;
            this.m_fMaxVal = maxVal;
            this.m_fChangeSpeed = changeSpeed;
            // The start value is stored as given; it is only clamped once it is first moved.
            this.m_fCurPos = startPos;

            this.Height = 30;
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10);
            m_spr.Color = Color.Black;
            m_spr.Alpha = .3f;
        }

        /// <summary>
        /// Change the value with left or right, leave the item with up or down
        /// </summary>
        /// <param name="gameTime"></param>
        public override void HandleInput(TimeTracker gameTime)
        {
            // A hold reading of 0.3 or less is ignored, and left wins when both sides pass it.
            if (ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                // The step is speed times frame fraction times hold strength, so speed 10,
                // fraction 0.05 and hold 0.8 lower the value by 0.4.
                m_fCurPos -= m_fChangeSpeed * gameTime.FractionOfSecond* ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex);
                if (m_fCurPos < m_fMinVal)
                {
                    m_fCurPos = m_fMinVal;
                }
                // The delegate is called on every frame the direction is held, even when the value
                // is already pinned at a limit.
                m_activate(m_fCurPos);
            }
            else if (ControlManager.HoldingRight(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                m_fCurPos += m_fChangeSpeed * gameTime.FractionOfSecond* ControlManager.HoldingRight(ControlManager.ActiveMenuIndex);
                if (m_fCurPos > m_fMaxVal)
                {
                    m_fCurPos = m_fMaxVal;
                }
                m_activate(m_fCurPos);
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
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
            if (IsInside)
            {
                m_spr.SurfaceScale = new Vector2(200, Height);
                // The highlight is 200 wide and as tall as the item, centered by offsetting half
                // its size from the row's top-left position.
                m_spr.Position = pos + new Vector2(200, Height) / 2;
                m_spr.Draw(gameTime);
            }
            SceneRenderer.DrawString(fonts.menuFont, m_text, pos, Color.Black, 1000);
            SceneRenderer.DrawString(fonts.menuFont, m_fCurPos.ToString(), pos+new Vector2(200,0), Color.Black, 1000);
        }
    }
}

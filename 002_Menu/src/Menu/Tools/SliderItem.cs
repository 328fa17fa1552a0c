/*
 * A labelled numeric value that moves down or up while left or right is held with a strength above
 * 0.3. The value is clamped to a minimum and maximum, and each change is reported to a callback.
 * Draw shows the label and, 200 units to its right, the current value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Menu.Tools
{
    public class SliderItem : SelMenuItem
    {
        public delegate void ChangeAction(float val);
        private ChangeAction m_activate;
        private string m_text;
        private float m_fMinVal, m_fMaxVal;
        private float m_fChangeSpeed;

        private float m_fCurPos;

        public SliderItem(string text, ChangeAction activate, float minVal, float maxVal,
            float changeSpeed, float startPos)
        {
            m_activate = activate;
            m_text = text;
            m_fMinVal = minVal;
            m_fMaxVal = maxVal;
            m_fChangeSpeed = changeSpeed;
            m_fCurPos = startPos;

            Height = 30;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Left takes priority when both directions exceed the threshold.
            if (ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                // The step scales with speed, frame fraction and hold strength. Speed 10,
                // FractionOfSecond 0.016 and strength 1 lower the value by 0.16.
                m_fCurPos -= m_fChangeSpeed*gameTime.FractionOfSecond*ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex);
                if (m_fCurPos < m_fMinVal)
                    m_fCurPos = m_fMinVal;
                // Called on every frame the hold passes the threshold, even when clamping leaves
                // the value unchanged.
                m_activate(m_fCurPos);
            }
            else if (ControlManager.HoldingRight(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                m_fCurPos += m_fChangeSpeed*gameTime.FractionOfSecond*ControlManager.HoldingRight(ControlManager.ActiveMenuIndex);
                if (m_fCurPos > m_fMaxVal)
                    m_fCurPos = m_fMaxVal;
                m_activate(m_fCurPos);
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            SceneRenderer.DrawString(fonts.Arial, m_text, pos, Color.Black, 1000);
            SceneRenderer.DrawString(fonts.Arial, m_fCurPos.ToString(),
                pos + new Vector2(200, 0), Color.Black, 1000);
        }
    }
}

/*
 * Two menu rows that turn gamepad sticks into live edits of an object through PlayerTools: one
 * rotates and one scales. Each row draws the left-stick button icon with a label. On every input
 * pass it reads the left stick's X and Y and the right stick's Y from the active menu controller,
 * multiplies them by the frame time and a fixed rate, and passes the three amounts to the matching
 * PlayerTools method.
 */
using System;
using Microsoft.Xna.Framework;
using Renderer;

namespace Menu.Tools
{
    public class ManualRotate : MenuItem
    {
        public ManualRotate(Screens.PlayerTools playerTools)
        {
            m_spr = AvatarSlapFight.ButtonManager.GetButton(AvatarSlapFight.BUTTON_TYPES.LS);
            m_text = "Rotate";
            m_PlayerTools = playerTools;
            m_size = new Vector2(300f, 35f);
        }

        Screens.PlayerTools m_PlayerTools;
        
        Renderer.SpriteInstance m_spr;
        string m_text;

        public override void Draw(Vector2 pos, Renderer.TimeTracker gameTime)
        {
            if (m_spr != null)
            {
                // The icon's centre is placed half a row down, and the label starts half an icon
                // width to the right of pos, so the text sits beside the icon. Nothing is drawn if
                // no sprite was found.
                m_spr.Position = pos + new Vector2(0, Size.Y / 2f);
                m_spr.Draw(gameTime);
                SceneRenderer.DrawString(fonts.TextBox, m_text, pos + new Vector2(m_spr.SurfaceScale.X / 2f, 0), Color.Black, 1000f);
            }
        }

        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            // Each axis has a 0.3 dead zone, so slight stick drift does not rotate anything. For
            // example, an X of 0.2 becomes 0, while 0.8 passes through unchanged.
            float x = ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X;
            if (System.Math.Abs(x) < 0.3f)
            {
                x = 0.0f;
            }

            float y = ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y;
            if (System.Math.Abs(y) < 0.3f)
            {
                y = 0.0f;
            }

            float z = ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y;
            if (System.Math.Abs(z) < 0.3f)
            {
                z = 0.0f;
            }

            // The rate is 2 per second times the stick value. At a frame time of 1/60, a full
            // deflection of 1.0 gives about 0.033 for that frame.
            m_PlayerTools.ManualRotate(2.0f * gameTime.FractionOfSecond * x, 2.0f * gameTime.FractionOfSecond * y, 2.0f * gameTime.FractionOfSecond * z);
        }
    }

    public class ManualScale : MenuItem
    {
        public ManualScale(Screens.PlayerTools playerTools)
        {
            m_spr = AvatarSlapFight.ButtonManager.GetButton(AvatarSlapFight.BUTTON_TYPES.LS);
            m_text = "Scale";
            m_PlayerTools = playerTools;
            m_size = new Vector2(300f, 35f);
        }

        Screens.PlayerTools m_PlayerTools;

        Renderer.SpriteInstance m_spr;
        string m_text;

        public override void Draw(Vector2 pos, Renderer.TimeTracker gameTime)
        {
            if (m_spr != null)
            {
                m_spr.Position = pos + new Vector2(0, Size.Y / 2f);
                m_spr.Draw(gameTime);
                SceneRenderer.DrawString(fonts.TextBox, m_text, pos + new Vector2(m_spr.SurfaceScale.X / 2f, 0), Color.Black, 1000f);
            }
        }
        
        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            // Scaling uses a rate of 5 per second and, unlike rotation, applies no dead zone. Any
            // stick offset scales the object at once.
            m_PlayerTools.ManualScale(5.0f * gameTime.FractionOfSecond * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X,
                                              5.0f * gameTime.FractionOfSecond * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y,
                                              5.0f * gameTime.FractionOfSecond * ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
        }
    }
}

/*
 * Defines the row types that list screens stack vertically. Each row has an action run on
 * activation, a highlighted flag and a Size that screens use to space rows. A text row grows
 * toward full scale while highlighted. A server row shows a session's host, its player count and a
 * square colored by round-trip time. An image row draws a sprite with lines of text beside it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    /// <summary>
    /// The screen sets IsActivated and invokes ActivationAction. Each subclass decides how it draws
    /// and sizes itself.
    /// </summary>
    public abstract class MenuSelectionItem
    {
        public MenuAction ActivationAction { get; set; }

        public abstract void Draw(TimeTracker gameTime, Vector2 pos);

        public abstract void Update(TimeTracker gameTime);

        public bool IsActivated { get; set; }

        public Vector2 Size { get; set; }
    }

    /// <summary>
    /// make text bigger
    /// </summary>
    public class BasicTextMenuItem : MenuSelectionItem
    {
        public BasicTextMenuItem(string s, MenuAction a)
        {
            this.ActivationAction = a;
            m_text = s;
            m_scale = 0.6f;
            // Size follows the current scale, so the row's spacing changes as the text grows or
            // shrinks.
            this.Size = m_scale * SceneRenderer.GetStringWidth(fonts.Arial, m_text);
        }

        string m_text;

        float m_scale;

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            SceneRenderer.DrawStringCentered(fonts.Arial, m_text, pos, Color.Black, new Vector2(m_scale, m_scale), 1000f);
        }

        public override void Update(TimeTracker gameTime)
        {
            // The scale moves 3 per second between 0.6 and 1.0, so a full grow or shrink takes
            // about 0.13 seconds, and it is clamped at both ends. Size is recomputed only while
            // the scale is changing.
            if (this.IsActivated && m_scale < 1.0f)
            {
                m_scale += gameTime.FractionOfSecond * 3.0f;
                if (m_scale > 1.0f)
                {
                    m_scale = 1.0f;
                }
                this.Size = m_scale * SceneRenderer.GetStringWidth(fonts.Arial, m_text);
            }
            else if (!this.IsActivated && m_scale > 0.6f)
            {
                m_scale -= gameTime.FractionOfSecond * 3.0f;
                if (m_scale < 0.6f)
                {
                    m_scale = 0.6f;
                }
                this.Size = m_scale * SceneRenderer.GetStringWidth(fonts.Arial, m_text);
            }
        }
    }

    public class ServerSelectionItem : MenuSelectionItem
    {
        public ServerSelectionItem(Microsoft.Xna.Framework.Net.AvailableNetworkSession session, MenuAction a)
        {
            this.ActivationAction = a;
            m_session = session;
            hostName = m_session.HostGamertag;
            // Shows current players over total capacity: 2 players with 6 open public slots gives
            // "2/8".
            playerCount = m_session.CurrentGamerCount + "/" + (m_session.CurrentGamerCount + m_session.OpenPublicGamerSlots);
            m_spr = TextureContainer.GetSprite("images/whitesquare", default(Vector2), 1000f);
            m_spr.WidthScale = 50.0f;
            // The square stays gray until quality-of-service data is available.
            m_spr.Color = Color.Gray;
            this.Size = new Vector2(900f, 60.0f);
        }

        Microsoft.Xna.Framework.Net.AvailableNetworkSession m_session;
        string hostName;
        string playerCount;
        SpriteInstance m_spr;

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            Color tColor = Color.Black;
            if (this.IsActivated)
            {
                tColor = Color.Lime;
            }
            SceneRenderer.DrawString(fonts.Arial, hostName, pos - new Vector2(300f, 0), tColor, 1000f);
            m_spr.Position = pos + new Vector2(200f, 0);
            SceneRenderer.DrawString(fonts.Arial, playerCount, pos + new Vector2(100f, 0), tColor, 1000f);

            m_spr.Position = pos + new Vector2(200f, 0);
            m_spr.Draw(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            if (m_session.QualityOfService.IsAvailable)
            {
                Vector3 CHEAP = Color.Red.ToVector3();
                Vector3 EXPENSIVE = Color.Lime.ToVector3();
                // Round-trip time is built from only its seconds and milliseconds parts and
                // divided by 500, then capped at 1. 0 ms gives pure Lime, 250 ms an even mix of
                // Lime and Red, and 500 ms or more pure Red.
                float percentageExpensive = System.Math.Min(1f, (m_session.QualityOfService.AverageRoundtripTime.Milliseconds + m_session.QualityOfService.AverageRoundtripTime.Seconds * 1000f) / 500f);

                if (percentageExpensive < 0)
                {
                    m_spr.Color = Color.Gray;
                    return;
                }

                m_spr.Color = new Color(CHEAP * percentageExpensive + EXPENSIVE * (1.0f - percentageExpensive));
            }
        }
    }

    public class ImageDescriptionItem : MenuSelectionItem
    {
        public ImageDescriptionItem(SpriteInstance spr, List<string> text, MenuAction a)
        {
            ActivationAction = a;
            m_spr = spr;
            m_text = text;
            // The row is 40 units taller than the sprite, which leaves a gap between stacked rows.
            Size = new Vector2(900f, m_spr.SurfaceScale.Y + 40f);
        }

        SpriteInstance m_spr;
        List<string> m_text;

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            m_spr.Position = pos + new Vector2(-200f, 0);
            m_spr.Draw(gameTime);
            Color tColor = Color.Black;
            if (this.IsActivated)
            {
                tColor = Color.Lime;
            }
            for (int i = 0; i < m_text.Count; i++) {
                // Lines start 50 units to the right of the sprite's edge and step down by the
                // sprite height divided by the line count, plus 1. With a height of 100 and two
                // lines, they sit at -30 and 21 from the sprite's centre.
                Vector2 textPos = m_spr.Position + new Vector2(m_spr.SurfaceScale.X / 2f + 50f, 20 + i * (m_spr.SurfaceScale.Y / m_text.Count + 1f) - m_spr.SurfaceScale.Y / 2f);
                SceneRenderer.DrawString(fonts.Arial, m_text[i], textPos, tColor, 1000f);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
        }
    }
}

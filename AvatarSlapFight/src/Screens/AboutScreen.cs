/*
 * Shows a fixed list of credit lines stacked down the screen relative to the camera, and pops
 * itself off the screen stack when the active menu controller presses activate, start, back or B.
 * Update does nothing; the only state is the line list filled in the constructor.
 */
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    public class AboutScreen : Screen
    {
        /// <summary>
        /// Draw order follows list order, and each entry's index sets its vertical offset, so an
        /// empty entry leaves a blank row.
        /// </summary>
        List<string> m_text;
        public AboutScreen() : base(false, false, false)
        {
            m_text = new List<string>();
            m_text.Add("Design and Development");
            m_text.Add("Alex Rowan");
            m_text.Add("");
            m_text.Add("Music by");
            m_text.Add("Sam Ortega");
            m_text.Add("www.music-credits.example");
            m_text.Add("Licensed under Creative Commons \"Attribution 3.0\"");
            m_text.Add("creativecommons.org/licenses/by/3.0/");
        }

        public override void Draw(TimeTracker gameTime)
        {
            for (int i = 0; i < m_text.Count; i++)
                SceneRenderer.DrawStringCentered(fonts.Outlined, m_text[i],
                SceneRenderer.GetCameraPosition() + new Vector2(0, -200 + i * 50), Color.Black, 1000);

        }

        public override void Update(TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Only the controller at ActiveMenuIndex is checked, and any one of the four presses
            // closes the screen.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex) ||
                ControlManager.PressedStart(ControlManager.ActiveMenuIndex) ||
                ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) ||
                ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                ScreenStorage.PopScreen("");
            }
        }
    }
}

/*
 * Menu tool that, each frame, passes the active controller's left stick X and Y to the screen's
 * ManualScale, each scaled by the frame's fraction of a second.
 */
using Menu;
using Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    public class ManualScale : MenuItem
    {
        public ManualScale(
            GameScreen screen)
            : base(screen)
        {

        }

        public override void HandleInput(TimeTracker gameTime)
        {

             m_screen.ManualScale(gameTime.FractionOfSecond * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X,gameTime.FractionOfSecond * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);


        }
    }
}

/*
 * Title screen shown before the menus. It draws one randomly chosen full-screen background with a
 * "Press A to Begin" prompt. On the first input from any controller, it makes that controller the
 * active menu controller and builds the start menu with an avatar handler for it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Renderer;

namespace Screens
{
    public class PressStartScreen : Screen
    {
        AvatarSlapFight.World m_sim;
        SpriteInstance m_bg;
        public PressStartScreen(AvatarSlapFight.World sim)
            : base(false, false, false)
        {
            m_sim = sim;

            List<int> backgroundNums = new List<int>();
            backgroundNums.Add(0);
            backgroundNums.Add(1);
            backgroundNums.Add(8);
            backgroundNums.Add(5);
            backgroundNums.Add(2);
            backgroundNums.Add(3);
            backgroundNums.Add(7);
            backgroundNums.Add(9);
            backgroundNums.Add(10);
            backgroundNums.Add(11);
            backgroundNums.Add(12);

            // The texture suffix is the chosen list entry plus one, so picking the entry 8 loads
            // "images/menuscreen/menuscreen9".
            m_bg = TextureContainer.GetSprite("images/menuscreen/menuscreen" + (backgroundNums[RandomGen.GetRandInt(0, backgroundNums.Count)] + 1), minLayer: 1);
            m_bg.FlatColor = true;
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim();
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.Nevis72, "Press A to Begin", Vector2.Zero, Color.White, new Vector2(.8f, .8f), 10);
            // A black copy offset by (10, 10) on layer 9, beneath the white text on layer 10,
            // gives the prompt a shadow.
            SceneRenderer.DrawStringCentered(fonts.Nevis72, "Press A to Begin", new Vector2(10, 10), Color.Black, new Vector2(.8f, .8f), 9);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // A negative result means no controller gave input this frame. Otherwise the returned
            // index becomes the controller all later menus read from.
            if (ControlManager.DetectInput() >= 0)
            {
                ControlManager.ActiveMenuIndex = ControlManager.DetectInput();
                new GameStartMenu(m_sim, new Avatar.AvatarHandler(ControlManager.ActiveMenuIndex));
            }
        }

        public override void Update(TimeTracker gameTime)
        {
        }

    }
}

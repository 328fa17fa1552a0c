using System;
using System.IO;
using BEPUphysicsDrawer.Lines;
using BEPUphysicsDrawer.Models;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;

namespace AvatarSlapFight
{
    /// <summary>
    /// The game: owns the window, the camera, the physics world and the debug drawers, and drives
    /// the screen stack, the controls and the scene renderer each frame.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager m_graphics;
        World m_world;

        public Camera Camera;
        public ModelDrawer ModelDrawer;
        public LineDrawer ConstraintDrawer;

        public Game1()
        {
            m_graphics = new GraphicsDeviceManager(this);
            m_graphics.PreferredBackBufferWidth = 1280;
            m_graphics.PreferredBackBufferHeight = 720;
            // Levels and content are read relative to the game's own folder, as on the console.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        /// <summary>
        /// True while the game runs as a trial: later levels are locked and Purchase is offered.
        /// </summary>
        public bool IsTrial
        {
            get { return Guide.IsTrialMode; }
        }

        public void ShowPurchaseScreen(int controllerIndex)
        {
            Guide.ShowMarketplace((PlayerIndex)Math.Max(controllerIndex, 0));
        }

        public void CheckSignIn()
        {
            if (Gamer.SignedInGamers.Count == 0)
                Guide.ShowSignIn(1, false);
        }

        protected override void LoadContent()
        {
            SceneRenderer.Initialize(GraphicsDevice);
            Camera = new Camera(new Vector3(0, 5, 25), 10, 0, 0,
                Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, .1f, 10000));
            ModelDrawer = new ModelDrawer();
            ConstraintDrawer = new LineDrawer();
            m_world = new World(this);
            SaveManager.InitLoad();

            // "editor" and "network" open the front screens that nothing else constructs.
            string[] args = Environment.GetCommandLineArgs();
            string start = args.Length > 1 ? args[1] : "";
            if (start == "editor")
                new StartMenu(m_world);
            else if (start == "network")
                new MenuScreen(m_world);
            else
                new PressStartScreen(m_world);
        }

        protected override void Update(GameTime gameTime)
        {
            GamePadState[] pads = new GamePadState[4];
            for (int i = 0; i < pads.Length; i++)
                pads[i] = GamePad.GetState((PlayerIndex)i);
            Frame(gameTime, Keyboard.GetState(), pads);
            base.Update(gameTime);
        }

        /// <summary>
        /// One frame of input and update of the top screen, from the given keyboard and pad states.
        /// </summary>
        public void Frame(GameTime gameTime, KeyboardState keyboard, GamePadState[] pads)
        {
            TimeTracker time = new TimeTracker(gameTime);
            ControlManager.Update(keyboard, pads);
            ScreenStorage.HandleInput(time);
            ScreenStorage.Update(time);
            if (ScreenStorage.Count == 0)
                Exit();
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(SceneRenderer.SkyColor);
            ScreenStorage.Draw(new TimeTracker(gameTime));
            SceneRenderer.Render();
            base.Draw(gameTime);
        }
    }
}

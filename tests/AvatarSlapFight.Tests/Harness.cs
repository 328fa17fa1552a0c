using System;
using System.Collections.Generic;
using System.Reflection;
using AvatarSlapFight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Xunit;

namespace AvatarSlapFight.Tests
{
    /// <summary>
    /// One game for all tests, started the way Program starts it (one frame run), with a world of its own for the screens
    /// a test opens. Its saves go to a fresh folder.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public Game1 Game { get; private set; }

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateTempSubdirectory("asf").FullName);
            Game = new Game1();
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Drives the game a frame at a time with fed keyboard input (the keys of README's map).
    /// </summary>
    public static class Play
    {
        static readonly GameTime s_time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        public static void Frame(Game1 game, params Keys[] keys)
        {
            game.Frame(s_time, new KeyboardState(keys), new GamePadState[0]);
            ScreenStorage.Draw(new TimeTracker(s_time));
            SceneRenderer.Render();
        }

        /// <summary>Presses and releases the keys, one frame each.</summary>
        public static void Press(Game1 game, params Keys[] keys)
        {
            Frame(game, keys);
            Frame(game);
        }

        public static void Frames(Game1 game, int count)
        {
            for (int i = 0; i < count; i++)
                Frame(game);
        }

        /// <summary>The screen on top of the stack (the one that takes input).</summary>
        public static Screen Top
        {
            get
            {
                var screens = (List<Screen>)typeof(ScreenStorage).GetField("m_screens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return screens.Count > 0 ? screens[screens.Count - 1] : null;
            }
        }

        /// <summary>A clean screen stack with pad 0 driving the menus.</summary>
        public static void Reset(Game1 game)
        {
            ScreenStorage.Clear();
            ControlManager.ActiveMenuIndex = 0;
            Frame(game);
        }
    }
}

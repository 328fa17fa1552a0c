/*
 * Drives the level editor through its menus with fed key presses on the one shared game, then
 * checks scene contents, saves, settings and the joint options screen, reading private state
 * through reflection where nothing public shows it. Each test starts from a cleared screen stack,
 * opens its first menu just by constructing it (the tests rely on construction putting it on the
 * stack), and presses keys that the top screen handles. ShapeCount serialises a scene and reads
 * back one integer, so shape counts are checked through the game's own save path. Saves and
 * settings persist across tests in the collection, so the settings test restores what it changes.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AvatarSlapFight;
using BEPUphysics.Entities.Prefabs;
using Controllers;
using Menu;
using Microsoft.Xna.Framework;
using K = Microsoft.Xna.Framework.Input.Keys;
using Renderer;
using Screens;
using Xunit;

namespace AvatarSlapFight.Tests
{
    /// <summary>
    /// The editor chain as a player runs it (game started with "editor"), with fed keys.
    /// </summary>
    [Collection("game")]
    public class EditorTests
    {
        readonly Game1 m_game;
        readonly World m_world;

        public EditorTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            // The world is read from Game1's private field so that the menus opened here use the
            // same world the running game updates and draws.
            m_world = (World)typeof(Game1).GetField("m_world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_game);
            // Clears whatever screens an earlier test left, so only this test's screens take the
            // fed input.
            Play.Reset(m_game);
        }

        static Screen Top
        {
            get
            {
                // Reads ScreenStorage's private static list, whose last item is the screen on top;
                // on an empty stack this indexer throws rather than returning null as Play.Top
                // does.
                var list = (List<Screen>)typeof(ScreenStorage).GetField("m_screens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return list[list.Count - 1];
            }
        }

        /// <summary>
        /// Saves the scene to memory and reads the 32-bit integer at byte offset 4, skipping the
        /// first four bytes; the tests treat it as the shape count, e.g. 0 on a new scene and 1
        /// after one block is created.
        /// </summary>
        static int ShapeCount(SceneComponents scene)
        {
            MemoryStream m = new MemoryStream();
            scene.SaveData(new BinaryWriter(m));
            return System.BitConverter.ToInt32(m.ToArray(), 4);
        }

        /// <summary>
        /// Each key takes a press frame and a release frame, so every entry reaches the menu as a
        /// fresh press; K.None just gives two idle frames.
        /// </summary>
        void Keys(params K[] keys)
        {
            foreach (K k in keys)
                Play.Press(m_game, k);
        }

        /// <summary>StartMenu New Scene, then ServerOptionScreen Local Scene Edit.</summary>
        GameScreen NewScene()
        {
            new StartMenu(m_world);
            // Down moves to the second StartMenu entry and Space opens it; the second Space is
            // taken by the ServerOptionScreen that appears.
            Keys(K.Down, K.Space, K.Space);
            // The cast throws if anything other than a GameScreen ended up on top, which fails the
            // calling test early.
            return (GameScreen)Top;
        }

        [Fact]
        public void SamplesListTheShippedLevelsAndOpenOne()
        {
            new StartMenu(m_world);
            // Two Downs reach the third StartMenu entry, which the next line expects to be a
            // LoadScreen listing the sample levels.
            Keys(K.Down, K.Down, K.Space);
            Assert.IsType<LoadScreen>(Top);
            // Down then Space picks the second entry in the level list, which is why the file
            // checked below is levels/Lev2.
            Keys(K.Down, K.Space);
            GameScreen game = Assert.IsType<GameScreen>(Top);
            // A scene opened from the list starts in editing, not in play.
            Assert.False(game.IsPlaying);
            Assert.Equal("levels/Lev2", GameStartMenu.LastFileLoaded);
            Assert.True(ShapeCount(game.Scene) > 0);
        }

        [Fact]
        public void CreateScaleFreezeDeleteAndLook()
        {
            GameScreen game = NewScene();
            float yaw = m_game.Camera.Yaw;
            // Holding L for 20 frames must turn the camera, so its yaw is compared before and
            // after.
            for (int i = 0; i < 20; i++)
                Play.Frame(m_game, K.L);
            Assert.NotEqual(yaw, m_game.Camera.Yaw);

            Keys(K.Space);
            Assert.Equal(1, ShapeCount(game.Scene));
            // E is pressed alone first and then held together with W for 20 frames; K.None then
            // releases everything before X deletes the block, taking the count back to 0.
            Play.Frame(m_game, K.E);
            for (int i = 0; i < 20; i++)
                Play.Frame(m_game, K.E, K.W);
            Keys(K.None, K.X);
            Assert.Equal(0, ShapeCount(game.Scene));

            // Change Tool while the trigger holds scale mode, then back to Create: the next block
            // is held in the holding menu, not in scale mode.
            Keys(K.Space);
            Play.Frame(m_game, K.E);
            Play.Frame(m_game, K.E, K.Right);
            Keys(K.None, K.Left);
            Play.Frame(m_game, K.Space);
            // m_bScaleMode is private to PlayerTools, so it is read by reflection; it must be
            // false after the tool was changed while E was still held.
            Assert.False((bool)typeof(PlayerTools).GetField("m_bScaleMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.PlayerTools));
            // Idle frames after the check still run update and draw with the newly held block.
            Play.Frames(m_game, 40);
        }

        [Fact]
        public void RestartReopensTheSceneItWasStartedFrom()
        {
            new StartMenu(m_world);
            // Same path as the samples test: the LoadScreen opens and the last Space opens the
            // first level listed.
            Keys(K.Down, K.Down, K.Space, K.Space);
            int shapes = ShapeCount(((GameScreen)Top).Scene);
            // Escape pauses, and Down then Space picks the second pause entry, Restart; an equal
            // shape count shows the same file was read again.
            Keys(K.Escape, K.Down, K.Space);
            Assert.Equal(shapes, ShapeCount(((GameScreen)Top).Scene));

            GameScreen fresh = NewScene();
            // A block is added to a new scene before Restart, yet the restarted screen is a new
            // object holding 0 shapes: it starts from the empty scene it came from, not from the
            // edited state.
            Keys(K.Space, K.Escape, K.Down, K.Space);
            Assert.NotSame(fresh, Top);
            Assert.Equal(0, ShapeCount(((GameScreen)Top).Scene));
        }

        [Fact]
        public void SaveLoadAndDeleteAScene()
        {
            GameScreen game = NewScene();
            Keys(K.Space, K.Y);
            // The block's position is recorded so the loaded copy can be compared with it.
            Vector3 pos = game.Scene.GetEntity(1).Position;
            // Pause, Save Scene (Resume, Restart, [Purchase], Save), New Scene.
            Keys(K.Escape, K.Up, K.Up, K.Up, K.Space, K.Space);
            // The newest save sits first in the list and is named from the save counter.
            string name = SaveManager.FileNameList[0];
            Assert.Equal("Save" + SaveManager.NumSaves, name);
            // Saving closes the pause menu.
            Assert.Null(game.ActivePauseMenu);

            Play.Reset(m_game);
            new StartMenu(m_world);
            // From a fresh StartMenu, three Spaces open the newest save, as the count and position
            // checks below confirm.
            Keys(K.Space, K.Space, K.Space);
            GameScreen loaded = (GameScreen)Top;
            Assert.Equal(1, ShapeCount(loaded.Scene));
            // The entity is rebuilt from saved data, so only a tolerance of 0.01 is asked, not
            // exact equality.
            Assert.True(Vector3.Distance(pos, loaded.Scene.GetEntity(1).Position) < 0.01f);

            Play.Reset(m_game);
            int count = SaveManager.FileNameList.Count;
            new StartMenu(m_world);
            // X on the highlighted save deletes it, dropping the list by one and removing its
            // name.
            Keys(K.Space, K.X);
            Assert.Equal(count - 1, SaveManager.FileNameList.Count);
            Assert.DoesNotContain(name, SaveManager.FileNameList);
        }

        [Fact]
        public void OptionsInvertYIsSavedOnBackAndReadBack()
        {
            GameScreen game = NewScene();
            bool invert = game.InvertAxis;
            // Pause, Options (second from the bottom), Invert Y Axis, then B saves and closes.
            Keys(K.Escape, K.Up, K.Up, K.Space,
                K.Down, K.Space, K.Back);
            Assert.Equal(!invert, game.InvertAxis);
            // InitLoad reads the settings again from disk, proving the toggle was written and not
            // only held in memory.
            SaveManager.InitLoad();
            Assert.Equal(!invert, SaveManager.InvertYAxis);
            // Restores the setting in memory and on disk so later tests see the starting value.
            game.InvertAxis = invert;
            SaveManager.InvertYAxis = invert;
            SaveManager.SaveSettings();
        }

        [Fact]
        public void ExitAsksAndSaveAndExitSaves()
        {
            NewScene();
            int saves = SaveManager.NumSaves;
            // The confirmation asked after Exit is not a screen of its own: the GameScreen stays
            // on top.
            Keys(K.Space, K.Y, K.Escape, K.Up, K.Space);
            Assert.IsType<GameScreen>(Top);
            // Down then Space picks the saving exit, which returns to GameStartMenu with one more
            // save.
            Keys(K.Down, K.Space);
            Assert.IsType<GameStartMenu>(Top);
            Assert.Equal(saves + 1, SaveManager.NumSaves);
        }

        [Fact]
        public void OverwritingASaveKeepsItsNameAndMovesItFirst()
        {
            GameScreen game = NewScene();
            // Two saves made directly push the first one to index 1, the entry overwritten below.
            new SaveMenu(game).Save();
            new SaveMenu(game).Save();
            string older = SaveManager.FileNameList[1];
            int count = SaveManager.FileNameList.Count;
            // Pause, Save Scene, down past New Scene onto the second save, overwrite it.
            Keys(K.Escape, K.Up, K.Up, K.Up, K.Space,
                K.Down, K.Down, K.Space);
            // Overwriting keeps the save's name, moves it to the front and leaves the count
            // unchanged.
            Assert.Equal(older, SaveManager.FileNameList[0]);
            Assert.Equal(count, SaveManager.FileNameList.Count);
        }

        [Fact]
        public void NewIdsAfterLoadingASceneWithAGapAreFree()
        {
            GameScreen game = NewScene();
            SceneComponents scene = game.Scene;
            scene.GenerateBlock(new Vector3(0, 1, 0), SceneComponents.ENT_TYPES.CUBE, true);
            // Removing the middle block leaves a gap in the ids the saved scene carries.
            scene.RemoveShape(scene.GenerateBlock(new Vector3(3, 1, 0), SceneComponents.ENT_TYPES.CUBE, true));
            scene.GenerateBlock(new Vector3(6, 1, 0), SceneComponents.ENT_TYPES.CUBE, true);
            Play.Frames(m_game, 2);
            MemoryStream m = new MemoryStream();
            scene.SaveData(new BinaryWriter(m));

            GameScreen again = new GameScreen(m_world, null, false, new Avatar.AvatarHandler(0), 0);
            again.Scene.LoadData(new BinaryReader(new MemoryStream(m.ToArray())));
            again.Scene.GenerateBlock(Vector3.Zero, SceneComponents.ENT_TYPES.CUBE, true);
            again.Scene.GenerateBlock(Vector3.Zero, SceneComponents.ENT_TYPES.CUBE, true);
            // 4 is the two loaded blocks plus the two new ones; the test takes this as proof that
            // neither new id landed on an id already loaded.
            Assert.Equal(4, ShapeCount(again.Scene));
        }

        /// <summary>
        /// Wraps JointOptionsScreen so it sits on the screen stack and receives the fed keys; input
        /// and drawing are forwarded, while Update does nothing.
        /// </summary>
        class JointScreen : Screen
        {
            public JointOptionsScreen Options;
            public JointScreen(JointOptionsScreen o) : base(false, false, false) { Options = o; }
            public override void Draw(TimeTracker gameTime) { Options.Draw(gameTime); }
            public override void Update(TimeTracker gameTime) { }
            public override void HandleInput(TimeTracker gameTime) { Options.HandleInput(gameTime); }
        }

        [Fact]
        public void JointOptionsChooseAngleAndTension()
        {
            Box a = new Box(new Vector3(0, 5, 0), 1, 1, 1, 1);
            Box b = new Box(new Vector3(2, 5, 0), 1, 1, 1, 1);
            m_world.Space.Add(a);
            m_world.Space.Add(b);
            // Two boxes a unit apart on either side of (1, 5, 0), joined at that point.
            BaseJointController joint = new BaseJointController(m_world, a, b, new Vector3(1, 5, 0), new Vector3(1, 5, 0));
            float tension = joint.Tension;
            JointScreen screen = new JointScreen(new JointOptionsScreen(joint));
            // Cursor to ANGLE, choose it, then down past SPIN onto the tension slider.
            Keys(K.Down, K.Space, K.Down, K.Down);
            // Holding Right for 30 frames raises the tension slider.
            for (int i = 0; i < 30; i++)
                Play.Frame(m_game, K.Right);
            Keys(K.Back);
            // B closes the options, but the joint changes only when ApplyChanges is called.
            Assert.True(screen.Options.IsDone);
            screen.Options.ApplyChanges();
            Assert.Equal(JOINT_MODE.ANGLE, joint.JointsMode);
            // The expected tension is capped at 2000: from 1500 it would be 1700, from 1900 it
            // would be 2000; the comparison is to one decimal place.
            Assert.Equal(System.Math.Min(2000f, tension + 200f), joint.Tension, 1);
            // The joint and boxes are taken out of the shared space so later tests do not collide
            // with them.
            joint.RemoveFromSim();
            m_world.Space.Remove(a);
            m_world.Space.Remove(b);
        }
    }
}

/*
 * Drives the game as a player would, pressing keys frame by frame through the Play helper and
 * checking which screen ends up on top. It covers the title screen, the level grid and its trial
 * gate, a full launch-to-score run, the pause menu, level layouts, save data and a scene file
 * round trip. Each test gets the shared fixture game and a fresh World. Because the tests share
 * static state such as ControlManager, Guide.SimulateTrialMode and SaveManager, they sit in the
 * "game" collection, which xUnit does not run in parallel.
 */
using System;
using System.IO;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using Avatar;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;
using Shapes;
using Xunit;

namespace AvatarSlapFight.Tests
{
    /// <summary>The title, the level grid and play mode, as the player reaches them.</summary>
    [Collection("game")]
    public class PlayTests
    {
        readonly Game1 m_game;
        /// <summary>
        /// A new World per test, so bodies added by one test don't carry into the next.
        /// </summary>
        readonly World m_world;

        public PlayTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            // Play.Reset runs before the World is built, so the new World is created on the reset
            // game.
            Play.Reset(m_game);
            m_world = new World(m_game);
        }

        /// <summary>
        /// Nothing holds the menu reference, yet Enter reaches it, so the menu is on the screen
        /// stack once it is constructed. Enter on the default grid item must open a GameScreen,
        /// which is returned to the caller.
        /// </summary>
        GameScreen OpenFirstLevel()
        {
            new GameStartMenu(m_world, new AvatarHandler(0));
            Play.Press(m_game, Keys.Enter);
            return Assert.IsType<GameScreen>(Play.Top);
        }

        [Fact]
        public void TitleBeginsOnAnyKey()
        {
            // Starting at -1 makes the later check meaningful: only the key press can have set it
            // back to 0.
            ControlManager.ActiveMenuIndex = -1;
            new PressStartScreen(m_world);
            Play.Frame(m_game);
            Assert.IsType<PressStartScreen>(Play.Top);
            // X has no menu role, so the title screen is shown to move on for any key.
            Play.Press(m_game, Keys.X);
            Assert.IsType<GameStartMenu>(Play.Top);
            Assert.Equal(0, ControlManager.ActiveMenuIndex);
        }

        [Fact]
        public void TrialPlaysOnlyTheFirstRow()
        {
            new GameStartMenu(m_world, new AvatarHandler(0));
            // Down picks the second row of the grid. With trial mode on, Enter there leaves the
            // menu on top.
            Play.Press(m_game, Keys.Down);
            Play.Press(m_game, Keys.Enter);
            Assert.IsType<GameStartMenu>(Play.Top);
            try
            {
                Guide.SimulateTrialMode = false;
                Play.Press(m_game, Keys.Enter);
                Assert.IsType<GameScreen>(Play.Top);
                Assert.Equal("levels/Lev3", GameStartMenu.LastFileLoaded);
            }
            finally
            {
                // Restored in finally so that a failed assertion doesn't leave trial mode off for
                // later tests.
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void GridTextItemsOpenAbout()
        {
            new GameStartMenu(m_world, new AvatarHandler(0));
            // Two Up presses move from the first level onto the text items above the grid, and one
            // of those opens AboutScreen.
            Play.Press(m_game, Keys.Up, Keys.None);
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Enter);
            Assert.IsType<AboutScreen>(Play.Top);
        }

        [Fact]
        public void LaunchBurstsABubbleThenScoresAndRestarts()
        {
            GameScreen screen = OpenFirstLevel();
            RagdollPlayer doll = screen.GetPlayerRagdoll();
            // The meter fills in 12 frames: launch at full power, straight ahead.
            Play.Press(m_game, Keys.Enter);
            // Along with the existing 12-frame note, the second Enter lands once the meter has had
            // time to fill.
            Play.Frames(m_game, 10);
            Play.Press(m_game, Keys.Enter);
            // Capped at 3000 frames, so a run that never finishes fails on the asserts below
            // instead of hanging.
            for (int i = 0; i < 3000 && !doll.Done; i++)
                Play.Frame(m_game);

            Assert.True(doll.Done);
            Assert.True(doll.Score >= 1);
            Assert.StartsWith("Bubbles Captured: " + doll.Score, doll.ScoreString);
            // Index 1 is where the score for the first level is kept.
            Assert.Equal(doll.Score, SaveManager.Scores[1]);

            // The pause menu opens on Restart, which replays the level.
            Play.Frames(m_game, 2);
            Play.Press(m_game, Keys.Enter);
            GameScreen again = Assert.IsType<GameScreen>(Play.Top);
            // NotSame proves that Restart builds a new GameScreen rather than rewinding the old
            // one.
            Assert.NotSame(screen, again);
            Assert.False(again.GetPlayerRagdoll().Done);
        }

        [Fact]
        public void EveryLevelStartsClearWithABubbleWithinReach()
        {
            // The launch point that every level is checked against.
            Vector3 start = new Vector3(0, 5, 25);
            for (int level = 1; level <= 13; level++)
            {
                // Reset and Init before each level, so entities from the previous level are gone
                // before the next file loads.
                Play.Reset(m_game);
                m_world.Init();
                GameScreen screen = new GameScreen(m_world, null, false, null, 0);
                screen.Scene.LoadData(new BinaryReader(File.OpenRead("levels/Lev" + level)));
                bool reachable = false;
                // Ids are probed from 0 to 99999, and unused ids are skipped through IsEntity.
                for (int i = 0; i < 100000; i++)
                {
                    if (!screen.Scene.IsEntity(i))
                        continue;
                    Entity e = screen.Scene.GetEntity(i);
                    // Boxes must not contain the start point. Targets count as within reach when
                    // they sit below height 5 and within 8 units of the start across X and Z. For
                    // example, a target at (3, 2, 21) gives the vector (3, -4), whose length is 5,
                    // so it counts.
                    if (e is Box box)
                    {
                        // Moving the start into the box's own frame lets a plain half-extent test
                        // work for rotated boxes. For example, an unrotated box centred at (0, 5,
                        // 25) gives a local point of (0, 0, 0), which is inside, so the level
                        // fails.
                        Vector3 local = Vector3.Transform(start - box.Position, Quaternion.Inverse(box.Orientation));
                        Assert.False(Math.Abs(local.X) <= box.Width / 2 && Math.Abs(local.Y) <= box.Height / 2 && Math.Abs(local.Z) <= box.Length / 2, "Lev" + level);
                    }
                    else if (screen.Scene.GetShape(e) is Target)
                        reachable |= e.Position.Y < 5 && new Vector2(e.Position.X, e.Position.Z - start.Z).Length() < 8;
                }
                Assert.True(reachable, "Lev" + level);
            }
        }

        [Fact]
        public void StartPausesWithResumeAndExitReturnsToTheGrid()
        {
            GameScreen screen = OpenFirstLevel();
            Play.Press(m_game, Keys.Escape);
            // Resume, Restart, Purchase, Exit to Menu.
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Enter);
            Assert.IsType<GameStartMenu>(Play.Top);

            screen = OpenFirstLevel();
            Play.Press(m_game, Keys.Escape);
            Play.Press(m_game, Keys.Enter);
            Assert.Same(screen, Play.Top);
            Play.Press(m_game, Keys.Enter);
            // The resumed screen handles the next Enter itself, and the ragdoll is still not
            // running afterwards.
            Assert.True(screen.GetPlayerRagdoll().Running == false);
        }

        [Fact]
        public void BestScoreSurvivesInitLoadAndOnlyABetterOneReplacesIt()
        {
            SaveManager.UpdateScore(7, 5);
            // A lower score of 3 doesn't replace 5. InitLoad reloads the scores, which shows the
            // best score is persisted and not only held in memory.
            SaveManager.UpdateScore(7, 3);
            SaveManager.InitLoad();
            Assert.Equal(5, SaveManager.Scores[7]);
            SaveManager.UpdateScore(7, 9);
            SaveManager.InitLoad();
            Assert.Equal(9, SaveManager.Scores[7]);
        }

        [Fact]
        public void SaveListSurvivesInitLoad()
        {
            // The name is one past the current count. The test then reads the name at index 0 of
            // the list.
            SaveManager.NewFile("Save" + (SaveManager.NumSaves + 1));
            string name = SaveManager.FileNameList[0];
            SaveManager.InitLoad();
            Assert.Contains(name, SaveManager.FileNameList);
            // The name list and the modified-time list must stay the same length after a reload.
            Assert.Equal(SaveManager.FileNameList.Count, SaveManager.ModifiedTimesList.Count);
        }

        [Fact]
        public void SceneFileRoundTripKeepsShapesIdsAndStates()
        {
            GameScreen screen = new GameScreen(m_world, null, false, null, 0);
            screen.Scene.LoadData(new BinaryReader(File.OpenRead("levels/Lev4")));
            // Lev4 is saved to memory, loaded into a fresh world and saved again. Byte-for-byte
            // equality shows that loading and saving keeps shapes, ids and states.
            MemoryStream first = new MemoryStream();
            screen.Scene.SaveData(new BinaryWriter(first));

            Play.Reset(m_game);
            m_world.Init();
            GameScreen other = new GameScreen(m_world, null, false, null, 0);
            other.Scene.LoadData(new BinaryReader(new MemoryStream(first.ToArray())));
            MemoryStream second = new MemoryStream();
            other.Scene.SaveData(new BinaryWriter(second));
            Assert.Equal(first.ToArray(), second.ToArray());
        }
    }
}

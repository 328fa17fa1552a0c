/*
 * Runs real sessions of the replaced System Link layer, with host and client both in this process,
 * and checks the menus that create and join them, co-editing, locks, kicks, exits and the packet
 * formats. Each test instance takes the next port from a static counter through the
 * AVATARSLAPFIGHT_PORT variable. Only the screen on top of the stack gets the fed keys, so Step
 * advances the other side's GameScreen by calling its Update after every game frame. Finding,
 * joining and receiving are done by polling Update with short sleeps, with loop counts as bounds,
 * so a missing answer ends the wait without failing until a later assertion checks the result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Avatar;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Renderer;
using Screens;
using Shapes;
using Xunit;

namespace AvatarSlapFight.Tests
{
    /// <summary>
    /// The network chain: sessions over the System Link replacement on a port of its own, two sides in this one process.
    /// </summary>
    [Collection("game")]
    public class NetworkTests
    {
        readonly Game1 m_game;
        /// <summary>
        /// A fixed 1/60 s step, matching Play's frames, for screens updated directly.
        /// </summary>
        static readonly TimeTracker s_time = new TimeTracker(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));

        /// <summary>
        /// Starting port, incremented once per test instance.
        /// </summary>
        static int s_port = 3174;

        public NetworkTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            // A port of each test's own, so a session a failed test leaves open cannot answer the next.
            Environment.SetEnvironmentVariable("AVATARSLAPFIGHT_PORT", (s_port++).ToString());
            Play.Reset(m_game);
        }

        /// <summary>
        /// Throws on an empty stack instead of returning null.
        /// </summary>
        static Screen Top()
        {
            List<Screen> screens = (List<Screen>)typeof(ScreenStorage).GetField("m_screens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return screens[screens.Count - 1];
        }

        static T Field<T>(object o, string name)
        {
            // GetField on the runtime type finds private fields declared on that type, but not
            // private fields declared on a base class.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static NetworkSession JoinFirst()
        {
            // Joins the first session Find returns; indexing the first result fails when no
            // session is found.
            return NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 4, null)[0]);
        }

        /// <summary>A host and a joined client, both knowing two gamers.</summary>
        static NetworkSession[] Pair()
        {
            NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 4, 16);
            NetworkSession client = JoinFirst();
            // Pumps the host for up to 200 polls of 5 ms until it sees both gamers; the single
            // client Update afterwards lets the client learn of both too.
            for (int i = 0; i < 200 && host.AllGamers.Count < 2; i++)
            {
                System.Threading.Thread.Sleep(5);
                host.Update();
            }
            client.Update();
            return new[] { host, client };
        }

        /// <summary>Frames of the top screen (with keys) while the other side's screen is updated too.</summary>
        void Step(GameScreen other, int frames, params Keys[] keys)
        {
            for (int i = 0; i < frames; i++)
            {
                Play.Frame(m_game, keys);
                other.Update(s_time);
                // The short sleep gives packets time to arrive between frames.
                System.Threading.Thread.Sleep(2);
            }
        }

        /// <summary>Presses each key once for the options menu (its pause menu is not open here).</summary>
        void Feed(OptionsMenu options, params Keys[] keys)
        {
            foreach (Keys k in keys)
            {
                Play.Frame(m_game, k);
                // The options menu is not reached through the stack here, so its input and update
                // are called by hand on the press frame; the following frame releases the key.
                options.HandleInput(s_time);
                options.Update(s_time);
                Play.Frame(m_game);
            }
        }

        [Fact]
        public void MenuCreatesJoinsAndOpensTheSceneOrSolo()
        {
            MenuScreen menu = new MenuScreen(new World(m_game));
            Play.Press(m_game, Keys.Down);
            Play.Press(m_game, Keys.Space);
            // Down then Space is Join; with no session on this port, the menu reports that none
            // was found.
            Assert.Equal("No network sessions found.", Field<string>(menu, "errorMessage"));

            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Space);
            // Having created a session, the menu stays on top until another gamer joins; the raw
            // client session below lets the host's scene open within 100 frames.
            Play.Frames(m_game, 3);
            Assert.Same(menu, Top());
            NetworkSession client = JoinFirst();
            for (int i = 0; i < 100 && Top() == menu; i++)
                Play.Frame(m_game);
            GameScreen host = Assert.IsType<GameScreen>(Top());
            Assert.True(host.CurNetworkSession.IsHost);

            // The second side joins through its own menu and opens the scene of the same session.
            new MenuScreen(new World(m_game));
            Play.Press(m_game, Keys.Down);
            Play.Press(m_game, Keys.Space);
            GameScreen joined = Assert.IsType<GameScreen>(Top());
            Assert.False(joined.CurNetworkSession.IsHost);
            // Three gamers: the host, the raw client session, and this joining side.
            Assert.Equal(3, joined.CurNetworkSession.AllGamers.Count);
            client.Dispose();
            joined.CurNetworkSession.Dispose();
            host.CurNetworkSession.Dispose();

            new MenuScreen(new World(m_game));
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Space);
            // Up then Space from a fresh menu opens a scene with no session at all.
            Assert.Null(Assert.IsType<GameScreen>(Top()).CurNetworkSession);
        }

        [Fact]
        public void SessionSceneMakesADollAndExitsToMenu()
        {
            new MenuScreen(new World(m_game));
            Play.Press(m_game, Keys.Space);
            NetworkSession client = JoinFirst();
            Play.Frames(m_game, 20);
            NetworkSession host = Assert.IsType<GameScreen>(Top()).CurNetworkSession;
            // The id the next created entity takes, read before the presses that create it.
            int id = ShapeController.EntID;
            for (int i = 0; i < 5; i++)
                Play.Press(m_game, Keys.X);
            Play.Press(m_game, Keys.Space);
            GameScreen scene = (GameScreen)Top();
            Assert.Equal(SceneComponents.ENT_TYPES.DOLL, scene.Scene.GetShape(scene.Scene.GetEntity(id)).ObjectType);

            Play.Press(m_game, Keys.Escape);
            // Escape pauses and Up then Space picks Exit to Menu.
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Space);
            // Exit to Menu asks first: Exit Without Saving.
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Space);
            Play.Frames(m_game, 2);
            Assert.IsType<GameStartMenu>(Top());
            client.Dispose();
            host.Dispose();
        }

        [Fact]
        public void CoEditingCreatesMovesAndLocksWhileHeld()
        {
            NetworkSession[] s = Pair();
            GameScreen client = new GameScreen(new World(m_game), s[1], false, new AvatarHandler(0), 0);
            // The host's scene is on top: the keys are the host's.
            GameScreen host = new GameScreen(new World(m_game), s[0], false, new AvatarHandler(0), 0);
            // Two frames let both scenes start before a block is created.
            Step(client, 2);
            int id = ShapeController.EntID;
            Play.Press(m_game, Keys.Space);
            Step(client, 10);
            // The block created by the host's Space must reach the client within 10 steps.
            Assert.True(client.Scene.IsEntity(id));
            Vector3 start = client.Scene.GetEntity(id).Position;

            Step(client, 40, Keys.D);
            // 40 frames holding D move the block, and 60 idle frames let the client catch up
            // before positions are compared.
            Step(client, 60);
            Vector3 moved = client.Scene.GetEntity(id).Position;
            Assert.True(Vector3.Distance(start, moved) > 2);
            Assert.True(Vector3.Distance(moved, host.Scene.GetEntity(id).Position) < 0.5f);

            // Freeze, then grab it again: while the host holds it, the client's grab runs nothing.
            Play.Press(m_game, Keys.Y);
            // Back picks the frozen block up again, so the host holds its lock.
            Play.Press(m_game, Keys.Back);
            int clientRuns = 0, hostRuns = 0;
            Action clientGrab = () =>
            {
                client.AcquireLock(id, () => clientRuns++);
                // AcquireLock waits for an answer; the client is stepped until it stops waiting,
                // at most 100 frames.
                for (int i = 0; i < 100 && client.IsWaitingLock(); i++)
                    Step(client, 1);
            };
            clientGrab();
            Assert.Equal(0, clientRuns);
            // Drop: the lock goes with it.
            Play.Press(m_game, Keys.Back);
            Step(client, 5);
            clientGrab();
            Assert.Equal(1, clientRuns);
            // An action that holds nothing releases its lock at once.
            Step(client, 5);
            host.AcquireLock(id, () => hostRuns++);
            // With no wait, the host's action has already run when AcquireLock returns.
            Assert.Equal(1, hostRuns);
            s[1].Dispose();
            s[0].Dispose();
        }

        [Fact]
        public void OtherPlayersAreUpdatedDrawnAndHidden()
        {
            NetworkSession[] s = Pair();
            GameScreen host = new GameScreen(new World(m_game), s[0], false, new AvatarHandler(0), 0);
            GameScreen client = new GameScreen(new World(m_game), s[1], false, new AvatarHandler(0), 0);
            Step(host, 2);
            // The client's screen, pushed last, is on top, so this Space is the client's; the host
            // then sees that player drawn with an active beam.
            Play.Press(m_game, Keys.Space);
            Step(host, 10);
            // Players are keyed by the remote gamer's Id.
            Player other = Field<Dictionary<byte, Player>>(host, "m_players")[s[1].LocalGamers[0].Id];
            Assert.True(other.DrawSelf);
            object beam = Field<object>(other, "m_Beam");
            Assert.True((bool)beam.GetType().GetProperty("IsActive").GetValue(beam));

            // Four Downs then Space in the options menu turns off drawing the other players.
            Feed(new OptionsMenu(host), Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Space);
            Assert.False(host.DrawOthers);
            s[1].Dispose();
            s[0].Dispose();
        }

        [Fact]
        public void KickRemovesTheGamerWhoSeesWhy()
        {
            NetworkSession hostSession = NetworkSession.Create(NetworkSessionType.SystemLink, 4, 16);
            GameScreen host = new GameScreen(new World(m_game), hostSession, false, new AvatarHandler(0), 0);
            MenuScreen menu = new MenuScreen(new World(m_game));
            Play.Press(m_game, Keys.Down);
            // The menu pushed after the host's screen is on top; Down then Space joins the host's
            // session and opens the client's scene.
            Play.Press(m_game, Keys.Space);
            Assert.IsType<GameScreen>(Top());
            Step(host, 5);
            Assert.Equal(2, hostSession.AllGamers.Count);

            // Kick Player, then the first remote gamer: one press each, fed to the options menu.
            Feed(new OptionsMenu(host), Keys.Down, Keys.Down, Keys.Space, Keys.Space);
            // Frames go to the client's screen on top while the host is updated; after the kick
            // the client's scene closes and its menu shows the reason.
            Step(host, 10);
            Assert.Single(hostSession.AllGamers);
            Assert.Same(menu, Top());
            Assert.Equal("RemovedByHost", Field<string>(menu, "errorMessage"));
            hostSession.Dispose();
        }

        [Fact]
        public void HostExitToMenuEndsTheSessionForTheClient()
        {
            NetworkSession hostSession = NetworkSession.Create(NetworkSessionType.SystemLink, 4, 16);
            MenuScreen menu = new MenuScreen(new World(m_game));
            Play.Press(m_game, Keys.Down);
            Play.Press(m_game, Keys.Space);
            GameScreen client = Assert.IsType<GameScreen>(Top());
            // The host's scene is on top: Exit to Menu, then Exit Without Saving.
            new GameScreen(new World(m_game), hostSession, false, new AvatarHandler(0), 0);
            Play.Press(m_game, Keys.Escape);
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Space);
            Play.Press(m_game, Keys.Up);
            Play.Press(m_game, Keys.Space);
            // The client is stepped after the host left, which returns it to its menu with the
            // reason shown.
            Step(client, 10);
            Assert.Same(menu, Top());
            Assert.Equal("HostEndedSession", Field<string>(menu, "errorMessage"));
        }

        [Fact]
        public void ExitConfirmationWarnsOnlyTheHost()
        {
            NetworkSession[] s = Pair();
            GameScreen host = new GameScreen(new World(m_game), s[0], false, new AvatarHandler(0), 0);
            GameScreen client = new GameScreen(new World(m_game), s[1], false, new AvatarHandler(0), 0);
            // The host's confirmation has one more text line than the client's.
            Assert.Equal(2, Field<List<string>>(new ExitConfirmation(host), "m_text").Count);
            Assert.Single(Field<List<string>>(new ExitConfirmation(client), "m_text"));
            s[1].Dispose();
            s[0].Dispose();
        }

        [Fact]
        public void FlagByteComposesAndInterpretsEveryFlag()
        {
            GameScreen screen = new GameScreen(new World(m_game), null, false, new AvatarHandler(0), 0);
            for (int b = 0; b < 256; b++)
            {
                bool[] f = new bool[8];
                for (int i = 0; i < 8; i++)
                    f[i] = (b >> i & 1) == 1;
                Assert.Equal(b, screen.ComposeFlagData(f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7]));
                bool[] g = new bool[8];
                screen.InterpretFlagData((byte)b, out g[0], out g[1], out g[2], out g[3], out g[4], out g[5], out g[6], out g[7]);
                Assert.Equal(f, g);
            }
        }

        /// <summary>Sends the writer's packet from the host and reads it on the client, as the game's packets travel.</summary>
        static PacketReader Carry(NetworkSession[] s, PacketWriter w)
        {
            s[0].LocalGamers[0].SendData(w, SendDataOptions.Reliable);
            PacketReader r = new PacketReader();
            // Polls the client's session for up to 200 rounds of 5 ms until data is waiting; the
            // sender is not checked.
            for (int i = 0; i < 200 && !s[1].LocalGamers[0].IsDataAvailable; i++)
            {
                System.Threading.Thread.Sleep(5);
                s[1].Update();
            }
            NetworkGamer sender;
            s[1].LocalGamers[0].ReceiveData(r, out sender);
            return r;
        }

        [Fact]
        public void LockManagerGrantsDeniesAndReleases()
        {
            NetworkSession[] s = Pair();
            ObjectLockManager locks = new ObjectLockManager();
            locks.LockToID(1, 5, true);
            // Id 5 is locked by player 1, so any list containing it is unavailable.
            Assert.False(locks.AreIDsAvailable(new List<int> { 7, 5 }));
            // Player 2 asks for id 5 while it is locked, so it is given false.
            locks.LockToID(2, 5, locks.AreIDsAvailable(new List<int> { 5 }));
            PacketWriter w = new PacketWriter();
            locks.WriteLockInfo(w);
            PacketReader r = Carry(s, w);
            // The expected bytes pin the exact layout WriteLockInfo produces after these two
            // calls, including the int 5 written twice.
            Assert.Equal(new byte[] { 0, 1, 1 }, new[] { r.ReadByte(), r.ReadByte(), r.ReadByte() });
            Assert.Equal(5, r.ReadInt32());
            Assert.Equal(new byte[] { 1, 2 }, new[] { r.ReadByte(), r.ReadByte() });
            Assert.Equal(5, r.ReadInt32());

            // Unlocking every id held by player 1 frees id 5, and the next packet's first four
            // bytes are checked against the layout after the release.
            locks.UnlockAllForPlayer(1, true);
            Assert.True(locks.AreIDsAvailable(new List<int> { 5 }));
            locks.WriteLockInfo(w);
            r = Carry(s, w);
            Assert.Equal(new byte[] { 1, 1, 0, 0 }, r.ReadBytes(4));
            s[1].Dispose();
            s[0].Dispose();
        }

        [Fact]
        public void CreationDataReadsBackTheSameShapesAndIds()
        {
            // The session pair only carries the packet; both scenes are built with no session, and
            // only the writing side is marked networked.
            NetworkSession[] s = Pair();
            GameScreen a = new GameScreen(new World(m_game), null, false, new AvatarHandler(0), 0);
            GameScreen b = new GameScreen(new World(m_game), null, false, new AvatarHandler(0), 0);
            a.Scene.IsNetworked = true;
            var made = new List<ShapeController>();
            foreach (SceneComponents.ENT_TYPES t in new[] { SceneComponents.ENT_TYPES.CUBE, SceneComponents.ENT_TYPES.WHEEL_SMALL, SceneComponents.ENT_TYPES.ROCKET, SceneComponents.ENT_TYPES.TARGET })
                made.Add(a.Scene.GenerateBlock(new Vector3(made.Count * 5, 3, 0), t, true));
            PacketWriter w = new PacketWriter();
            Assert.True(a.Scene.WriteCreationData(w, true));
            b.Scene.ReadCreationData(Carry(s, w), true, 0);
            foreach (ShapeController shape in made)
            {
                // A shape can own several entities, so every entity's id, shape type and exact
                // position are checked on the reading side.
                foreach (BEPUphysics.Entities.Entity e in shape.GetEntities())
                {
                    int id = a.Scene.GetEntityID(e);
                    Assert.True(b.Scene.IsEntity(id));
                    Assert.Equal(shape.ObjectType, b.Scene.GetShape(b.Scene.GetEntity(id)).ObjectType);
                    Assert.Equal(e.Position, b.Scene.GetEntity(id).Position);
                }
            }
            s[1].Dispose();
            s[0].Dispose();
        }
    }
}

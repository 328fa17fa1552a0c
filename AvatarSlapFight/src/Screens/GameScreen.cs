/*
 * Runs one level as either an edit session, where a local Player with PlayerTools builds the
 * scene, or a play session, where a RagdollPlayer moves through it. Each frame Update advances the
 * scene, the players and the ragdoll. When networked, it then writes a packet made of a flag byte
 * and optional sections, and reads peers' packets in the same section order. Last, it steps the
 * physics world unless paused. Players are kept in a dictionary keyed by gamer id, and an entry is
 * added when a packet comes from an unknown sender. Object edits go through a lock: AcquireLock
 * runs the action at once or, on a client, holds it until CommitLockAction reports the host's
 * answer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

using AvatarSlapFight;
using Renderer;
using Shapes;
using Controllers;

using BEPUphysics;
using BEPUphysics.Entities;

using Avatar;

namespace Screens
{
    public class GameScreen : Screen
    {
        /// <summary>
        /// Created only in edit mode, together with m_player. Several members dereference it and so
        /// assume edit mode.
        /// </summary>
        PlayerTools m_playerTools;
        SceneComponents m_scene;
        /// <summary>
        /// Exactly one of m_player and m_ragdollPlayer is created by the constructor: m_player in
        /// edit mode, m_ragdollPlayer in play mode.
        /// </summary>
        Player m_player;
        World m_sim;
        NetworkSession m_networkSession;
        PacketWriter m_packetWriter;
        PacketReader m_packetReader;
        /// <summary>
        /// Maps each gamer id to its Player. In play mode the local gamers map to null, because
        /// m_player is null.
        /// </summary>
        Dictionary<byte, Player> m_players;
        PauseMenu m_pauseMenu;
        bool m_bIsPlaying;
        RagdollPlayer m_ragdollPlayer;
        AvatarHandler m_avatar;
        int m_levelNum;

        public GameScreen(World sim, NetworkSession session, bool isPlaying, AvatarHandler playerAvatar, int levelNum) : base(false, false, false)
        {
            // pass along level num to the map
            m_levelNum = levelNum;

            // pass along avatar data for AvatarRenderer
            m_avatar = playerAvatar;

            // m_sim must be assigned before InvertAxis and Sensitivity are set further down,
            // because both properties read the camera through m_sim.
            sim.Game.Camera.IsEditMode = !isPlaying;
            m_bIsPlaying = isPlaying;
            DrawControls = true;
            m_pauseMenu = null;
            m_networkSession = session;
            m_sim = sim;
            InvertAxis = SaveManager.InvertYAxis;
            Sensitivity = SaveManager.CamSensitivity;
            m_scene = new SceneComponents(this, playerAvatar);



            if (isPlaying)
            {
                // The ragdoll's entities are numbered from 8000000 so they stay apart from scene
                // object ids. The previous counter is then restored and finally overwritten from
                // MyID.
                int tempID = ShapeController.EntID;
                ShapeController.EntID = 8000000;
                m_ragdollPlayer = new RagdollPlayer(this, playerAvatar, m_levelNum);
                ShapeController.EntID = tempID;
            }
            else
            {
                m_player = new Player(this, true);
                m_playerTools = new PlayerTools(this, m_player);
            }
            m_players = new Dictionary<byte, Player>();

            if (m_networkSession != null)
            {
                HookSessionEvents(m_networkSession);
                // Every gamer already in the session gets an entry: local gamers share m_player
                // and remote gamers get a new Player.
                for (int i=0; i<session.AllGamers.Count; i++)
                {
                    if (session.AllGamers[i].IsLocal)
                    {
                        m_players.Add(session.AllGamers[i].Id, m_player);
                    }
                    else
                    {
                        m_players.Add(session.AllGamers[i].Id, new Player(this, false));
                    }
                }
            }
            else if (m_player != null)
            {
                // Offline edit mode registers the local player under id 0. DrawSelf is set only
                // here because that property dereferences m_player.
                m_players.Add(0, m_player);
                DrawSelf = true;
            }

            // Gives each gamer its own id block for new entities. MyID 3 starts numbering at 3001.
            // With no entry matching m_player, MyID is 0 and numbering starts at 1.
            ShapeController.EntID = this.MyID * 1000 + 1;

            m_savedAction = null;
            
            m_packetReader = new PacketReader();
            m_packetWriter = new PacketWriter();
            DrawOthers = true;
        }

        /// <summary>
        /// whether we're in play mode or edit mode
        /// </summary>
        public bool IsPlaying
        {
            get { return m_bIsPlaying; }
        }

        public static void HookSessionEvents(NetworkSession session)
        {
            // Only the host starts the game; make sure players can join if desired.
            if (session.IsHost)
            {
                session.StartGame();
                session.AllowJoinInProgress = true;
            }
        }

        public byte MyID
        {
            get
            {
                // Returns the first key whose value equals m_player, or 0 if none does. In play
                // mode with a session this matches a local gamer's null entry.
                foreach (byte id in m_players.Keys)
                {
                    if (m_players[id] == m_player)
                    {
                        return id;
                    }
                }
                return 0;
            }
        }

        public Player GetPlayer()
        {
            return m_player;
        }

        public RagdollPlayer GetPlayerRagdoll()
        {
            return m_ragdollPlayer;
        }

        public World World
        {
            get { return m_sim; }
        }

        public SceneComponents Scene
        {
            get { return m_scene; }
        }

        public PlayerTools PlayerTools
        {
            get { return m_playerTools; }
        }

        public override void Draw(Renderer.TimeTracker gameTime)
        {
            if (m_player != null)
            {
                // Edit mode uses a first-person camera one unit above the player's main part. Play
                // mode places the camera 20 units behind the ragdoll along the view direction.
                m_sim.Game.Camera.Position = m_player.Shape.GetDefaultPart().Position + new Vector3(0f, 1f, 0f);
            }
            else
            {
                m_sim.Game.Camera.Position = m_ragdollPlayer.Position - m_sim.Game.Camera.Forward * 20f;
            }
            // The camera is updated only after its position is set, so this frame renders from the
            // new spot.
            this.World.Game.Camera.Update(gameTime);

            if (m_pauseMenu != null)
            {
                m_pauseMenu.Draw(gameTime);
            }
            
            m_scene.Draw(gameTime);

            // Editing tools are hidden while the pause menu is open.
            if (m_playerTools != null && m_pauseMenu == null)
            {
                m_playerTools.Draw(gameTime);
            }

            foreach (byte id in m_players.Keys)
            {
                // A play-mode screen maps its own gamer to no player.
                if ((DrawOthers || m_players[id] == m_player) && m_players[id] != null)
                {
                    m_players[id].Draw(gameTime);
                }
            }

            // The ragdoll is drawn last and is told whether the game is paused.
            if(m_ragdollPlayer != null)
                m_ragdollPlayer.Draw(gameTime, m_pauseMenu != null);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // While paused, the pause menu takes all input and nothing else responds.
            if (m_pauseMenu != null)
            {
                m_pauseMenu.HandleInput(gameTime);
                return;
            }

            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
            {
                // Start opens the pause menu, but the rest of this frame's input is still handled.
                // The menu takes over from the next call.
                m_pauseMenu = new PauseMenu(this, m_ragdollPlayer);
            }

            if (m_playerTools != null)
            {
                // Edit mode routes input to the tools. Without tools, the camera reads input
                // directly.
                m_playerTools.HandleInput(gameTime);
            }
            else
            {
                World.Game.Camera.HandleInput(gameTime);
            }

            if (m_ragdollPlayer != null)
            {
                m_ragdollPlayer.HandleInput(gameTime);
            }
        }

        ActionWhenUnlocked m_savedAction;

        public void AcquireLock(int objectID, ActionWhenUnlocked myAction)
        {
            // Offline, the lock is requested as player 0. Online, it uses the first local gamer's
            // id.
            byte playerID = 0;
            if (m_networkSession != null)
            {
                playerID = m_networkSession.LocalGamers[0].Id;
            }
            if (m_scene.RequestLock(objectID, playerID))
            {
                // The lock was granted at once, so the action runs now. This path dereferences
                // m_playerTools and so requires edit mode.
                myAction();
                // A grabbed block stays locked while it is held; letting it go releases the lock.
                if (!m_playerTools.IsHolding)
                {
                    ReleaseLock();
                }
            }
            else
            {
                // A client that is refused keeps the action until the host answers through
                // CommitLockAction. A refused host drops the action.
                if (!m_scene.IsHost)
                {
                    m_savedAction = myAction;
                }
            }
        }

        /// <summary>
        /// Runs the held action only when the host granted the lock, and clears it in every case,
        /// so IsWaitingLock becomes false. A true argument requires a held action.
        /// </summary>
        public void CommitLockAction(bool wasSuccessful)
        {
            if (wasSuccessful)
            {
                m_savedAction();
                if (!m_playerTools.IsHolding)
                {
                    ReleaseLock();
                }
            }
            m_savedAction = null;
        }

        public bool IsWaitingLock()
        {
            return m_savedAction != null;
        }

        public void ReleaseLock()
        {
            // Marks lock data as pending so the next outgoing packet includes the release.
            m_scene.HasLockData = true;
            m_scene.ReleaseLocks();
        }

        private void ShareState(PacketWriter writer)
        {
        }

        /// <summary>
        /// Packs the eight section flags into one bit each, from 1 to 128, so the sum is at most
        /// 255 and fits a byte. The bit order must match InterpretFlagData.
        /// </summary>
        public byte ComposeFlagData(bool isHost, bool advancedProperties, bool hasObjectData, bool hasLockData, bool hasCreationData, bool hasObjectPropertyData, bool inPilotMode, bool hasObjectOwnershipData)
        {
            int flag = 0;

            flag += isHost ? 1 : 0;
            flag += advancedProperties ? 2 : 0;
            flag += hasObjectData ? 4 : 0;
            flag += hasLockData ? 8 : 0;
            flag += hasCreationData ? 16 : 0;
            flag += hasObjectPropertyData ? 32 : 0;
            flag += inPilotMode ? 64 : 0;
            flag += hasObjectOwnershipData ? 128 : 0;

            return (byte)flag;
        }

        public void InterpretFlagData(byte b, out bool isHost, out bool advancedProperties, out bool hasObjectData, out bool hasLockData, out bool hasCreationData, out bool hasObjectPropertyData, out bool inPilotMode, out bool hasObjectOwnershipData)
        {
            // Reads the bits back from lowest to highest by taking the remainder and halving. For
            // example, 13 gives isHost, then no advancedProperties, then hasObjectData, then
            // hasLockData, and all the rest false.
            int flag = b;

            isHost = (flag % 2 == 1);
            flag /= 2;
            advancedProperties = (flag % 2 == 1);
            flag /= 2;
            hasObjectData = (flag % 2 == 1);
            flag /= 2;
            hasLockData = (flag % 2 == 1);
            flag /= 2;
            hasCreationData = (flag % 2 == 1);
            flag /= 2;
            hasObjectPropertyData = (flag % 2 == 1);
            flag /= 2;
            inPilotMode = (flag % 2 == 1);
            flag /= 2;
            hasObjectOwnershipData = (flag % 2 == 1);
        }

        public override void Update(TimeTracker gameTime)
        {
            if (m_pauseMenu != null)
            {
                m_pauseMenu.Update(gameTime);
            }

            // Network and host status are refreshed every frame before the scene updates, so the
            // scene sees the current session state.
            m_scene.IsNetworked = m_networkSession != null;
            m_scene.IsHost = m_networkSession != null && m_networkSession.IsHost;

            m_scene.Update(gameTime);
            if (m_player != null)
            {
                m_player.Update(gameTime);

                // The tools exist whenever m_player does, since both are created together in edit
                // mode.
                m_playerTools.Update(gameTime);
            }
            foreach (Player other in m_players.Values)
            {
                // Remote players are updated here. The local player was already updated above.
                if (other != m_player)
                {
                    other.Update(gameTime);
                }
            }
            if (m_ragdollPlayer != null)
            {
                m_ragdollPlayer.Update(gameTime, m_pauseMenu != null);
            }

            // NETWORK
            if (this.m_networkSession != null)
            {
                // SEND (a play-mode screen has no editing player, so it sends nothing)
                if (m_player != null)
                {
                    // The flag byte is written first so the receiver knows which optional sections
                    // follow. The section writes below must stay in the same order as the reads in
                    // ReadPeerPacket.
                    m_packetWriter.Write(ComposeFlagData(m_networkSession.IsHost, m_player.HasAdvancedProperties, m_scene.HasObjectData, m_scene.HasLockData, m_scene.HasCreationData, m_scene.HasObjPropertyData, m_player.InPilotMode, m_scene.HasObjectOwnershipData));

                    // Each writer reports whether it wrote significant data. One such section
                    // makes the whole packet reliable, and otherwise it is sent with no delivery
                    // guarantee.
                    bool containsSignificantData = m_player.WriteState(m_packetWriter);

                    containsSignificantData |= m_player.WriteAdvancedProperties(m_packetWriter, m_networkSession.IsHost);
                    containsSignificantData |= m_scene.WriteObjectData(m_packetWriter, m_networkSession.IsHost);
                    containsSignificantData |= m_scene.WriteLockData(m_packetWriter, m_networkSession.IsHost);
                    containsSignificantData |= m_scene.WriteCreationData(m_packetWriter, m_networkSession.IsHost);
                    containsSignificantData |= m_scene.WriteObjPropertyData(m_packetWriter, m_networkSession.IsHost);
                    containsSignificantData |= m_player.WritePilotData(m_packetWriter, m_networkSession.IsHost);
                    containsSignificantData |= m_scene.WriteOwnershipData(m_packetWriter, m_networkSession.IsHost);

                    // The same packet contents go out once for each local gamer.
                    foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                    {
                        if (containsSignificantData)
                        {
                            gamer.SendData(m_packetWriter, SendDataOptions.Reliable);
                        }
                        else
                        {
                            gamer.SendData(m_packetWriter, SendDataOptions.None);
                        }
                    }
                }

                // RECEIVE
                m_networkSession.Update();

                // Drains every packet queued for each local gamer.
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    while (gamer.IsDataAvailable)
                    {
                        NetworkGamer sender;

                        gamer.ReceiveData(m_packetReader, out sender);

                        // Packets with no known sender, or sent by the receiving gamer itself, are
                        // read off the queue but ignored.
                        if (sender != null && sender != gamer)
                        {
                            try
                            {
                                ReadPeerPacket(sender);
                            }
                            catch (System.IO.EndOfStreamException)
                            {
                                // incomplete packet; drop the remainder
                            }
                        }
                    }
                }
            }

            if (m_pauseMenu == null)
            {
                // Physics is frozen while paused and, in play mode, whenever the ragdoll is not
                // running.
                if (m_ragdollPlayer == null || m_ragdollPlayer.Running)
                {
                    m_sim.Update(gameTime);
                }
            }

            // if we're dead, check the pause menu
            if (m_ragdollPlayer != null && m_ragdollPlayer.Done && m_pauseMenu == null)
            {
                // When the ragdoll is done, the pause menu opens by itself, which also stops
                // further physics steps.
                m_pauseMenu = new PauseMenu(this, m_ragdollPlayer);
            }
        }

        private void ReadPeerPacket(NetworkGamer sender)
        {
                            // The reads follow the write order in Update: the flag byte, then the
                            // player state every time, then each optional section whose flag is
                            // set.
                            byte flagData = m_packetReader.ReadByte();
                            bool isHost, advancedProperties, hasObjectData, hasLockData, hasCreationData, hasObjectPropertyData, inPilotMode, hasOwnershipData;
                            InterpretFlagData(flagData, out isHost, out advancedProperties, out hasObjectData, out hasLockData, out hasCreationData, out hasObjectPropertyData, out inPilotMode, out hasOwnershipData);

                            Player remotePlayer;
                            // A sender with no entry, or one mapped to null, gets a fresh remote
                            // Player, so gamers who join later are picked up on their first
                            // packet.
                            if (!m_players.TryGetValue(sender.Id, out remotePlayer) || remotePlayer == null)
                            {
                                remotePlayer = new Player(this, false);
                                m_players[sender.Id] = remotePlayer;
                            }

                            remotePlayer.ReadState(m_packetReader);
                            if (advancedProperties)
                            {
                                // The isHost value here is the sender's host status taken from its
                                // flag byte, not this machine's.
                                remotePlayer.ReadAdvancedProperties(m_packetReader, isHost);
                            }
                            if (hasObjectData)
                            {
                                m_scene.ReadObjectData(m_packetReader, isHost);
                            }
                            if (hasLockData)
                            {
                                m_scene.ReadLockData(m_packetReader, isHost, sender.Id);
                            }
                            if (hasCreationData)
                            {
                                m_scene.ReadCreationData(m_packetReader, isHost, sender.Id);
                            }
                            if (hasObjectPropertyData)
                            {
                                m_scene.ReadObjPropertyData(m_packetReader, isHost);
                            }
                            if (inPilotMode)
                            {
                                remotePlayer.ReadPilotData(m_packetReader, isHost);
                            }
                            if (hasOwnershipData)
                            {
                                m_scene.ReadOwnershipData(m_packetReader, isHost);
                            }
        }

        public override void OnRegainFocus(string applicatorInfo)
        {
        }

        public bool GetViewedJoint(out BaseJointController j)
        {
            // Both picking queries cast a ray from the camera along its forward direction.
            Ray r = new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward);
            return m_scene.GetViewedJoint(out j, r);
        }

        public bool GetViewedEntity(out Entity e, out Vector3 pos)
        {
            return m_scene.GetViewedEntity(out e, out pos, new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward));
        }

        public void Unpause()
        {
            m_pauseMenu = null;
        }

        public NetworkSession CurNetworkSession
        {
            get { return m_networkSession; }
        }

        public bool IsHosting()
        {
            // An offline game counts as hosting.
            return m_networkSession == null || m_networkSession.IsHost;
        }

        public bool DrawSelf
        {
            // Requires m_player, so this property is only usable in edit mode.
            get { return m_player.DrawSelf; }
            set { m_player.DrawSelf = value; }
        }

        public bool DrawOthers
        {
            get;
            set;
        }

        public PauseMenu ActivePauseMenu
        {
            get { return m_pauseMenu; }
        }

        public bool DrawControls
        {
            get;
            set;
        }

        public bool InvertAxis
        {
            get
            {
                return m_sim.Game.Camera.InvertPitch;
            }
            set
            {
                m_sim.Game.Camera.InvertPitch = value;
            }
        }

        public float Sensitivity
        {
            get
            {
                return m_sim.Game.Camera.Sensitivity;
            }
            set
            {
                m_sim.Game.Camera.Sensitivity = value;
            }
        }

        public void Restart()
        {
            // The world is reset and this screen removed before the replacement is built. The new
            // screen is always offline because it is given a null session.
            m_sim.Init();
            // pop screen
            ScreenStorage.PopScreen("");

            // load world
            GameScreen screen = new GameScreen(m_sim, null, m_bIsPlaying, m_avatar, m_levelNum);
            // A level is a file in the game's folder; otherwise it is a save (none for a new scene).
            if (!System.IO.File.Exists(GameStartMenu.LastFileLoaded))
            {
                SaveManager.LoadScene(GameStartMenu.LastFileLoaded, screen.m_scene);
                return;
            }
            // The BinaryReader wraps the StreamReader's base stream, so disposing it at the end of
            // the using block closes the file.
            System.IO.StreamReader stream = new System.IO.StreamReader(GameStartMenu.LastFileLoaded);
            // The file is closed even when a broken level stops LoadData.
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream.BaseStream))
            {
                screen.m_scene.LoadData(reader);
            }
        }

        public void Exit()
        {
            // The world is reset and the screen popped before the session is torn down and the
            // start menu is created.
            m_sim.Init();
            // pop screen
            ScreenStorage.PopScreen("");

            // leave the session: the host's leaving ends it for the others
            if (m_networkSession != null)
            {
                m_networkSession.Dispose();
            }

            // back to main menu
            new GameStartMenu(m_sim, m_avatar);
        }

        /// <summary>
        /// The work to run once the lock on an object is held.
        /// </summary>
        public delegate void ActionWhenUnlocked();
    }
}

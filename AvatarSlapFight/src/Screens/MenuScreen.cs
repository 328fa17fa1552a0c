using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Renderer;

namespace Screens
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    public class MenuScreen : Screen
    {
        /// <summary>
        /// Both session calls pass 4 local gamers directly rather than reading this constant.
        /// </summary>
        const int maxGamers = 4;
        AvatarSlapFight.World currentSimulation;
        NetworkSession networkSession;
        GameScreen m_game;
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        int m_iSelected;
        string errorMessage;
        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(AvatarSlapFight.World world)
            : base(false,false,false)
        {
            errorMessage = "";
            currentSimulation = world;
            m_iSelected = 0;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Until a controller presses a button no menu index exists, so only the start prompt
            // is shown.
            if (ControlManager.ActiveMenuIndex < 0)
            {
                SceneRenderer.DrawString(fonts.MenuFont, "Press A to begin", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black,100f);
            }
            else if (networkSession == null)
            {
                if (m_iSelected == 0)
                {
                    SceneRenderer.DrawString(fonts.MenuFont, "Create Session", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100f);
                }
                else if (m_iSelected == 1)
                {
                   SceneRenderer.DrawString(fonts.MenuFont,"Join Session", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black,100f);
                }
                else
                {
                    SceneRenderer.DrawString(fonts.MenuFont, "Play Solo", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100f);
                }
            }
            else
            {
                SceneRenderer.DrawString(fonts.MenuFont, "Waiting for players", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100f);
            }
            SceneRenderer.DrawString(fonts.MenuFont, errorMessage, SceneRenderer.GetCameraPosition() - new Vector2(200, -150), Color.Black, 100f);            
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.ActiveMenuIndex < 0)
            {
                if (ControlManager.DetectInput() >= 0)
                {
                    // The controller that first gave input becomes the one that drives every menu.
                    ControlManager.ActiveMenuIndex = ControlManager.DetectInput();
                }
            }
            else
            {
                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    // Three choices: 0 creates a session, 1 joins one, 2 plays solo; both
                    // directions wrap around.
                    m_iSelected++;
                    if (m_iSelected == 3)
                    {
                        m_iSelected = 0;
                    }
                }
                if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_iSelected--;
                    if (m_iSelected < 0)
                    {
                        m_iSelected = 2;
                    }
                }
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    if (m_iSelected == 0)
                    {
                        CreateSession();
                    }
                    else if (m_iSelected == 1)
                    {
                        JoinSession();
                    }
                    else
                    {
                        // Solo passes the current networkSession, which is null unless a session
                        // was made earlier.
                        ScreenStorage.PopScreen("");
                        new GameScreen(currentSimulation, networkSession, false, new Avatar.AvatarHandler(ControlManager.ActiveMenuIndex), 0);
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            if (ControlManager.ActiveMenuIndex >= 0)
            {
                if (networkSession != null)
                {
                    // Once any second gamer is in, the menu closes and the game starts with this
                    // session; until then the session is pumped each frame so joins and events are
                    // processed.
                    if (networkSession.AllGamers.Count > 1)
                    {
                        ScreenStorage.PopScreen("");
                        m_game = new GameScreen(currentSimulation, networkSession, false, new Avatar.AvatarHandler(ControlManager.ActiveMenuIndex), 0);
                    }
                    else
                    {
                        networkSession.Update();
                    }
                }
            }
        }

        private void UpdateMenuScreen()
        {
            currentSimulation.Game.CheckSignIn();
        }

        void CreateSession()
        {
            try
            {
                // System link session for up to 4 local gamers and 16 in total; a failure is shown
                // as the error text rather than thrown. A session made before is left first.
                LeaveSession();
                networkSession = NetworkSession.Create(NetworkSessionType.SystemLink, 4, 16);

                HookSessionEvents();
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
               
            }
        }


        /// <summary>
        /// Joins an existing network session.
        /// </summary>
        void JoinSession()
        {
            try
            {
                // A session made before is left first.
                LeaveSession();
                // Only the first session found is joined; the collection is disposed after
                // joining, which the session itself does not depend on.
                using (AvailableNetworkSessionCollection availableSessions = NetworkSession.Find(NetworkSessionType.SystemLink, 4, null))
                {
                    if (availableSessions.Count == 0)
                    {
                        errorMessage = "No network sessions found.";
                        return;
                    }

                    networkSession = NetworkSession.Join(availableSessions[0]);

                    HookSessionEvents();
                }
            }
            catch (Exception e)
            {
                errorMessage =  e.Message;
            }
        }

        void LeaveSession()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }
        }

        /// <summary>
        /// After creating or joining a network session, we must subscribe to
        /// some events so we can respond to changes in the session state.
        /// </summary>
        void HookSessionEvents()
        {
            networkSession.GamerJoined += GamerJoinedEventHandler;
            networkSession.SessionEnded += SessionEndedEventHandler;
        }

        /// <summary>
        /// This event handler will be called whenever a new gamer joins the session.
        /// </summary>
        void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {

        }


        /// <summary>
        /// Event handler notifies us when the network session has ended.
        /// </summary>
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // Shows why the session ended and clears it so the menu returns to the create, join
            // and solo choices; a scene open in the session is closed and this menu comes back.
            errorMessage = e.EndReason.ToString();
            networkSession.Dispose();
            networkSession = null;
            if (m_game != null)
            {
                m_game.World.Init();
                ScreenStorage.PopScreen("");
                ScreenStorage.PushScreen(this);
                m_game = null;
            }
        }
    }
}

// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSession (System Link): a working replacement over TCP.
// The host listens on the port in AVATARSLAPFIGHT_PORT (default 3074); Find and Join connect to the address in
// AVATARSLAPFIGHT_HOST (default 127.0.0.1, this machine). The host gives each gamer a byte id (host 0) and relays every
// packet to all other gamers. Socket I/O runs on background threads; gamer list changes, events and received packets
// are queued and applied by Update() on the game thread.
// Wire format: each message is an int32 length followed by that many bytes, the first byte being the message type.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        const string HostVariable = "AVATARSLAPFIGHT_HOST";
        const string PortVariable = "AVATARSLAPFIGHT_PORT";
        const int DefaultPort = 3074;
        const int FindTimeoutMs = 1000;
        const int JoinTimeoutMs = 5000;

        const byte MsgQuery = 1;   // client -> host: ask for session info
        const byte MsgInfo = 2;    // host -> client: string hostTag, int count, int open, bool joinable
        const byte MsgJoin = 3;    // client -> host: string gamertag
        const byte MsgWelcome = 4; // host -> client: byte yourId, int n, n x (byte id, string tag)
        const byte MsgRefused = 5; // host -> client: session full or not joinable
        const byte MsgJoined = 6;  // host -> clients: byte id, string tag
        const byte MsgLeft = 7;    // host -> clients: byte id
        const byte MsgData = 8;    // client -> host: payload; host -> clients: byte senderId, payload
        const byte MsgEnd = 9;     // host -> client: byte NetworkSessionEndReason

        // Game-thread view of the session.
        readonly List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        readonly ConcurrentQueue<Action> m_pending = new ConcurrentQueue<Action>();
        readonly bool m_isHost;
        volatile bool m_disposed;
        bool m_ended;

        // Host side (guarded by m_lock): every gamer's tag by id, and the link of each remote gamer.
        readonly object m_lock = new object();
        readonly Dictionary<byte, string> m_tags = new Dictionary<byte, string>();
        readonly Dictionary<byte, Link> m_clients = new Dictionary<byte, Link>();
        TcpListener m_listener;
        int m_maxGamers;
        bool m_playing;
        bool m_allowJoinInProgress;

        // Client side: the link to the host.
        Link m_host;

        NetworkSession(bool isHost)
        {
            m_isHost = isHost;
            AllGamers = new GamerCollection<NetworkGamer>(m_allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(m_localGamers);
        }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public bool IsHost
        {
            get { return m_isHost; }
        }

        public bool AllowJoinInProgress
        {
            get { lock (m_lock) { return m_allowJoinInProgress; } }
            set { lock (m_lock) { m_allowJoinInProgress = value; } }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        static int Port()
        {
            string s = Environment.GetEnvironmentVariable(PortVariable);
            int port;
            return (!string.IsNullOrEmpty(s) && int.TryParse(s, out port)) ? port : DefaultPort;
        }

        static string HostAddress()
        {
            string s = Environment.GetEnvironmentVariable(HostVariable);
            return string.IsNullOrEmpty(s) ? "127.0.0.1" : s;
        }

        static string LocalGamertag()
        {
            return Gamer.SignedInGamers[0].Gamertag;
        }

        /// <summary>Hosts a session: listens on the port and adds the local gamer with id 0.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            NetworkSession session = new NetworkSession(true);
            session.m_maxGamers = maxGamers;
            // This stub ignores sessionType and maxLocalGamers and does not range-check maxGamers,
            // while XNA accepts only 2 to 31 gamers and throws when the value is outside that
            // range.
            session.m_listener = TcpListener.Create(Port());
            session.m_listener.Start();

            string tag = LocalGamertag();
            session.m_tags[0] = tag;
            LocalNetworkGamer me = new LocalNetworkGamer(session, 0, tag);
            session.m_localGamers.Add(me);
            session.m_allGamers.Add(me);
            session.m_pending.Enqueue(() => session.RaiseGamerJoined(me));

            StartThread(session.AcceptLoop);
            return session;
        }

        /// <summary>Asks the host at AVATARSLAPFIGHT_HOST for its session; empty when nothing answers within a second.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties)
        {
            // XNA's System Link search broadcasts on the local subnet and can return several
            // sessions; this stub asks the one configured address, returns at most one session,
            // and ignores sessionType, maxLocalGamers and searchProperties.
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            string address = HostAddress();
            int port = Port();
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                using (Link link = Link.Connect(address, port, FindTimeoutMs))
                {
                    link.Send(Message(MsgQuery, w => { }));
                    BinaryReader r = link.Read();
                    watch.Stop();
                    if (r.ReadByte() == MsgInfo)
                    {
                        string hostTag = r.ReadString();
                        int count = r.ReadInt32();
                        int open = r.ReadInt32();
                        if (r.ReadBoolean())
                        {
                            found.Add(new AvailableNetworkSession(address, port, hostTag, count, open,
                                new QualityOfService(watch.Elapsed)));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // no host answered: no sessions
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins a found session: gets this gamer's id and the current gamer list from the host.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            Link link = Link.Connect(availableSession.Address, availableSession.Port, JoinTimeoutMs);
            NetworkSession session = new NetworkSession(false);
            try
            {
                link.Send(Message(MsgJoin, w => w.Write(LocalGamertag())));
                BinaryReader r = link.Read();
                if (r.ReadByte() != MsgWelcome)
                {
                    // XNA reports a refused join with NetworkSessionJoinException; this stub
                    // throws InvalidOperationException instead.
                    throw new InvalidOperationException("The session is full or no longer accepts players.");
                }
                byte myId = r.ReadByte();
                int n = r.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    byte id = r.ReadByte();
                    string tag = r.ReadString();
                    NetworkGamer gamer;
                    if (id == myId)
                    {
                        LocalNetworkGamer me = new LocalNetworkGamer(session, id, tag);
                        session.m_localGamers.Add(me);
                        gamer = me;
                    }
                    else
                    {
                        gamer = new NetworkGamer(session, id, tag);
                    }
                    session.m_allGamers.Add(gamer);
                    session.m_pending.Enqueue(() => session.RaiseGamerJoined(gamer));
                }
            }
            catch (Exception)
            {
                link.Dispose();
                throw;
            }
            link.ReadTimeout = Timeout.Infinite;
            session.m_host = link;
            StartThread(session.ClientReadLoop);
            return session;
        }

        /// <summary>Moves the session from lobby to playing (host only; a client's call does nothing).</summary>
        public void StartGame()
        {
            lock (m_lock)
            {
                // This only opens or closes the join gate that Find and HostServe check; unlike
                // XNA, the stub has no session state change and raises no GameStarted event.
                m_playing = true;
            }
        }

        /// <summary>Applies what the network brought since the last call: gamers joining and leaving, packets, the end.</summary>
        public void Update()
        {
            Action action;
            while (!m_disposed && m_pending.TryDequeue(out action))
            {
                action();
            }
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            if (m_isHost)
            {
                lock (m_lock)
                {
                    byte[] end = Message(MsgEnd, w => w.Write((byte)NetworkSessionEndReason.HostEndedSession));
                    foreach (Link link in m_clients.Values)
                    {
                        link.TrySend(end);
                        link.Shutdown(); // the serving thread closes it once the client has gone
                    }
                    m_clients.Clear();
                    m_listener.Stop();
                }
            }
            else
            {
                m_host.Dispose();
            }
        }

        // ---- game thread helpers ----

        void RaiseGamerJoined(NetworkGamer gamer)
        {
            EventHandler<GamerJoinedEventArgs> handler = GamerJoined;
            if (handler != null)
            {
                handler(this, new GamerJoinedEventArgs(gamer));
            }
        }

        void AddRemoteGamer(byte id, string tag)
        {
            NetworkGamer gamer = new NetworkGamer(this, id, tag);
            m_allGamers.Add(gamer);
            RaiseGamerJoined(gamer);
        }

        void RemoveGamer(byte id)
        {
            // XNA raises GamerLeft when a gamer leaves; this stub only drops the gamer from
            // AllGamers, so no event reports the departure.
            m_allGamers.RemoveAll(g => g.Id == id);
        }

        void DeliverPacket(byte senderId, byte[] packet)
        {
            NetworkGamer sender = m_allGamers.Find(g => g.Id == senderId);
            if (sender == null)
            {
                return;
            }
            foreach (LocalNetworkGamer local in m_localGamers)
            {
                local.Deliver(sender, packet);
            }
        }

        void EndSession(NetworkSessionEndReason reason)
        {
            if (m_ended)
            {
                return;
            }
            m_ended = true;
            EventHandler<NetworkSessionEndedEventArgs> handler = SessionEnded;
            if (handler != null)
            {
                handler(this, new NetworkSessionEndedEventArgs(reason));
            }
        }

        /// <summary>Sends a local gamer's packet to every other gamer (the host relays a client's packets).</summary>
        internal void Broadcast(byte[] packet)
        {
            if (m_disposed)
            {
                return;
            }
            if (m_isHost)
            {
                byte[] msg = Message(MsgData, w => { w.Write((byte)0); w.Write(packet); });
                lock (m_lock)
                {
                    foreach (Link link in m_clients.Values)
                    {
                        link.TrySend(msg);
                    }
                }
            }
            else
            {
                m_host.TrySend(Message(MsgData, w => w.Write(packet)));
            }
        }

        // ---- host background work ----

        void AcceptLoop()
        {
            while (!m_disposed)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                Link link = new Link(client);
                StartThread(() => HostServe(link));
            }
        }

        void HostServe(Link link)
        {
            byte id = 0;
            bool joined = false;
            try
            {
                BinaryReader r = link.Read();
                byte type = r.ReadByte();
                if (type == MsgQuery)
                {
                    lock (m_lock)
                    {
                        int count = m_tags.Count;
                        bool joinable = !m_disposed && count < m_maxGamers && (!m_playing || m_allowJoinInProgress);
                        link.Send(Message(MsgInfo, w =>
                        {
                            w.Write(m_tags[0]);
                            w.Write(count);
                            w.Write(Math.Max(0, m_maxGamers - count));
                            w.Write(joinable);
                        }));
                    }
                    link.Dispose();
                    return;
                }
                if (type != MsgJoin)
                {
                    link.Dispose();
                    return;
                }
                string tag = r.ReadString();
                lock (m_lock)
                {
                    int free = 1;
                    while (free < 256 && m_tags.ContainsKey((byte)free))
                    {
                        free++;
                    }
                    if (m_disposed || m_tags.Count >= m_maxGamers || (m_playing && !m_allowJoinInProgress) || free > 255)
                    {
                        link.Send(Message(MsgRefused, w => { }));
                        link.Dispose();
                        return;
                    }
                    id = (byte)free;
                    byte newId = id;
                    link.Send(Message(MsgWelcome, w =>
                    {
                        w.Write(newId);
                        w.Write(m_tags.Count + 1);
                        foreach (KeyValuePair<byte, string> pair in m_tags)
                        {
                            w.Write(pair.Key);
                            w.Write(pair.Value);
                        }
                        w.Write(newId);
                        w.Write(tag);
                    }));
                    byte[] joinedMsg = Message(MsgJoined, w => { w.Write(newId); w.Write(tag); });
                    foreach (Link other in m_clients.Values)
                    {
                        other.TrySend(joinedMsg);
                    }
                    m_tags[id] = tag;
                    m_clients[id] = link;
                    joined = true;
                    m_pending.Enqueue(() => AddRemoteGamer(newId, tag));
                }

                // Relay this client's packets to everyone else.
                while (true)
                {
                    r = link.Read();
                    if (r.ReadByte() != MsgData)
                    {
                        continue;
                    }
                    byte[] packet = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
                    byte senderId = id;
                    byte[] relay = Message(MsgData, w => { w.Write(senderId); w.Write(packet); });
                    lock (m_lock)
                    {
                        foreach (KeyValuePair<byte, Link> pair in m_clients)
                        {
                            if (pair.Key != id)
                            {
                                pair.Value.TrySend(relay);
                            }
                        }
                    }
                    m_pending.Enqueue(() => DeliverPacket(senderId, packet));
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            if (joined)
            {
                RemoveClient(id, false);
            }
            link.Dispose();
        }

        /// <summary>Host: drops a remote gamer (told RemovedByHost when kicked) and tells the others it left.</summary>
        internal void RemoveClient(byte id, bool kicked)
        {
            lock (m_lock)
            {
                Link link;
                if (!m_clients.TryGetValue(id, out link))
                {
                    return;
                }
                m_clients.Remove(id);
                m_tags.Remove(id);
                if (kicked)
                {
                    link.TrySend(Message(MsgEnd, w => w.Write((byte)NetworkSessionEndReason.RemovedByHost)));
                }
                link.Shutdown(); // the serving thread closes it once the client has gone
                byte[] left = Message(MsgLeft, w => w.Write(id));
                foreach (Link other in m_clients.Values)
                {
                    other.TrySend(left);
                }
            }
            m_pending.Enqueue(() => RemoveGamer(id));
        }

        // ---- client background work ----

        void ClientReadLoop()
        {
            NetworkSessionEndReason reason = NetworkSessionEndReason.Disconnected;
            try
            {
                while (true)
                {
                    BinaryReader r = m_host.Read();
                    byte type = r.ReadByte();
                    if (type == MsgJoined)
                    {
                        byte id = r.ReadByte();
                        string tag = r.ReadString();
                        m_pending.Enqueue(() => AddRemoteGamer(id, tag));
                    }
                    else if (type == MsgLeft)
                    {
                        byte id = r.ReadByte();
                        m_pending.Enqueue(() => RemoveGamer(id));
                    }
                    else if (type == MsgData)
                    {
                        byte senderId = r.ReadByte();
                        byte[] packet = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
                        m_pending.Enqueue(() => DeliverPacket(senderId, packet));
                    }
                    else if (type == MsgEnd)
                    {
                        reason = (NetworkSessionEndReason)r.ReadByte();
                        m_host.Dispose();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // connection lost
            }
            if (!m_disposed)
            {
                m_pending.Enqueue(() => EndSession(reason));
            }
        }

        // ---- plumbing ----

        static void StartThread(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Name = "NetworkSession";
            thread.Start();
        }

        static byte[] Message(byte type, Action<BinaryWriter> fill)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(type);
                fill(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>One TCP connection carrying length-prefixed messages; sends are serialised by a lock.</summary>
        sealed class Link : IDisposable
        {
            readonly TcpClient m_client;
            readonly NetworkStream m_stream;
            readonly BinaryReader m_reader;
            readonly object m_sendLock = new object();

            public Link(TcpClient client)
            {
                m_client = client;
                m_client.NoDelay = true;
                m_stream = client.GetStream();
                m_reader = new BinaryReader(m_stream);
            }

            public static Link Connect(string address, int port, int timeoutMs)
            {
                TcpClient client = new TcpClient();
                try
                {
                    if (!client.ConnectAsync(address, port).Wait(timeoutMs))
                    {
                        throw new TimeoutException("No network session answered at " + address + ":" + port + ".");
                    }
                }
                catch (Exception)
                {
                    client.Dispose();
                    throw;
                }
                Link link = new Link(client);
                link.ReadTimeout = timeoutMs;
                return link;
            }

            public int ReadTimeout
            {
                set { m_stream.ReadTimeout = value; }
            }

            public BinaryReader Read()
            {
                int length = m_reader.ReadInt32();
                byte[] body = m_reader.ReadBytes(length);
                if (body.Length < length || length < 1)
                {
                    throw new EndOfStreamException();
                }
                return new BinaryReader(new MemoryStream(body));
            }

            public void Send(byte[] message)
            {
                byte[] frame = new byte[message.Length + 4];
                BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(frame, 0, 4), message.Length);
                Buffer.BlockCopy(message, 0, frame, 4, message.Length);
                lock (m_sendLock)
                {
                    m_stream.Write(frame, 0, frame.Length);
                }
            }

            public void TrySend(byte[] message)
            {
                try
                {
                    Send(message);
                }
                catch (Exception)
                {
                    // the reader side notices the broken connection
                }
            }

            /// <summary>Ends sending (after what is already queued) but keeps reading until the peer closes.</summary>
            public void Shutdown()
            {
                try
                {
                    m_client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                    // already closed
                }
            }

            public void Dispose()
            {
                m_client.Dispose();
            }
        }
    }
}

// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net NetworkGamer, LocalNetworkGamer and NetworkMachine: the gamers of a
// NetworkSession (byte id, local or remote), local packet send/receive, and the host's way to remove a remote machine.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, byte id, string gamertag) : base(gamertag)
        {
            Session = session;
            Id = id;
            Machine = new NetworkMachine(this);
        }

        internal NetworkSession Session { get; private set; }

        public byte Id { get; private set; }

        public virtual bool IsLocal
        {
            get { return false; }
        }

        public NetworkMachine Machine { get; private set; }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<NetworkGamer, byte[]>> m_inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag) : base(session, id, gamertag)
        {
        }

        public override bool IsLocal
        {
            get { return true; }
        }

        public bool IsDataAvailable
        {
            get { return m_inbox.Count > 0; }
        }

        /// <summary>Sends the writer's packet to every other gamer of the session and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Broadcast(data.TakeBytes());
        }

        /// <summary>Puts the next received packet into the reader; returns its length (0 and no sender when none waits).</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (m_inbox.Count == 0)
            {
                sender = null;
                return 0;
            }
            KeyValuePair<NetworkGamer, byte[]> packet = m_inbox.Dequeue();
            data.Fill(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        internal void Deliver(NetworkGamer sender, byte[] packet)
        {
            m_inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
        }
    }

    /// <summary>The machine a gamer plays on (one gamer a machine here).</summary>
    public sealed class NetworkMachine
    {
        readonly NetworkGamer m_gamer;

        internal NetworkMachine(NetworkGamer gamer)
        {
            m_gamer = gamer;
        }

        /// <summary>Host only: drops this remote machine from the session; it gets SessionEnded with RemovedByHost.</summary>
        public void RemoveFromSession()
        {
            if (!m_gamer.Session.IsHost || m_gamer.IsLocal)
            {
                throw new InvalidOperationException("Only the host can remove a remote machine from the session.");
            }
            m_gamer.Session.RemoveClient(m_gamer.Id, true);
        }
    }
}

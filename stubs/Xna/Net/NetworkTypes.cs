// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net small types: NetworkSessionType, SendDataOptions,
// NetworkSessionEndReason, NetworkSessionProperties and the GamerJoined / SessionEnded event arguments.
using System;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>Session kind. Both kinds here are System Link sessions over TCP.</summary>
    public enum NetworkSessionType
    {
        SystemLink = 1,
        PlayerMatch = 2,
    }

    /// <summary>Delivery flags. Everything goes over TCP, so every packet is delivered reliably and in order.</summary>
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut = 0,
        HostEndedSession = 1,
        RemovedByHost = 2,
        Disconnected = 3,
    }

    /// <summary>Search properties of Find (no properties are matched here).</summary>
    public class NetworkSessionProperties
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }
}

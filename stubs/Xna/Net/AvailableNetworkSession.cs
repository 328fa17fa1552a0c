// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net AvailableNetworkSession, AvailableNetworkSessionCollection and
// QualityOfService: what NetworkSession.Find learnt from a host answering on TCP (address, host, gamer counts, ping).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(string address, int port, string hostGamertag, int currentGamerCount,
            int openPublicGamerSlots, QualityOfService qualityOfService)
        {
            Address = address;
            Port = port;
            HostGamertag = hostGamertag;
            CurrentGamerCount = currentGamerCount;
            OpenPublicGamerSlots = openPublicGamerSlots;
            QualityOfService = qualityOfService;
        }

        internal string Address { get; private set; }

        internal int Port { get; private set; }

        public string HostGamertag { get; private set; }

        public int CurrentGamerCount { get; private set; }

        public int OpenPublicGamerSlots { get; private set; }

        public QualityOfService QualityOfService { get; private set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Round trip of the Find query to the host.</summary>
    public sealed class QualityOfService
    {
        internal QualityOfService(TimeSpan roundtrip)
        {
            AverageRoundtripTime = roundtrip;
        }

        /// <summary>
        /// Always true in this stub, unlike XNA, where it stays false until the quality-of-service
        /// measurements finish; the round trip below is one Find query, not an average.
        /// </summary>
        public bool IsAvailable
        {
            get { return true; }
        }

        public TimeSpan AverageRoundtripTime { get; private set; }
    }
}

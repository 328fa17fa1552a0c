// Stand-in for BEPUphysics 0.16's IThreadManager: Space.ThreadManager. Jitter2 runs the simulation here, so added
// "threads" are only counted; their initializers (Xbox core pinning) are not run.
using System;

namespace BEPUphysics.Threading
{
    public interface IThreadManager
    {
        void AddThread(Action<object> initialization, object initializationInformation);
    }

    internal sealed class SimulationThreadManager : IThreadManager
    {
        internal int ThreadCount { get; private set; }

        public void AddThread(Action<object> initialization, object initializationInformation)
        {
            ThreadCount++;
        }
    }
}

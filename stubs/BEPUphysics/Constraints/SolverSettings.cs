// Stand-in for BEPUphysics 0.16's SolverSettings: the global minimum iteration count is kept, not used by Jitter2.
namespace BEPUphysics.Constraints
{
    public class SolverSettings
    {
        public static int DefaultMinimumIterations { get; set; } = 1;
    }
}

// Stand-in for BEPUphysics 0.16's Solver: Space.Solver. The iteration limit is kept; Jitter2 uses its own iterations.
namespace BEPUphysics.SolverSystems
{
    public class Solver
    {
        internal Solver()
        {
            IterationLimit = 10;
        }

        public int IterationLimit { get; set; }
    }
}

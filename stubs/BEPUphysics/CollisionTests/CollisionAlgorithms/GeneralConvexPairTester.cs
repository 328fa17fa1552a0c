// Stand-in for BEPUphysics 0.16's GeneralConvexPairTester: only its global simplex-caching switch, kept as set.
namespace BEPUphysics.CollisionTests.CollisionAlgorithms
{
    public class GeneralConvexPairTester
    {
        public static bool UseSimplexCaching { get; set; }
    }
}

// Stand-in for BEPUphysics 0.16's CollidablePairHandler, in its real namespace (TimedMotorController.cs imports it).
// The handler actually passed to collision events is BEPUphysics.Collidables.CollidablePairHandler, derived from
// this one, because Target.cs names the type without importing this namespace.
namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    public abstract class CollidablePairHandler
    {
        internal CollidablePairHandler()
        {
        }
    }
}

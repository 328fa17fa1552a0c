// Stand-in for BEPUphysics 0.16's CollidablePairHandler as seen by the game's collision handlers (the third argument
// of InitialCollisionDetected). Real BEPU keeps it only in BEPUphysics.NarrowPhaseSystems.Pairs, which Target.cs does
// not import; declaring it here too (derived from that one) lets OnTargetCollideEvent(EntityCollidable, Collidable,
// CollidablePairHandler) compile unchanged.
namespace BEPUphysics.Collidables
{
    public class CollidablePairHandler : NarrowPhaseSystems.Pairs.CollidablePairHandler
    {
        internal CollidablePairHandler()
        {
        }
    }
}

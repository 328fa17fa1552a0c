// Stand-in for BEPUphysics 0.16's Collidable: the other party of a collision event.
using BEPUphysics.BroadPhaseSystems;

namespace BEPUphysics.Collidables
{
    public abstract class Collidable : BroadPhaseEntry
    {
    }
}

// Stand-in for BEPUphysics 0.16's BroadPhaseEntry: what ray-cast filters receive; carries the collision rules.
using BEPUphysics.CollisionRuleManagement;

namespace BEPUphysics.BroadPhaseSystems
{
    public abstract class BroadPhaseEntry
    {
        private readonly CollisionRules m_collisionRules = new CollisionRules();

        public CollisionRules CollisionRules
        {
            get { return m_collisionRules; }
        }
    }
}

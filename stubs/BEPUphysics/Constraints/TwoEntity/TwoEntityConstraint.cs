// Stand-in for BEPUphysics 0.16's TwoEntityConstraint: a constraint between ConnectionA and ConnectionB.
using BEPUphysics.Entities;

namespace BEPUphysics.Constraints.TwoEntity
{
    public abstract class TwoEntityConstraint : EntitySolverUpdateable
    {
        internal TwoEntityConstraint(Entity connectionA, Entity connectionB)
            : base(connectionA, connectionB)
        {
        }

        public Entity ConnectionA
        {
            get { return EntityA; }
        }

        public Entity ConnectionB
        {
            get { return EntityB; }
        }
    }
}

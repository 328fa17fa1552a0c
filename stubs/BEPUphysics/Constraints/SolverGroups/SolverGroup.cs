// Stand-in for BEPUphysics 0.16's SolverGroup: a joint made of several constraints (here a Jitter2 Joint), switched
// on and off together by IsActive.
using BEPUphysics.Entities;
using Jitter2.Dynamics.Constraints;

namespace BEPUphysics.Constraints.SolverGroups
{
    public abstract class SolverGroup : EntitySolverUpdateable
    {
        internal SolverGroup(Entity connectionA, Entity connectionB)
            : base(connectionA, connectionB)
        {
        }

        internal void AddJoint(Joint joint)
        {
            foreach (Constraint c in joint.Constraints)
                m_jitterConstraints.Add(c);
        }
    }
}

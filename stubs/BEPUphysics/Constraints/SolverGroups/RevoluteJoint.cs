// Stand-in for BEPUphysics 0.16's RevoluteJoint: a hinge at the anchor, free only about freeAxis (Jitter2 HingeJoint).
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints.SolverGroups
{
    /// <summary>
    /// Unlike BEPUphysics's RevoluteJoint, this stub has no Limit or Motor parts; it is only the
    /// hinge.
    /// </summary>
    public class RevoluteJoint : SolverGroup
    {
        private readonly BallSocketJoint m_ballSocketJoint;
        private readonly Vector3 m_localAxisA;

        public RevoluteJoint(Entity connectionA, Entity connectionB, Vector3 anchor, Vector3 freeAxis)
            : base(connectionA, connectionB)
        {
            m_ballSocketJoint = new BallSocketJoint(connectionA, connectionB, anchor);
            m_localAxisA = AxisToLocal(connectionA, freeAxis);
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            HingeJoint hinge = new HingeJoint(world, a, b,
                JitterConversions.ToJ(m_ballSocketJoint.WorldAnchorA),
                JitterConversions.ToJ(AxisToWorld(EntityA, m_localAxisA)), JointDrive.None);
            hinge.BallSocket.Anchor2 = JitterConversions.ToJ(m_ballSocketJoint.WorldAnchorB);
            AddJoint(hinge);
        }
    }
}

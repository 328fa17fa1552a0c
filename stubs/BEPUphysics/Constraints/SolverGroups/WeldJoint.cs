// Stand-in for BEPUphysics 0.16's WeldJoint: keeps the two entities in the relative pose they had when it was made
// (Jitter2 WeldJoint: a ball socket midway between them plus a fixed angle).
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Microsoft.Xna.Framework;
using JWeldJoint = Jitter2.Dynamics.Constraints.WeldJoint;

namespace BEPUphysics.Constraints.SolverGroups
{
    public class WeldJoint : SolverGroup
    {
        private readonly BallSocketJoint m_ballSocketJoint;

        public WeldJoint(Entity connectionA, Entity connectionB)
            : base(connectionA, connectionB)
        {
            Vector3 positionA = connectionA != null ? connectionA.Position : Vector3.Zero;
            Vector3 positionB = connectionB != null ? connectionB.Position : Vector3.Zero;
            m_ballSocketJoint = new BallSocketJoint(connectionA, connectionB, (positionA + positionB) * 0.5f);
        }

        /// <summary>Its ball-socket part (ConnectionA/B tell what the weld connects).</summary>
        public BallSocketJoint BallSocketJoint
        {
            get { return m_ballSocketJoint; }
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            JWeldJoint weld = new JWeldJoint(world, a, b, JitterConversions.ToJ(m_ballSocketJoint.WorldAnchorA));
            weld.BallSocket.Anchor2 = JitterConversions.ToJ(m_ballSocketJoint.WorldAnchorB);
            AddJoint(weld);
        }
    }
}

// Stand-in for BEPUphysics 0.16's UniversalJoint: a ball socket at the anchor that blocks the twist about the line
// from the anchor to ConnectionB, leaving the two perpendicular swings free (Jitter2 UniversalJoint).
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Microsoft.Xna.Framework;
using JUniversalJoint = Jitter2.Dynamics.Constraints.UniversalJoint;

namespace BEPUphysics.Constraints.SolverGroups
{
    public class UniversalJoint : SolverGroup
    {
        private readonly BallSocketJoint m_ballSocketJoint;
        private readonly Vector3 m_localAxisA;
        private readonly Vector3 m_localAxisB;

        public UniversalJoint(Entity connectionA, Entity connectionB, Vector3 anchor)
            : base(connectionA, connectionB)
        {
            m_ballSocketJoint = new BallSocketJoint(connectionA, connectionB, anchor);
            // The twist axis runs from the anchor to ConnectionB's centre (along the limb), else from ConnectionA's
            // centre to the anchor. Jitter2's UniversalJoint takes that axis, attached to each body, and keeps the
            // relative twist about it fixed.
            Vector3 positionA = connectionA != null ? connectionA.Position : anchor;
            Vector3 positionB = connectionB != null ? connectionB.Position : anchor;
            Vector3 twist = positionB - anchor;
            if (twist.LengthSquared() < 1e-8f)
                twist = anchor - positionA;
            if (twist.LengthSquared() < 1e-8f)
                twist = positionB - positionA;
            twist = twist.LengthSquared() < 1e-8f ? Vector3.UnitY : Vector3.Normalize(twist);
            m_localAxisA = AxisToLocal(connectionA, twist);
            m_localAxisB = AxisToLocal(connectionB, twist);
        }

        /// <summary>Its ball-socket part (ConnectionA/B, OffsetA/B).</summary>
        public BallSocketJoint BallSocketJoint
        {
            get { return m_ballSocketJoint; }
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            JUniversalJoint joint = new JUniversalJoint(world, a, b,
                JitterConversions.ToJ(m_ballSocketJoint.WorldAnchorA),
                JitterConversions.ToJ(AxisToWorld(EntityA, m_localAxisA)),
                JitterConversions.ToJ(AxisToWorld(EntityB, m_localAxisB)), JointDrive.None);
            joint.BallSocket.Anchor2 = JitterConversions.ToJ(m_ballSocketJoint.WorldAnchorB);
            AddJoint(joint);
        }
    }
}

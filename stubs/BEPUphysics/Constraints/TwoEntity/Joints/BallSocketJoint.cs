// Stand-in for BEPUphysics 0.16's BallSocketJoint: keeps one world anchor point shared by both entities
// (Jitter2 BallSocket). The anchor is fixed in each entity's local frame when the joint is made.
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints.TwoEntity.Joints
{
    public class BallSocketJoint : TwoEntityConstraint
    {
        private readonly Vector3 m_localAnchorA;
        private readonly Vector3 m_localAnchorB;

        public BallSocketJoint(Entity connectionA, Entity connectionB, Vector3 anchorLocation)
            : base(connectionA, connectionB)
        {
            m_localAnchorA = PointToLocal(connectionA, anchorLocation);
            m_localAnchorB = PointToLocal(connectionB, anchorLocation);
        }

        /// <summary>World-space offset from ConnectionA's centre to the anchor.</summary>
        public Vector3 OffsetA
        {
            get { return ConnectionA == null ? m_localAnchorA : Vector3.Transform(m_localAnchorA, ConnectionA.Orientation); }
        }

        /// <summary>World-space offset from ConnectionB's centre to the anchor.</summary>
        public Vector3 OffsetB
        {
            get { return ConnectionB == null ? m_localAnchorB : Vector3.Transform(m_localAnchorB, ConnectionB.Orientation); }
        }

        internal Vector3 WorldAnchorA
        {
            get { return PointToWorld(ConnectionA, m_localAnchorA); }
        }

        internal Vector3 WorldAnchorB
        {
            get { return PointToWorld(ConnectionB, m_localAnchorB); }
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            BallSocket socket = world.CreateConstraint<BallSocket>(a, b);
            socket.Initialize(JitterConversions.ToJ(WorldAnchorA));
            socket.Anchor2 = JitterConversions.ToJ(WorldAnchorB);
            m_jitterConstraints.Add(socket);
        }
    }
}

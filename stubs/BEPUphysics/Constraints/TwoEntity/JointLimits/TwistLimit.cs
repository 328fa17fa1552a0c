// Stand-in for BEPUphysics 0.16's TwistLimit: limits the relative twist about an axis attached to each entity to
// [minimumAngle, maximumAngle] radians, measured from the pose at construction (Jitter2 TwistAngle).
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints.TwoEntity.JointLimits
{
    public class TwistLimit : TwoEntityConstraint
    {
        private readonly Vector3 m_localAxisA;
        private readonly Vector3 m_localAxisB;
        private readonly float m_minimumAngle;
        private readonly float m_maximumAngle;

        /// <summary>
        /// Unlike BEPUphysics's TwistLimit, whose minimum and maximum angles can be changed later,
        /// this stub fixes both axes and both angles when it is constructed.
        /// </summary>
        public TwistLimit(Entity connectionA, Entity connectionB, Vector3 axisA, Vector3 axisB, float minimumAngle, float maximumAngle)
            : base(connectionA, connectionB)
        {
            m_localAxisA = AxisToLocal(connectionA, axisA);
            m_localAxisB = AxisToLocal(connectionB, axisB);
            m_minimumAngle = minimumAngle;
            m_maximumAngle = maximumAngle;
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            TwistAngle twist = world.CreateConstraint<TwistAngle>(a, b);
            twist.Initialize(JitterConversions.ToJ(AxisToWorld(ConnectionA, m_localAxisA)),
                             JitterConversions.ToJ(AxisToWorld(ConnectionB, m_localAxisB)),
                             new AngularLimit(JAngle.FromRadian(m_minimumAngle), JAngle.FromRadian(m_maximumAngle)));
            m_jitterConstraints.Add(twist);
        }
    }
}

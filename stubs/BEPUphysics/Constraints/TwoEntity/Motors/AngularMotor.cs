// Stand-in for BEPUphysics 0.16's AngularMotor: holds the relative orientation the two entities had when it was made,
// using at most Settings.MaximumForce of torque (Jitter2 AngularServo).
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints.TwoEntity.Motors
{
    public class AngularMotor : TwoEntityConstraint
    {
        private readonly MotorSettingsOrientation m_settings = new MotorSettingsOrientation();
        private readonly Quaternion m_relativeOrientation;
        private AngularServo m_servo;
        private (bool, float) m_applied;

        public AngularMotor(Entity connectionA, Entity connectionB)
            : base(connectionA, connectionB)
        {
            // B's orientation expressed in A's frame: qB = qA * rel.
            m_relativeOrientation = Quaternion.Normalize(Quaternion.Conjugate(OrientationOf(connectionA)) * OrientationOf(connectionB));
        }

        public MotorSettingsOrientation Settings
        {
            get { return m_settings; }
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            m_servo = world.CreateConstraint<AngularServo>(a, b);
            m_servo.Initialize(JitterConversions.ToJ(m_relativeOrientation));
            m_jitterConstraints.Add(m_servo);
        }

        internal override void Sync()
        {
            if (!IsRealized)
                return;
            (bool, float) applied = (IsActive, m_settings.MaximumForce);
            if (applied != m_applied)
            {
                m_applied = applied;
                Wake();
            }
            m_servo.IsEnabled = IsActive;
            m_servo.MaximumTorque = JitterConversions.Cap(m_settings.MaximumForce);
        }
    }
}

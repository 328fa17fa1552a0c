// Stand-in for BEPUphysics 0.16's RevoluteMotor: a one-axis motor between two entities about freeAxis. In
// Servomechanism mode it drives the relative angle about the axis to Settings.Servo.Goal (Jitter2 TwistServo, zero
// at the pose the motor was made in); in VelocityMotor mode it drives the relative spin to
// Settings.VelocityMotor.GoalVelocity (Jitter2 AngularMotor). Both are capped by Settings.MaximumForce.
using System;
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;
using JAngularMotor = Jitter2.Dynamics.Constraints.AngularMotor;

namespace BEPUphysics.Constraints.TwoEntity.Motors
{
    public class RevoluteMotor : TwoEntityConstraint
    {
        private readonly MotorSettings1D m_settings = new MotorSettings1D();
        private readonly Vector3 m_localAxisA;
        private readonly Vector3 m_localAxisB;
        private JAngularMotor m_velocityMotor;
        private TwistServo m_servo;
        private (bool, MotorMode, float, float, float) m_applied;

        public RevoluteMotor(Entity connectionA, Entity connectionB, Vector3 freeAxis)
            : base(connectionA, connectionB)
        {
            m_localAxisA = AxisToLocal(connectionA, freeAxis);
            m_localAxisB = AxisToLocal(connectionB, freeAxis);
        }

        public MotorSettings1D Settings
        {
            get { return m_settings; }
        }

        internal override void Realize(World world, RigidBody a, RigidBody b)
        {
            JVector axisA = JitterConversions.ToJ(AxisToWorld(ConnectionA, m_localAxisA));
            JVector axisB = JitterConversions.ToJ(AxisToWorld(ConnectionB, m_localAxisB));
            m_velocityMotor = world.CreateConstraint<JAngularMotor>(a, b);
            m_velocityMotor.Initialize(axisA, axisB);
            m_servo = world.CreateConstraint<TwistServo>(a, b);
            m_servo.Initialize(axisA, axisB, JAngle.FromRadian(0));
            m_jitterConstraints.Add(m_velocityMotor);
            m_jitterConstraints.Add(m_servo);
        }

        internal override void Sync()
        {
            if (!IsRealized)
                return;
            (bool, MotorMode, float, float, float) applied = (IsActive, m_settings.Mode, m_settings.MaximumForce,
                m_settings.Servo.Goal, m_settings.VelocityMotor.GoalVelocity);
            if (applied != m_applied)
            {
                // New goals must move bodies that have fallen asleep.
                m_applied = applied;
                Wake();
            }
            bool servo = m_settings.Mode == MotorMode.Servomechanism;
            float cap = JitterConversions.Cap(m_settings.MaximumForce);
            m_servo.IsEnabled = IsActive && servo;
            m_velocityMotor.IsEnabled = IsActive && !servo;
            if (servo)
            {
                m_servo.MaximumTorque = cap;
                m_servo.TargetAngle = JAngle.FromRadian(WrapAngle(m_settings.Servo.Goal));
            }
            else
            {
                m_velocityMotor.MaximumTorque = float.IsPositiveInfinity(cap) ? float.MaxValue : cap;
                float goal = m_settings.VelocityMotor.GoalVelocity;
                m_velocityMotor.TargetVelocity = float.IsFinite(goal) ? goal : 0;
            }
        }

        /// <summary>TwistServo accepts goals in [-pi, pi] only; the game's goals may wind past that.</summary>
        private static float WrapAngle(float angle)
        {
            if (!float.IsFinite(angle))
                return 0;
            return (float)Math.IEEERemainder(angle, 2 * Math.PI);
        }
    }
}

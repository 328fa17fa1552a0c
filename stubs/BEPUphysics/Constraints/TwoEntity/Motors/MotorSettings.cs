// Stand-in for BEPUphysics 0.16's motor settings: MotorMode, MotorSettings (Mode, MaximumForce), MotorSettings1D
// (Servo.Goal, VelocityMotor.GoalVelocity) and MotorSettingsOrientation. Values are read by the motors each step.
namespace BEPUphysics.Constraints.TwoEntity.Motors
{
    public enum MotorMode
    {
        VelocityMotor,
        Servomechanism
    }

    public abstract class MotorSettings
    {
        internal MotorSettings()
        {
            Mode = MotorMode.VelocityMotor;
            MaximumForce = float.MaxValue;
        }

        public MotorMode Mode { get; set; }

        /// <summary>Cap on the torque the motor may use (float.MaxValue: unlimited).</summary>
        public float MaximumForce { get; set; }
    }

    public class MotorSettings1D : MotorSettings
    {
        private readonly ServoSettings1D m_servo = new ServoSettings1D();
        private readonly VelocityMotorSettings1D m_velocityMotor = new VelocityMotorSettings1D();

        internal MotorSettings1D()
        {
        }

        public ServoSettings1D Servo
        {
            get { return m_servo; }
        }

        public VelocityMotorSettings1D VelocityMotor
        {
            get { return m_velocityMotor; }
        }
    }

    public class MotorSettingsOrientation : MotorSettings
    {
        internal MotorSettingsOrientation()
        {
        }
    }

    public class ServoSettings1D
    {
        internal ServoSettings1D()
        {
        }

        /// <summary>Goal angle in radians, relative to the pose when the motor was made.</summary>
        public float Goal { get; set; }
    }

    public class VelocityMotorSettings1D
    {
        internal VelocityMotorSettings1D()
        {
        }

        /// <summary>Goal relative angular speed about the motor axis, radians per second.</summary>
        public float GoalVelocity { get; set; }
    }
}

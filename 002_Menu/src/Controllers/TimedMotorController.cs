/*
 * Plays back a looping keyframe track on a revolute motor's servo goal. AddState appends
 * (milliseconds, angle) pairs, which must be in ascending time order. Update advances a
 * millisecond timer and linearly interpolates between the keyframes on either side of it.
 */
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Constraints.TwoEntity.Motors;

namespace Controllers
{
    public class TimedMotorController
    {
        private List<int> m_times;
        private List<float> m_angles;
        private RevoluteMotor m_motor;

        private int m_iTimer;
        public TimedMotorController(RevoluteMotor motor)
        {
            m_times = new List<int>();
            m_angles = new List<float>();
            m_motor = motor;
            m_iTimer = 0;
        }

        public void AddState(int time, float val)
        {
            m_times.Add(time);
            m_angles.Add(val);
        }

        public void Update(TimeTracker gameTime)
        {
            m_iTimer += gameTime.ElapsedMilli;
            // The timer wraps at the last keyframe by whole cycles, so the sequence repeats. Last()
            // throws if no state has been added.
            if (m_iTimer >= m_times.Last())
                m_iTimer %= System.Math.Max(1, m_times.Last());
            // Finds the first keyframe later than the timer, a search that relies on the times
            // ascending.
            for (int i = 0; i < m_times.Count; i++)
            {
                if (m_iTimer < m_times[i])
                {
                    // Below the first keyframe the first angle holds.
                    if (i == 0)
                    {
                        m_motor.Settings.Servo.Goal = m_angles[0];
                        break;
                    }
                    // This is the fraction of the way from the previous keyframe: with states (0,
                    // 0) and (1000, 1), a timer of 250 gives 0.25 and a goal of 0.25.
                    float interp = ((float)(m_iTimer - m_times[i - 1])) / ((float)(m_times[i] - m_times[i - 1]));
                    m_motor.Settings.Servo.Goal = m_angles[i-1] + (interp) * (m_angles[i]-m_angles[i-1]);
                    break;
                }
            }
        }
    }
}

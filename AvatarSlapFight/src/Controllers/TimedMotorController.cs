using Renderer;
using System.Collections.Generic;
using System.Linq;


using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.EntityStateManagement;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;

using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity;
using BEPUphysics.Constraints.TwoEntity.Motors;
using Primitives3D;

using BEPUphysics.NarrowPhaseSystems.Pairs;

using Microsoft.Xna.Framework;


using Microsoft.Xna.Framework.Input;

namespace Controllers
{
    /// <summary>
    /// Drives a revolute motor's servo goal through keyframes that repeat on a cycle; times are
    /// milliseconds and must be added in ascending order.
    /// </summary>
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
        
        /// <summary>
        /// The first state should have time 0 and the last sets the cycle length; with no states
        /// Update throws because Last() has nothing to return.
        /// </summary>
        public void AddState(int time, float val)
        {
            m_times.Add(time);
            m_angles.Add(val);
        }

        public void Update(TimeTracker gameTime)
        {
            m_iTimer += gameTime.ElapsedMilli;
            if (m_iTimer >= m_times.Last())
            {
                // Whole cycles are taken off, so even a frame longer than a full cycle lands
                // inside it.
                m_iTimer %= System.Math.Max(1, m_times.Last());
            }
            for (int i = 0; i < m_times.Count; i++)
            {
                if(m_iTimer < m_times[i])
                {
                    // Linear blend between the two keyframes around the timer; with states (0, 0)
                    // and (1000, 2), a timer of 250 gives t = 0.25 and angle 0.5. Below the first
                    // time the first angle holds.
                    if (i == 0)
                    {
                        m_motor.Settings.Servo.Goal = m_angles[0];
                        break;
                    }
                    float t =(float)(m_iTimer - m_times[i - 1]) / (float)(m_times[i] - m_times[i - 1]);

                    float angle = m_angles[i - 1] + t * (m_angles[i] - m_angles[i - 1]);

                    m_motor.Settings.Servo.Goal = angle;
                    break;
                }
            }
        }
    }
}

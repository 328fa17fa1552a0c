using Renderer;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;



namespace Controllers
{
    //This is a very basic linear keyframe interpolator
    public class TimedVector3Tool
    {
        /// <summary>
        /// Milliseconds into the current cycle; wraps back into the cycle once it passes the last
        /// keyframe time.
        /// </summary>
        int m_iTimer;
        List<int> m_times;
        List<Vector3> m_angles;

        public TimedVector3Tool()
        {
            m_iTimer = 0;
            m_times = new List<int>();
            m_angles = new List<Vector3>();

            // Seed keyframe at time 0 with a zero vector, so every cycle starts from zero and
            // GetVal always has an i - 1 to read.
            m_times.Add(0);
            m_angles.Add(new Vector3());
        }
        /// <summary>
        /// Offset is relative to the previous keyframe; times 0 then 100, 200 give absolute times
        /// 0, 100, 300.
        /// </summary>
        public void AddState(int offset, Vector3 pos)
        {
            if (m_times.Count > 0)
            {
                offset += m_times.Last();
            }

            m_times.Add(offset);
            m_angles.Add(pos);
        }

        public Vector3 GetVal(TimeTracker gameTime)
        {
            m_iTimer += gameTime.ElapsedMilli;
            if (m_iTimer >= m_times.Last())
            {
                // Whole cycles are taken off, so even a frame longer than the cycle lands inside
                // it (with only the seed keyframe the timer stays at 0).
                m_iTimer %= System.Math.Max(1, m_times.Last());
            }

            for (int i = 0; i < m_times.Count; ++i)
            {
                if (m_iTimer < m_times[i])
                {
                    // With keyframes at 100 and 300 and the timer at 150, t = 50 / 200 = 0.25.
                    float t = (float)(m_iTimer - m_times[i - 1]) / (float)(m_times[i] - m_times[i - 1]);
                    return m_angles[i - 1] + t *(m_angles[i] - m_angles[i - 1]);
                }
            }

            // Reached when only the seed keyframe exists.
            return new Vector3();
        }
    }
}

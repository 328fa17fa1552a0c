/*
 * A keyframe track of Vector3 values keyed by accumulated milliseconds. AddState appends a key
 * placed a given offset after the previous key. GetVal advances an internal timer by each frame's
 * elapsed time and blends linearly between the two keys around it. The constructor always adds a
 * zero vector at time 0, so any key found later has a predecessor.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Controllers
{
    public class TimedVector3Tool
    {
        int m_iTimer;
        List<int> m_times;
        List<Vector3> m_angles;
        public TimedVector3Tool() {
            m_iTimer = 0;
            m_times = new List<int>();
            m_angles = new List<Vector3>();

            m_times.Add(0);
            m_angles.Add(new Vector3());
        }
        /// <summary>
        /// The offset is relative to the last key, so AddState(500) and then AddState(300) give key
        /// times 500 and 800.
        /// </summary>
        public void AddState(int offset, Vector3 pos) {
            if (m_times.Count > 0)
                offset += m_times.Last<int>();

            m_times.Add(offset);
            m_angles.Add(pos);
        }
        public Vector3 GetVal(TimeTracker gameTime) {
            m_iTimer += gameTime.ElapsedMilli;
            // Wraps by whole cycles; with keys 0, 500, 800 and timer 900 it becomes 100, and 1700
            // also becomes 100. The wrap also ensures the search below finds a later key.
            if(m_iTimer >= m_times.Last<int>()){
                m_iTimer %= System.Math.Max(1, m_times.Last<int>());
            }
            for (int i = 0; i < m_times.Count; i++) {
                if (m_iTimer < m_times[i]) {
                    // With keys 0 and 500 holding zero and (1,0,0), a timer of 100 gives amount
                    // 0.2 and returns (0.2,0,0).
                    float amount = (float)(m_iTimer - m_times[i-1])/(float)(m_times[i]-m_times[i-1]);
                    return m_angles[i-1] + amount * (m_angles[i]- m_angles[i-1]);
                }
            }
            // Reached when only the initial key exists, because the timer then wraps to 0 and no
            // key time is above it.
            return new Vector3();

        }
    }
}

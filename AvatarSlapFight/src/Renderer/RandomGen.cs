using System;

namespace Renderer
{
    /// <summary>
    /// Shared random numbers.
    /// </summary>
    public static class RandomGen
    {
        private static Random m_random = new Random();

        /// <summary>
        /// A float between min and max.
        /// </summary>
        public static float GetRand(float min, float max)
        {
            return min + (float)m_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// An int from min up to but not including max, so GetRandInt(0, list.Count) is an index.
        /// </summary>
        public static int GetRandInt(int min, int max)
        {
            return m_random.Next(min, max);
        }
    }
}

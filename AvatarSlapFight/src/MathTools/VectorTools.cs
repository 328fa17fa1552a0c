using System;
using Microsoft.Xna.Framework;

namespace MathTools
{
    /// <summary>
    /// Small vector helpers.
    /// </summary>
    public static class VectorTools
    {
        /// <summary>
        /// Angle of v in radians, counter-clockwise from the +X axis: (1, 0) gives 0, (0, 1) gives
        /// Pi / 2 and (-1, 0) gives Pi.
        /// </summary>
        public static float GetAngleFromVector(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }
    }
}

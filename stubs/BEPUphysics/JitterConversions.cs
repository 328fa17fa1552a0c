// Stand-in helper for the BEPUphysics 0.16 replacement: converts between XNA (MonoGame) math types and Jitter2's.
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    internal static class JitterConversions
    {
        internal static JVector ToJ(Vector3 v)
        {
            return new JVector(v.X, v.Y, v.Z);
        }

        internal static Vector3 ToX(JVector v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        internal static JQuaternion ToJ(Quaternion q)
        {
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        internal static Quaternion ToX(JQuaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        /// <summary>Maps BEPU's "unlimited" (float.MaxValue) force caps to Jitter2's infinity.</summary>
        internal static float Cap(float maximumForce)
        {
            if (float.IsNaN(maximumForce) || maximumForce < 0)
                return 0;
            return maximumForce >= float.MaxValue ? float.PositiveInfinity : maximumForce;
        }
    }
}

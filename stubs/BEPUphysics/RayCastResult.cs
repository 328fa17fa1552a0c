// Stand-in for BEPUphysics 0.16's RayCastResult and RayHit: the first hit of Space.RayCast.
using BEPUphysics.BroadPhaseSystems;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>What a ray hit (an entity's EntityCollidable) and where.</summary>
    public struct RayCastResult
    {
        public RayHit HitData;
        public BroadPhaseEntry HitObject;

        internal RayCastResult(RayHit hitData, BroadPhaseEntry hitObject)
        {
            HitData = hitData;
            HitObject = hitObject;
        }
    }

    /// <summary>Hit point and ray parameter T (hit = origin + T * direction).</summary>
    public struct RayHit
    {
        public Vector3 Location;
        public float T;
    }
}

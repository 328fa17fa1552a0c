// Stand-in for BEPUphysics 0.16's EntityRotator: while IsUpdating, each Space.Update sets its Entity's angular
// velocity so that it turns to TargetOrientation in that step. Entity can be re-targeted at any time.
using System;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Paths.PathFollowing
{
    public class EntityRotator : ISpaceObject
    {
        internal Space m_space;

        public EntityRotator(Entity e)
        {
            Entity = e;
            TargetOrientation = e != null ? e.Orientation : Quaternion.Identity;
            IsUpdating = true;
        }

        public Entity Entity { get; set; }

        public Quaternion TargetOrientation { get; set; }

        public bool IsUpdating { get; set; }

        internal void Update(float dt)
        {
            Entity e = Entity;
            if (!IsUpdating || e == null || e.m_body == null || e.m_space != m_space)
                return;
            e.AngularVelocity = AngularVelocityTo(e.Orientation, TargetOrientation, dt);
        }

        /// <summary>World-space angular velocity that turns 'from' into 'to' in dt seconds (shortest way).</summary>
        internal static Vector3 AngularVelocityTo(Quaternion from, Quaternion to, float dt)
        {
            if (to.LengthSquared() < 1e-12f)
                return Vector3.Zero;
            // to = delta * from, so delta = to * conjugate(from) (Hamilton product, world frame).
            Quaternion delta = Quaternion.Normalize(to) * Quaternion.Conjugate(Quaternion.Normalize(from));
            if (delta.W < 0)
                delta = -delta;
            Vector3 v = new Vector3(delta.X, delta.Y, delta.Z);
            float sinHalf = v.Length();
            if (sinHalf < 1e-7f)
                return Vector3.Zero;
            float angle = 2f * (float)Math.Atan2(sinHalf, delta.W);
            return v / sinHalf * (angle / dt);
        }
    }
}

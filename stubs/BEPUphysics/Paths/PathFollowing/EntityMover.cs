// Stand-in for BEPUphysics 0.16's EntityMover: while IsUpdating, each Space.Update sets its Entity's linear velocity
// so that it reaches TargetPosition in that step. Entity can be re-targeted at any time.
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Paths.PathFollowing
{
    public class EntityMover : ISpaceObject
    {
        internal Space m_space;

        public EntityMover(Entity e)
        {
            Entity = e;
            TargetPosition = e != null ? e.Position : Vector3.Zero;
            IsUpdating = true;
        }

        public Entity Entity { get; set; }

        public Vector3 TargetPosition { get; set; }

        public bool IsUpdating { get; set; }

        internal void Update(float dt)
        {
            Entity e = Entity;
            if (!IsUpdating || e == null || e.m_body == null || e.m_space != m_space)
                return;
            e.LinearVelocity = (TargetPosition - e.Position) / dt;
        }
    }
}

// Stand-in for BEPUphysics 0.16's EntityCollidable: an entity's collision proxy (rules, events, shape). Ray casts
// return it as HitObject.
using BEPUphysics.Collidables.Events;
using BEPUphysics.CollisionShapes;
using BEPUphysics.Entities;

namespace BEPUphysics.Collidables.MobileCollidables
{
    public class EntityCollidable : Collidable
    {
        private readonly Entity m_entity;
        private readonly ContactEventManager<EntityCollidable> m_events = new ContactEventManager<EntityCollidable>();
        private readonly EntityShape m_shape;

        internal EntityCollidable(Entity entity)
        {
            m_entity = entity;
            // Unlike BEPUphysics, where Shape is the entity's own collision shape, this stub wraps
            // the entity and rebuilds a Jitter2 shape on each ComputeCenter call.
            m_shape = new EntityShape(entity);
        }

        public Entity Entity
        {
            get { return m_entity; }
        }

        public ContactEventManager<EntityCollidable> Events
        {
            get { return m_events; }
        }

        public EntityShape Shape
        {
            get { return m_shape; }
        }
    }
}

// Stand-in for BEPUphysics 0.16's EntityShape: an entity's collision shape, asked for its local centre of mass.
using BEPUphysics.Entities;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.CollisionShapes
{
    public class EntityShape
    {
        private readonly Entity m_entity;

        internal EntityShape(Entity entity)
        {
            m_entity = entity;
        }

        /// <summary>Centre of mass in the entity's local space (the prefab shapes are centred on it).</summary>
        public virtual Vector3 ComputeCenter()
        {
            m_entity.CreateShape().CalculateMassInertia(out JSymmetricMatrix inertia, out JVector com, out float mass);
            return JitterConversions.ToX(com);
        }
    }
}

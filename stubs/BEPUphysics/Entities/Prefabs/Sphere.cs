// Stand-in for BEPUphysics 0.16's Sphere prefab: a sphere entity (Jitter2 SphereShape); Radius reshapes it.
using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities.Prefabs
{
    public class Sphere : Entity
    {
        private float m_radius;

        /// <summary>Dynamic sphere.</summary>
        public Sphere(Vector3 position, float radius, float mass)
            : base(position, mass)
        {
            m_radius = radius;
        }

        public float Radius
        {
            get { return m_radius; }
            set { m_radius = value; ShapeChanged(); }
        }

        internal override RigidBodyShape CreateShape()
        {
            return new SphereShape(PrefabSize.Positive(m_radius));
        }
    }
}

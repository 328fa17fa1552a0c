// Stand-in for BEPUphysics 0.16's Cone prefab: a Y-axis cone entity (Jitter2 ConeShape, centred on its centre of
// mass a quarter of the height above the base).
using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities.Prefabs
{
    public class Cone : Entity
    {
        private float m_height, m_radius;

        /// <summary>Dynamic cone: height before radius.</summary>
        public Cone(Vector3 position, float height, float radius, float mass)
            : base(position, mass)
        {
            m_height = height;
            m_radius = radius;
        }

        public float Height
        {
            get { return m_height; }
            set { m_height = value; ShapeChanged(); }
        }

        public float Radius
        {
            get { return m_radius; }
            set { m_radius = value; ShapeChanged(); }
        }

        internal override RigidBodyShape CreateShape()
        {
            return new ConeShape(PrefabSize.Positive(m_radius), PrefabSize.Positive(m_height));
        }
    }
}

// Stand-in for BEPUphysics 0.16's Cylinder prefab: a Y-axis cylinder entity (Jitter2 CylinderShape).
using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities.Prefabs
{
    public class Cylinder : Entity
    {
        private float m_height, m_radius;

        /// <summary>Dynamic cylinder: height before radius.</summary>
        public Cylinder(Vector3 position, float height, float radius, float mass)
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
            // Both sizes pass through PrefabSize, so a zero radius gives a 0.001 cylinder, where
            // BEPUphysics would use the value as given.
            return new CylinderShape(PrefabSize.Positive(m_height), PrefabSize.Positive(m_radius));
        }
    }
}

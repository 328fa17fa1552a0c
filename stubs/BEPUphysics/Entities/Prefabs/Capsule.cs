// Stand-in for BEPUphysics 0.16's Capsule prefab: a Y-axis capsule entity (Jitter2 CapsuleShape); Length is the
// cylindrical part between the two half-spheres.
using System;
using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities.Prefabs
{
    public class Capsule : Entity
    {
        private float m_length, m_radius;

        /// <summary>Dynamic capsule: length before radius.</summary>
        public Capsule(Vector3 position, float length, float radius, float mass)
            : base(position, mass)
        {
            m_length = length;
            m_radius = radius;
        }

        public float Length
        {
            get { return m_length; }
            set { m_length = value; ShapeChanged(); }
        }

        public float Radius
        {
            get { return m_radius; }
            set { m_radius = value; ShapeChanged(); }
        }

        internal override RigidBodyShape CreateShape()
        {
            return new CapsuleShape(PrefabSize.Positive(m_radius), Math.Abs(m_length));
        }
    }
}

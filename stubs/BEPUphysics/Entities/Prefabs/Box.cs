// Stand-in for BEPUphysics 0.16's Box prefab: a box entity (Jitter2 BoxShape); size setters reshape it.
using System;
using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities.Prefabs
{
    public class Box : Entity
    {
        private float m_width, m_height, m_length;

        /// <summary>Kinematic box.</summary>
        public Box(Vector3 position, float width, float height, float length)
            : base(position)
        {
            m_width = width;
            m_height = height;
            m_length = length;
        }

        /// <summary>Dynamic box.</summary>
        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(position, mass)
        {
            m_width = width;
            m_height = height;
            m_length = length;
        }

        public float Width
        {
            get { return m_width; }
            set { m_width = value; ShapeChanged(); }
        }

        public float Height
        {
            get { return m_height; }
            set { m_height = value; ShapeChanged(); }
        }

        public float Length
        {
            get { return m_length; }
            set { m_length = value; ShapeChanged(); }
        }

        public float HalfHeight
        {
            get { return m_height * 0.5f; }
        }

        internal override RigidBodyShape CreateShape()
        {
            return new BoxShape(PrefabSize.Positive(m_width), PrefabSize.Positive(m_height), PrefabSize.Positive(m_length));
        }
    }

    /// <summary>Jitter2 rejects zero or negative sizes; the game's scaling tools can reach them.</summary>
    internal static class PrefabSize
    {
        internal static float Positive(float size)
        {
            // Negative sizes take their absolute value and anything at or below 0.001 becomes
            // 0.001 (-2 gives 2, 0 gives 0.001). BEPUphysics prefabs apply no such clamp and use
            // the size as given.
            float s = Math.Abs(size);
            return s > 0.001f ? s : 0.001f;
        }
    }
}

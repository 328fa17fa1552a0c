// Stand-in for BEPUphysics 0.16's Material: friction of an entity. Jitter2 has one coefficient per body, the mean
// of the static and kinetic values.
using BEPUphysics.Entities;

namespace BEPUphysics.Materials
{
    public class Material
    {
        private readonly Entity m_owner;
        private float m_staticFriction = 0.6f;
        private float m_kineticFriction = 0.3f;

        internal Material(Entity owner)
        {
            m_owner = owner;
        }

        public float StaticFriction
        {
            get { return m_staticFriction; }
            set { m_staticFriction = value; m_owner.ApplyFriction(); }
        }

        public float KineticFriction
        {
            get { return m_kineticFriction; }
            set { m_kineticFriction = value; m_owner.ApplyFriction(); }
        }

        internal float Friction
        {
            get { return System.Math.Max(0f, (m_staticFriction + m_kineticFriction) * 0.5f); }
        }
    }
}

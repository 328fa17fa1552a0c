// Stand-in for BEPUphysics 0.16's EntityBufferedStates and InterpolatedStatesAccessor. Jitter2 is stepped once per
// Space.Update with no render interpolation, so the "interpolated" state is the entity's current state.
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;

namespace BEPUphysics.EntityStateManagement
{
    public class EntityBufferedStates
    {
        private readonly InterpolatedStatesAccessor m_interpolatedStates;

        internal EntityBufferedStates(Entity entity)
        {
            m_interpolatedStates = new InterpolatedStatesAccessor(entity);
        }

        public InterpolatedStatesAccessor InterpolatedStates
        {
            get { return m_interpolatedStates; }
        }
    }

    public class InterpolatedStatesAccessor
    {
        private readonly Entity m_entity;

        internal InterpolatedStatesAccessor(Entity entity)
        {
            m_entity = entity;
        }

        public Vector3 Position
        {
            get { return m_entity.Position; }
        }

        public Matrix3X3 OrientationMatrix
        {
            get { return m_entity.OrientationMatrix; }
        }
    }
}

// Stand-in for BEPUphysics 0.16's ForceUpdater: Space.ForceUpdater.Gravity, written through to the Jitter2 world.
using Jitter2;
using Microsoft.Xna.Framework;

namespace BEPUphysics.OtherSpaceStages
{
    public class ForceUpdater
    {
        private readonly World m_world;

        internal ForceUpdater(World world)
        {
            m_world = world;
        }

        public Vector3 Gravity
        {
            get { return JitterConversions.ToX(m_world.Gravity); }
            set { m_world.Gravity = JitterConversions.ToJ(value); }
        }
    }
}

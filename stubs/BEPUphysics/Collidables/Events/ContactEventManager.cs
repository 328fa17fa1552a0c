// Stand-in for BEPUphysics 0.16's ContactEventManager<T> and InitialCollisionDetectedEventHandler<T>: the event
// raised once when a pair starts touching (Space fires it after each step).
using BEPUphysics.Collidables;

namespace BEPUphysics.Collidables.Events
{
    public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public class ContactEventManager<T>
    {
        internal ContactEventManager()
        {
        }

        public event InitialCollisionDetectedEventHandler<T> InitialCollisionDetected;

        internal void RaiseInitialCollisionDetected(T sender, Collidable other, CollidablePairHandler pair)
        {
            InitialCollisionDetectedEventHandler<T> handler = InitialCollisionDetected;
            if (handler != null)
                handler(sender, other, pair);
        }
    }
}

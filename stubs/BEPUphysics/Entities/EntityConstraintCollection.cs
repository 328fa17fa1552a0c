// Stand-in for BEPUphysics 0.16's EntityConstraintCollection and EntitySolverUpdateableCollection: the constraints
// touching an entity, enumerated by the game (foreach). Each is a snapshot taken when the property is read.
using System.Collections;
using System.Collections.Generic;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity;

namespace BEPUphysics.Entities
{
    public class EntityConstraintCollection : IEnumerable<TwoEntityConstraint>
    {
        private readonly List<TwoEntityConstraint> m_items;

        internal EntityConstraintCollection(List<TwoEntityConstraint> items)
        {
            m_items = items;
        }

        public IEnumerator<TwoEntityConstraint> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    public class EntitySolverUpdateableCollection : IEnumerable<EntitySolverUpdateable>
    {
        private readonly List<EntitySolverUpdateable> m_items;

        internal EntitySolverUpdateableCollection(List<EntitySolverUpdateable> items)
        {
            m_items = items;
        }

        public IEnumerator<EntitySolverUpdateable> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }
}

// Stand-in for BEPUphysics 0.16's SolverUpdateable: base of every constraint. While in a Space whose entities are
// all present, the constraint is "realized" as one or more Jitter2 constraints; IsActive enables or disables them.
using System.Collections.Generic;
using Jitter2;
using Jitter2.Dynamics.Constraints;

namespace BEPUphysics.SolverSystems
{
    public abstract class SolverUpdateable : ISpaceObject
    {
        private bool m_isActive = true;
        internal Space m_space;
        internal readonly List<Constraint> m_jitterConstraints = new List<Constraint>();

        internal SolverUpdateable()
        {
        }

        public bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive == value)
                    return;
                m_isActive = value;
                if (IsRealized)
                {
                    Sync();
                    Wake();
                }
            }
        }

        internal bool IsRealized
        {
            get { return m_jitterConstraints.Count > 0; }
        }

        /// <summary>Creates the Jitter2 constraints if everything they need is in the world; true when done.</summary>
        internal abstract bool TryRealize(World world);

        internal void Unrealize(World world)
        {
            foreach (Constraint c in m_jitterConstraints)
            {
                if (c.IsValid)
                    world.Remove(c);
            }
            m_jitterConstraints.Clear();
        }

        /// <summary>Wakes the dynamic bodies involved, so a changed constraint acts on sleeping bodies too.</summary>
        internal virtual void Wake()
        {
        }

        /// <summary>Pushes the BEPU-side settings (active state, goals, force caps) to the Jitter2 constraints.</summary>
        internal virtual void Sync()
        {
            foreach (Constraint c in m_jitterConstraints)
                c.IsEnabled = m_isActive;
        }
    }
}

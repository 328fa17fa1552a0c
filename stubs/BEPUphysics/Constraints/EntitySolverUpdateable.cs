// Stand-in for BEPUphysics 0.16's EntitySolverUpdateable: a constraint attached to entities (a null entity means
// the world). Also holds the helpers that pin anchors and axes in each entity's local frame at construction.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BEPUphysics.Entities;
using BEPUphysics.SolverSystems;
using Jitter2;
using Jitter2.Dynamics;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints
{
    public abstract class EntitySolverUpdateable : SolverUpdateable
    {
        private readonly Entity m_entityA;
        private readonly Entity m_entityB;
        private readonly ReadOnlyCollection<Entity> m_involvedEntities;

        internal EntitySolverUpdateable(Entity entityA, Entity entityB)
        {
            m_entityA = entityA;
            m_entityB = entityB;
            List<Entity> involved = new List<Entity>();
            if (entityA != null)
                involved.Add(entityA);
            if (entityB != null && entityB != entityA)
                involved.Add(entityB);
            m_involvedEntities = new ReadOnlyCollection<Entity>(involved);
        }

        public ReadOnlyCollection<Entity> InvolvedEntities
        {
            get { return m_involvedEntities; }
        }

        internal Entity EntityA
        {
            get { return m_entityA; }
        }

        internal Entity EntityB
        {
            get { return m_entityB; }
        }

        /// <summary>
        /// Unlike BEPUphysics, which solves its constraints with its own solver, this stub only
        /// turns the constraint into Jitter2 constraints. It does so once both entities are in this
        /// space; a null entity stands for the world and is bound to Jitter2's NullBody. A
        /// constraint whose two connections are the same entity, or both null, is never realized.
        /// </summary>
        internal override bool TryRealize(World world)
        {
            if (m_entityA == m_entityB)
                return false;
            if (!IsInWorld(m_entityA) || !IsInWorld(m_entityB))
                return false;
            RigidBody a = m_entityA != null ? m_entityA.m_body : world.NullBody;
            RigidBody b = m_entityB != null ? m_entityB.m_body : world.NullBody;
            Realize(world, a, b);
            Sync();
            return true;
        }

        internal override void Wake()
        {
            foreach (Entity e in m_involvedEntities)
            {
                if (e.m_body != null && e.IsDynamic)
                    e.m_body.SetActivationState(true);
            }
        }

        private bool IsInWorld(Entity e)
        {
            return e == null || (e.m_body != null && e.m_space == m_space);
        }

        /// <summary>Creates the Jitter2 constraints between the two bodies and adds them to m_jitterConstraints.</summary>
        internal abstract void Realize(World world, RigidBody a, RigidBody b);

        internal static Vector3 PointToLocal(Entity e, Vector3 worldPoint)
        {
            if (e == null)
                return worldPoint;
            return Vector3.Transform(worldPoint - e.Position, Quaternion.Conjugate(e.Orientation));
        }

        internal static Vector3 PointToWorld(Entity e, Vector3 localPoint)
        {
            if (e == null)
                return localPoint;
            return e.Position + Vector3.Transform(localPoint, e.Orientation);
        }

        internal static Vector3 AxisToLocal(Entity e, Vector3 worldAxis)
        {
            Vector3 axis = SafeAxis(worldAxis);
            return e == null ? axis : Vector3.Transform(axis, Quaternion.Conjugate(e.Orientation));
        }

        internal static Vector3 AxisToWorld(Entity e, Vector3 localAxis)
        {
            return e == null ? localAxis : Vector3.Transform(localAxis, e.Orientation);
        }

        /// <summary>Unit axis; a zero or non-finite axis (Jitter2 rejects those) becomes the X axis.</summary>
        internal static Vector3 SafeAxis(Vector3 axis)
        {
            float length = axis.Length();
            if (!(length > 1e-6f) || float.IsInfinity(length))
                return Vector3.UnitX;
            return axis / length;
        }

        internal static Quaternion OrientationOf(Entity e)
        {
            return e == null ? Quaternion.Identity : e.Orientation;
        }
    }
}

// Stand-in for BEPUphysics 0.16's Space: the physics world, backed by a Jitter2 World. Update steps it by 1/60 s
// after driving the EntityMovers/EntityRotators and pushing constraint settings; afterwards it raises
// InitialCollisionDetected once for every pair that started touching. Pairs where either Personal rule is NoSolver
// are found by the narrow phase but their contacts are discarded, so they pass through each other. RayCast returns
// the first entity hit.
using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using BEPUphysics.OtherSpaceStages;
using BEPUphysics.Paths.PathFollowing;
using BEPUphysics.SolverSystems;
using BEPUphysics.Threading;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// Keeps the entities, constraints, movers and rotators on a Jitter2 World. Add and Remove
    /// attach and detach entities, and a constraint is turned into Jitter2 constraints only once
    /// the entities it needs are present, so RealizePending retries the waiting constraints after
    /// each entity Add and at the start of each Update. Collision pairs are gathered under
    /// m_pairLock during the step, from Jitter2's begin-collide callback and from the narrow-phase
    /// filter, and their events are raised after the step. NoSolver pairs are tracked across steps
    /// by swapping two sets, so their event fires only when a pair is found that was not touching
    /// the step before.
    /// </summary>
    public class Space : IDisposable
    {
        /// <summary>Length of one Update, in seconds.</summary>
        internal const float TimeStep = 1f / 60f;

        private readonly World m_world;
        private readonly ForceUpdater m_forceUpdater;
        private readonly Solver m_solver = new Solver();
        private readonly SimulationThreadManager m_threadManager = new SimulationThreadManager();

        private readonly List<Entity> m_entities = new List<Entity>();
        private readonly List<SolverUpdateable> m_constraints = new List<SolverUpdateable>();
        private readonly List<EntityMover> m_movers = new List<EntityMover>();
        private readonly List<EntityRotator> m_rotators = new List<EntityRotator>();

        // Collision bookkeeping: pairs are stored with the lower entity id first.
        private readonly object m_pairLock = new object();
        private HashSet<(Entity, Entity)> m_noSolverTouching = new HashSet<(Entity, Entity)>();
        private HashSet<(Entity, Entity)> m_noSolverFound = new HashSet<(Entity, Entity)>();
        private readonly List<(Entity, Entity)> m_begun = new List<(Entity, Entity)>();
        private readonly Action<Arbiter> m_beginCollide;
        private bool m_disposed;

        public Space()
        {
            m_world = new World();
            m_world.NarrowPhaseFilter = new NoSolverFilter(this);
            // Substeps keep jointed ragdolls steady enough to come to rest.
            m_world.SubstepCount = 4;
            m_forceUpdater = new ForceUpdater(m_world);
            m_beginCollide = OnBeginCollide;
        }

        public ForceUpdater ForceUpdater
        {
            get { return m_forceUpdater; }
        }

        public Solver Solver
        {
            get { return m_solver; }
        }

        public IThreadManager ThreadManager
        {
            get { return m_threadManager; }
        }

        /// <summary>Adds an entity, a constraint or solver group, an EntityMover or an EntityRotator.</summary>
        public void Add(ISpaceObject spaceObject)
        {
            if (spaceObject is Entity entity)
            {
                if (entity.m_space == this)
                    return;
                if (entity.m_space != null)
                    throw new ArgumentException("The entity already belongs to another space.");
                entity.Attach(this, m_world, m_beginCollide);
                m_entities.Add(entity);
                // Constraints added earlier that were waiting for this entity.
                RealizePending();
            }
            else if (spaceObject is SolverUpdateable constraint)
            {
                if (constraint.m_space == this)
                    return;
                if (constraint.m_space != null)
                    throw new ArgumentException("The constraint already belongs to another space.");
                constraint.m_space = this;
                m_constraints.Add(constraint);
                if (constraint is Constraints.EntitySolverUpdateable attached)
                {
                    foreach (Entity e in attached.InvolvedEntities)
                        e.m_solverUpdateables.Add(attached);
                }
                constraint.TryRealize(m_world);
            }
            else if (spaceObject is EntityMover mover)
            {
                if (!m_movers.Contains(mover))
                {
                    mover.m_space = this;
                    m_movers.Add(mover);
                }
            }
            else if (spaceObject is EntityRotator rotator)
            {
                if (!m_rotators.Contains(rotator))
                {
                    rotator.m_space = this;
                    m_rotators.Add(rotator);
                }
            }
            else if (spaceObject != null)
            {
                // Only entities, constraints, EntityMovers and EntityRotators are supported here.
                // BEPU's Space also accepts static collidables such as StaticMesh and Terrain,
                // which this stub rejects with this exception.
                throw new ArgumentException("Unsupported space object: " + spaceObject.GetType().Name);
            }
        }

        /// <summary>Removes what Add added; removing something that is not in this space does nothing.</summary>
        public void Remove(ISpaceObject spaceObject)
        {
            if (spaceObject is Entity entity)
            {
                if (entity.m_space != this)
                    return;
                // Its constraints stay in the space, waiting until the entity comes back.
                foreach (Constraints.EntitySolverUpdateable c in entity.m_solverUpdateables)
                    c.Unrealize(m_world);
                entity.Detach(m_world, m_beginCollide, true);
                m_entities.Remove(entity);
                lock (m_pairLock)
                {
                    m_noSolverTouching.RemoveWhere(p => p.Item1 == entity || p.Item2 == entity);
                }
            }
            else if (spaceObject is SolverUpdateable constraint)
            {
                if (constraint.m_space != this)
                    return;
                constraint.Unrealize(m_world);
                constraint.m_space = null;
                m_constraints.Remove(constraint);
                if (constraint is Constraints.EntitySolverUpdateable attached)
                {
                    foreach (Entity e in attached.InvolvedEntities)
                        e.m_solverUpdateables.Remove(attached);
                }
            }
            else if (spaceObject is EntityMover mover)
            {
                if (m_movers.Remove(mover))
                    mover.m_space = null;
            }
            else if (spaceObject is EntityRotator rotator)
            {
                if (m_rotators.Remove(rotator))
                    rotator.m_space = null;
            }
        }

        /// <summary>Steps the simulation by 1/60 s and raises the collision events of the step.</summary>
        public void Update()
        {
            if (m_disposed)
                return;
            RealizePending();
            foreach (EntityMover mover in m_movers)
                mover.Update(TimeStep);
            foreach (EntityRotator rotator in m_rotators)
                rotator.Update(TimeStep);
            foreach (SolverUpdateable constraint in m_constraints)
            {
                if (constraint.IsRealized)
                    constraint.Sync();
            }

            m_world.Step(TimeStep, false);

            RaiseCollisionEvents();
        }

        /// <summary>First entity hit by the ray.</summary>
        public bool RayCast(Ray ray, out RayCastResult result)
        {
            return RayCast(ray, float.MaxValue, null, out result);
        }

        /// <summary>
        /// First entity hit by the ray within maximumLength (in units of the ray direction's length) that the filter
        /// accepts. HitData.T is the hit's ray parameter: Location = Position + T * Direction.
        /// </summary>
        public bool RayCast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, out RayCastResult result)
        {
            result = new RayCastResult();
            if (m_disposed)
                return false;
            DynamicTree.RayCastFilterPre pre = proxy =>
            {
                // Only proxies whose rigid body is tagged with an Entity can be hit, unlike BEPU,
                // whose RayCast also tests static collidables in the broad phase. The filter is
                // given the entity's CollisionInformation.
                Entity e = EntityOf(proxy);
                return e != null && (filter == null || filter(e.CollisionInformation));
            };
            JVector origin = JitterConversions.ToJ(ray.Position);
            JVector direction = JitterConversions.ToJ(ray.Direction);
            bool hit = m_world.DynamicTree.RayCast(origin, direction, maximumLength, pre, null,
                out IDynamicTreeProxy hitProxy, out JVector normal, out float lambda);
            if (!hit)
                return false;
            Entity hitEntity = EntityOf(hitProxy);
            if (hitEntity == null)
                return false;
            RayHit data = new RayHit();
            data.T = lambda;
            data.Location = ray.Position + lambda * ray.Direction;
            result = new RayCastResult(data, hitEntity.CollisionInformation);
            return true;
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            foreach (SolverUpdateable constraint in m_constraints)
            {
                constraint.m_jitterConstraints.Clear();
                constraint.m_space = null;
                if (constraint is Constraints.EntitySolverUpdateable attached)
                {
                    foreach (Entity e in attached.InvolvedEntities)
                        e.m_solverUpdateables.Remove(attached);
                }
            }
            foreach (Entity entity in m_entities)
                entity.Detach(m_world, m_beginCollide, false);
            m_constraints.Clear();
            m_entities.Clear();
            m_movers.Clear();
            m_rotators.Clear();
            m_world.Dispose();
        }

        private void RealizePending()
        {
            foreach (SolverUpdateable constraint in m_constraints)
            {
                if (!constraint.IsRealized)
                    constraint.TryRealize(m_world);
            }
        }

        private static Entity EntityOf(IDynamicTreeProxy proxy)
        {
            RigidBodyShape shape = proxy as RigidBodyShape;
            if (shape == null || shape.RigidBody == null)
                return null;
            return shape.RigidBody.Tag as Entity;
        }

        private static (Entity, Entity) PairKey(Entity a, Entity b)
        {
            return a.m_id < b.m_id ? (a, b) : (b, a);
        }

        private static bool IsNoSolver(Entity a, Entity b)
        {
            return a.CollisionInformation.CollisionRules.Personal >= CollisionRule.NoSolver ||
                   b.CollisionInformation.CollisionRules.Personal >= CollisionRule.NoSolver;
        }

        /// <summary>Jitter2 raises this when a pair with a real contact response starts touching.</summary>
        private void OnBeginCollide(Arbiter arbiter)
        {
            Entity a = arbiter.Body1 != null ? arbiter.Body1.Tag as Entity : null;
            Entity b = arbiter.Body2 != null ? arbiter.Body2.Tag as Entity : null;
            if (a == null || b == null || a == b)
                return;
            lock (m_pairLock)
            {
                m_begun.Add(PairKey(a, b));
            }
        }

        /// <summary>Called by the narrow phase for each contact found; NoSolver pairs are recorded and discarded.</summary>
        private bool FilterContact(RigidBodyShape shapeA, RigidBodyShape shapeB)
        {
            Entity a = shapeA.RigidBody != null ? shapeA.RigidBody.Tag as Entity : null;
            Entity b = shapeB.RigidBody != null ? shapeB.RigidBody.Tag as Entity : null;
            if (a == null || b == null || a == b || !IsNoSolver(a, b))
                return true;
            lock (m_pairLock)
            {
                m_noSolverFound.Add(PairKey(a, b));
            }
            return false;
        }

        private void RaiseCollisionEvents()
        {
            List<(Entity, Entity)> started = new List<(Entity, Entity)>();
            lock (m_pairLock)
            {
                HashSet<(Entity, Entity)> seen = new HashSet<(Entity, Entity)>();
                foreach ((Entity, Entity) pair in m_begun)
                {
                    if (seen.Add(pair))
                        started.Add(pair);
                }
                m_begun.Clear();

                foreach ((Entity, Entity) pair in m_noSolverFound)
                {
                    if (!m_noSolverTouching.Contains(pair))
                        started.Add(pair);
                }
                // A touching pair that fell asleep is not tested by the narrow phase; it is still touching.
                foreach ((Entity, Entity) pair in m_noSolverTouching)
                {
                    if (!m_noSolverFound.Contains(pair) && Sleeping(pair.Item1) && Sleeping(pair.Item2))
                        m_noSolverFound.Add(pair);
                }
                HashSet<(Entity, Entity)> previous = m_noSolverTouching;
                m_noSolverTouching = m_noSolverFound;
                previous.Clear();
                m_noSolverFound = previous;
            }

            foreach ((Entity a, Entity b) in started)
            {
                // Both entities' events share one fresh CollidablePairHandler made for this event,
                // not the live pair handler holding the pair's contacts that BEPU passes.
                CollidablePairHandler pairHandler = new CollidablePairHandler();
                a.CollisionInformation.Events.RaiseInitialCollisionDetected(a.CollisionInformation, b.CollisionInformation, pairHandler);
                b.CollisionInformation.Events.RaiseInitialCollisionDetected(b.CollisionInformation, a.CollisionInformation, pairHandler);
            }
        }

        private bool Sleeping(Entity e)
        {
            return e.m_space == this && e.m_body != null && !e.m_body.IsActive;
        }

        private sealed class NoSolverFilter : INarrowPhaseFilter
        {
            private readonly Space m_space;

            internal NoSolverFilter(Space space)
            {
                m_space = space;
            }

            public bool Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB,
                ref JVector normal, ref float penetration)
            {
                return m_space.FilterContact(shapeA, shapeB);
            }
        }
    }
}

// Stand-in for BEPUphysics 0.16's Entity: a rigid body, simulated by a Jitter2 RigidBody while it is in a Space.
// Dynamic when made with a mass, kinematic (infinite mass, moved only by its velocity) otherwise. Outside a Space the
// entity keeps its own state; Space.Add creates the Jitter2 body from it and Space.Remove copies it back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity;
using BEPUphysics.EntityStateManagement;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using Jitter2;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    public abstract class Entity : ISpaceObject
    {
        // Jitter2's default damping per step (linear, angular), used until AngularDamping is set.
        private const float DefaultLinearStepDamping = 0.002f;
        private const float DefaultAngularStepDamping = 0.005f;

        private static long s_nextId;

        internal readonly long m_id;
        internal RigidBody m_body;
        internal Space m_space;
        internal readonly List<EntitySolverUpdateable> m_solverUpdateables = new List<EntitySolverUpdateable>();

        private Vector3 m_position;
        private Quaternion m_orientation = Quaternion.Identity;
        private Vector3 m_linearVelocity;
        private Vector3 m_angularVelocity;
        private bool m_isDynamic;
        private float m_mass;
        private float m_angularDamping = -1;

        private readonly EntityCollidable m_collisionInformation;
        private readonly Material m_material;
        private readonly EntityBufferedStates m_bufferedStates;

        internal Entity(Vector3 position)
        {
            m_id = System.Threading.Interlocked.Increment(ref s_nextId);
            m_position = position;
            m_collisionInformation = new EntityCollidable(this);
            m_material = new Material(this);
            m_bufferedStates = new EntityBufferedStates(this);
        }

        internal Entity(Vector3 position, float mass)
            : this(position)
        {
            m_isDynamic = true;
            m_mass = mass;
        }

        /// <summary>A new Jitter2 shape with the prefab's current dimensions, centred on the centre of mass.</summary>
        internal abstract RigidBodyShape CreateShape();

        public EntityCollidable CollisionInformation
        {
            get { return m_collisionInformation; }
        }

        public Material Material
        {
            get { return m_material; }
        }

        public EntityBufferedStates BufferedStates
        {
            get { return m_bufferedStates; }
        }

        /// <summary>The Space the entity is in, or null.</summary>
        public Space Space
        {
            get { return m_space; }
        }

        public object Tag { get; set; }

        public Vector3 Position
        {
            get { return m_body != null ? JitterConversions.ToX(m_body.Position) : m_position; }
            set
            {
                m_position = value;
                if (m_body != null)
                    m_body.Position = JitterConversions.ToJ(value);
            }
        }

        public Quaternion Orientation
        {
            get { return m_body != null ? JitterConversions.ToX(m_body.Orientation) : m_orientation; }
            set
            {
                m_orientation = Quaternion.Normalize(value);
                if (m_body != null)
                    m_body.Orientation = JitterConversions.ToJ(m_orientation);
            }
        }

        public Matrix3X3 OrientationMatrix
        {
            get { return Matrix3X3.CreateFromQuaternion(Orientation); }
        }

        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
        }

        public Vector3 LinearVelocity
        {
            get { return m_body != null ? JitterConversions.ToX(m_body.Velocity) : m_linearVelocity; }
            set
            {
                m_linearVelocity = value;
                if (m_body != null)
                    m_body.Velocity = JitterConversions.ToJ(value);
            }
        }

        public Vector3 AngularVelocity
        {
            get { return m_body != null ? JitterConversions.ToX(m_body.AngularVelocity) : m_angularVelocity; }
            set
            {
                m_angularVelocity = value;
                if (m_body != null)
                    m_body.AngularVelocity = JitterConversions.ToJ(value);
            }
        }

        /// <summary>Fraction of the angular velocity lost per second (1 stops all spinning).</summary>
        public float AngularDamping
        {
            get { return m_angularDamping < 0 ? 0 : m_angularDamping; }
            set
            {
                m_angularDamping = MathHelper.Clamp(value, 0, 1);
                ApplyDamping();
            }
        }

        public bool IsDynamic
        {
            get { return m_isDynamic; }
        }

        /// <summary>Awake in a Space (not deactivated).</summary>
        public bool IsActive
        {
            get { return m_body != null && m_body.IsActive; }
        }

        /// <summary>The mass of a dynamic entity; kinematic entities have infinite mass.</summary>
        public float Mass
        {
            get { return m_isDynamic ? m_mass : float.PositiveInfinity; }
        }

        /// <summary>Two-entity constraints in the space that touch this entity (a snapshot: safe to remove while enumerating).</summary>
        public ReadOnlyCollection<TwoEntityConstraint> Constraints
        {
            get
            {
                List<TwoEntityConstraint> list = new List<TwoEntityConstraint>();
                foreach (EntitySolverUpdateable u in m_solverUpdateables)
                {
                    TwoEntityConstraint c = u as TwoEntityConstraint;
                    if (c != null)
                        list.Add(c);
                }
                return list.AsReadOnly();
            }
        }

        /// <summary>Constraints and solver groups in the space that touch this entity (a snapshot).</summary>
        public ReadOnlyCollection<EntitySolverUpdateable> SolverUpdateables
        {
            get { return new List<EntitySolverUpdateable>(m_solverUpdateables).AsReadOnly(); }
        }

        /// <summary>Applies an impulse at a world location (no effect on kinematic entities).</summary>
        public void ApplyImpulse(Vector3 location, Vector3 impulse)
        {
            if (!m_isDynamic)
                return;
            if (m_body != null)
                m_body.ApplyImpulse(JitterConversions.ToJ(impulse), JitterConversions.ToJ(location), true);
            else
                m_linearVelocity += impulse / m_mass;
        }

        /// <summary>Infinite mass: moved only by its velocity, not pushed by anything. Velocities are kept.</summary>
        public void BecomeKinematic()
        {
            m_isDynamic = false;
            if (m_body != null)
                m_body.MotionType = MotionType.Kinematic;
        }

        public void BecomeDynamic(float mass)
        {
            m_isDynamic = true;
            m_mass = mass;
            if (m_body != null)
            {
                m_body.MotionType = MotionType.Dynamic;
                m_body.SetMassInertia(mass);
                m_body.SetActivationState(true);
            }
        }

        /// <summary>Rebuilds the Jitter2 shape after a size setter changed the prefab's dimensions.</summary>
        internal void ShapeChanged()
        {
            if (m_body == null)
                return;
            m_body.ClearShapes(MassInertiaUpdateMode.Preserve);
            m_body.AddShape(CreateShape(), MassInertiaUpdateMode.Preserve);
            if (m_isDynamic)
                m_body.SetMassInertia(m_mass);
            m_body.SetActivationState(true);
        }

        internal void ApplyFriction()
        {
            if (m_body != null)
                m_body.Friction = m_material.Friction;
        }

        private void ApplyDamping()
        {
            if (m_body == null)
                return;
            float angular = DefaultAngularStepDamping;
            if (m_angularDamping >= 0)
                angular = 1f - (float)Math.Pow(1f - m_angularDamping, Space.TimeStep);
            m_body.Damping = (DefaultLinearStepDamping, MathHelper.Clamp(angular, 0, 1));
        }

        /// <summary>Creates the Jitter2 body for this entity in the given world.</summary>
        internal void Attach(Space space, World world, Action<Arbiter> beginCollide)
        {
            m_space = space;
            RigidBody body = world.CreateRigidBody();
            body.AddShape(CreateShape(), MassInertiaUpdateMode.Update);
            body.Tag = this;
            body.Position = JitterConversions.ToJ(m_position);
            body.Orientation = JitterConversions.ToJ(m_orientation);
            if (m_isDynamic)
            {
                body.SetMassInertia(m_mass);
                body.MotionType = MotionType.Dynamic;
            }
            else
            {
                body.MotionType = MotionType.Kinematic;
            }
            body.Velocity = JitterConversions.ToJ(m_linearVelocity);
            body.AngularVelocity = JitterConversions.ToJ(m_angularVelocity);
            body.BeginCollide += beginCollide;
            m_body = body;
            ApplyFriction();
            ApplyDamping();
        }

        /// <summary>Copies the body's state back and removes the body from the world.</summary>
        internal void Detach(World world, Action<Arbiter> beginCollide, bool removeBody)
        {
            if (m_body != null)
            {
                m_position = JitterConversions.ToX(m_body.Position);
                m_orientation = JitterConversions.ToX(m_body.Orientation);
                m_linearVelocity = JitterConversions.ToX(m_body.Velocity);
                m_angularVelocity = JitterConversions.ToX(m_body.AngularVelocity);
                m_body.BeginCollide -= beginCollide;
                if (removeBody)
                    world.Remove(m_body);
                m_body = null;
            }
            m_space = null;
        }
    }
}

/*
 * A small wheel shape: a cylinder of height 0.3 and radius 0.7, drawn by stretching a unit
 * cylinder primitive like other cylinder shapes. When dropped, OnDrop casts a short ray down from
 * the dropped entity. If the ray hits another entity, the wheel is pinned to it at the hit point
 * with a revolute joint, and a velocity motor is added to turn it about the same axis.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.CollisionRuleManagement;
using AvatarSlapFight;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Motors;
using Ray = Microsoft.Xna.Framework.Ray;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Quaternion = Microsoft.Xna.Framework.Quaternion;

namespace Shapes
{
    class WheelSmall : ShapeController
    {
        /// <summary>
        /// The same world given to the base; OnDrop uses it to add the joint and the motor.
        /// </summary>
        World m_sim;
        GeometricPrimitive m_cylinder;

        public WheelSmall(World sim, Vector3 pos)
            : base(sim)
        {
            m_sim = sim;
            BEPUphysics.Entities.Prefabs.Cylinder pOb = new BEPUphysics.Entities.Prefabs.Cylinder(pos, 0.3f, 0.7f, 10);
            m_entities.Add(pOb);
            sim.Space.Add(pOb);
            this.AddShapeToRender(pOb, sim);
            pOb.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);
            m_cylinder = new CylinderPrimitive(sim.Game.GraphicsDevice);
            ScalesX = true;
            ScalesY = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            World world = this.m_world;

            Matrix scaler = Matrix.CreateScale(((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Radius * 2, ((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Height, ((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Radius * 2);
            m_cylinder.Draw(scaler * m_entities[0].WorldTransform,
                                        world.Game.Camera.ViewMatrix,
                world.Game.Camera.ProjectionMatrix, this.m_color);

        }

        /// <summary>
        /// Assigned in OnDrop just before the ray cast that uses it.
        /// </summary>
        System.Func<BroadPhaseEntry, bool> rayCastFilter;
        bool RayCastFilter(BroadPhaseEntry entry)
        {
            // Skips the wheel's own collidable, so the ray cannot hit the wheel itself. It also
            // keeps only entries whose personal rule is Normal or lower in the CollisionRule
            // ordering.
            return (entry != m_entities[0].CollisionInformation) && (entry.CollisionRules.Personal <= CollisionRule.Normal);
        }

        public override void OnDrop(BEPUphysics.Entities.Entity e)
        {
            rayCastFilter = RayCastFilter;
            RayCastResult result;
            // The ray starts at e's position, points along e's local down and reaches at most 2
            // units.
            bool hitSomething = e.Space.RayCast(new Ray(e.Position, e.OrientationMatrix.Down), 2, rayCastFilter, out result);
            if (hitSomething)
            {
                // The hit may not be an entity, such as static geometry, in which case the cast
                // gives null and the wheel is not attached.
                BEPUphysics.Collidables.MobileCollidables.EntityCollidable collidable = result.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                if (collidable == null)
                    return;
                Vector3 location = result.HitData.Location;
                // The hit point becomes the joint anchor and e's down direction becomes the free
                // axis.
                m_sim.Space.Add(new RevoluteJoint(collidable.Entity, m_entities[0], location, e.OrientationMatrix.Down));

                //Add a motor.
                RevoluteMotor m = new RevoluteMotor(collidable.Entity, m_entities[0], e.OrientationMatrix.Down);
                // The motor drives toward a goal velocity of 1 with a force capped at 1000, and it
                // is switched on before being added to the space.
                m.Settings.Mode = MotorMode.VelocityMotor;
                m.IsActive = true;
                m.Settings.MaximumForce = 1000;
                m.Settings.VelocityMotor.GoalVelocity = 1;
                m_sim.Space.Add(m);

            }
        }

        /// <summary>
        /// f is added to the radius, so both drawing and collision use the new size.
        /// </summary>
        public override void ScaleX(float f)
        {
            ((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Radius += f;
        }

        public override void ScaleY(float f)
        {
            ((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Height += f;
        }
    }
}

/*
 * Adds a small wheel shape: a fixed-size cylinder entity (height 0.3, radius 0.7, mass 10) drawn
 * the same way as the other cylinder shapes. When dropped, it attaches itself to an entity found
 * below it. OnDrop casts a short ray along the dropped entity's local down axis, filtered by
 * RayCastFilter. When the ray hits an entity, it adds a revolute joint at the hit point and a
 * velocity motor so the wheel turns by itself. ScaleX and ScaleY grow the radius and height by the
 * given amount.
 */
using Renderer;
using System;
using System.Linq;
using AvatarSlapFight;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using Primitives3D;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Motors;
namespace Shapes
{
    class WheelSmall :ShapeController
    {
        /// <summary>
        /// Kept so that OnDrop can add the joint and motor to the world's space.
        /// </summary>
        World m_sim;
        GeometricPrimitive m_cylinder;

        public WheelSmall(World sim,Vector3 pos): base (sim)
        {
            m_sim = sim;

            Cylinder wheel = new Cylinder(pos, .3f, .7f, 10);
            m_entities.Add(wheel);
            sim.Space.Add(wheel);
            AddShapeToRender(wheel, sim);

            wheel.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_cylinder = new CylinderPrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.SceneComponents.ENT_TYPES.WHEEL_SMALL;
        }

        public override void Draw(TimeTracker gameTime, Renderer3D.ShapeInstanceHandler handler)
        {
            Matrix scale = Matrix.CreateScale(((Cylinder)m_entities[0]).Radius * 2,
                ((Cylinder)m_entities[0]).Height,
                ((Cylinder)m_entities[0]).Radius *2);

            if (handler == null)
            {
                m_cylinder.Draw(scale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix,
                    m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType,m_world.Game.Camera.Position);
            }
            else
            {
                handler.AddRegisteredShape(scale * m_entities[0].WorldTransform, m_color, m_RenderType);
            }
        }

        public override void OnDrop(Entity e)
        {
            // The filter delegate is created from the method on each drop, before the cast uses
            // it.
            rayCastFilter = RayCastFilter;
            RayCastResult rayResult;
            
            // fire a downward raycast to see if we are colliding with anything
            bool hit= e.Space.RayCast(new Ray(e.Position, e.OrientationMatrix.Down),2f, rayCastFilter, out rayResult);

            // The ray reaches 2 units from e's position; if it misses, the wheel stays unattached.
            if (hit)
            {
                //get the hit object
                EntityCollidable entityHit
                    = rayResult.HitObject as EntityCollidable;

                // Hits on anything that is not an EntityCollidable, such as static geometry, are
                // ignored.
                if (entityHit == null)
                    return;

                Vector3 wheelHolderPos = rayResult.HitData.Location;

                //joint our 2 objects
                m_sim.Space.Add(new RevoluteJoint(entityHit.Entity, 
                    m_entities[0],wheelHolderPos,e.OrientationMatrix.Down));

                // The motor uses the same local-down axis as the joint; with velocity mode, a goal
                // of 1 and a force cap of 1000, it turns the wheel relative to the hit entity as
                // soon as it is added.
                RevoluteMotor motor = new RevoluteMotor(entityHit.Entity,m_entities[0]
                    ,e.OrientationMatrix.Down);
                motor.Settings.Mode = MotorMode.VelocityMotor;
                motor.IsActive = true;
                motor.Settings.MaximumForce = 1000;
                motor.Settings.VelocityMotor.GoalVelocity = 1;
                m_sim.Space.Add(motor);
            }
        }
        
        Func<BEPUphysics.BroadPhaseSystems.BroadPhaseEntry, bool> rayCastFilter;
        /// <summary>
        /// Also keeps only entries whose personal collision rule is Normal or lower in the enum's
        /// order.
        /// </summary>
        bool RayCastFilter(BEPUphysics.BroadPhaseSystems.BroadPhaseEntry entry)
        {
            return entry != m_entities[0].CollisionInformation && // the ray won't hit the same object it came from.
                   entry.CollisionRules.Personal <= BEPUphysics.CollisionRuleManagement.CollisionRule.Normal;
        }


        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Cylinder)m_entities[0]).Radius += f ;
        }

        public override void ScaleY(float f)
        {
            base.ScaleY(f);
            ((Cylinder)m_entities[0]).Height += f ;
        }
    }
}

/*
 * Wraps a cylinder physics entity as an editable scene shape. The constructor creates a BEPU
 * Cylinder with mass 10 and registers it with the controller's entity list, the space and the
 * renderer. It also turns the cylinder to match the camera's world matrix. Drawing stretches a
 * cylinder primitive to the entity's size and either draws it directly or queues it on a shape
 * instance handler. The scale members change the entity's radius and height in place, so the
 * physics shape and the drawn shape stay in step.
 */
using Renderer;
using AvatarSlapFight;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Primitives3D;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Motors;
namespace Shapes
{
    public class CylinderObj : ShapeController
    {
        GeometricPrimitive m_cylinder;

        public CylinderObj(World sim,Vector3 pos,float radius,float height)
            : base(sim)
        {

            // Cylinder takes height before radius, the reverse of this constructor's parameter
            // order.
            Cylinder cylinder = new Cylinder(pos, height, radius, 10);
            m_entities.Add(cylinder);
            sim.Space.Add(cylinder);
            AddShapeToRender(cylinder, sim);

            cylinder.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_cylinder = new CylinderPrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.SceneComponents.ENT_TYPES.CYLINDER;
        }

        public override void Draw(TimeTracker gameTime, Renderer3D.ShapeInstanceHandler handler)
        {
            // The primitive is stretched by the diameter in X and Z and by the height in Y; radius
            // 0.5 and height 2 give scale (1,2,1), applied before the entity's world transform.
            Matrix scale = Matrix.CreateScale(((Cylinder)m_entities[0]).Radius * 2,
                ((Cylinder)m_entities[0]).Height,
                ((Cylinder)m_entities[0]).Radius * 2);

            if (handler == null)
            {
                m_cylinder.Draw(scale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix,
                    m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
            }
            else
            {
                handler.AddRegisteredShape(scale * m_entities[0].WorldTransform, m_color, m_RenderType);
            }
        }


        /// <summary>
        /// f is added, not multiplied: radius 1 with f of 0.2 becomes 1.2.
        /// </summary>
        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Cylinder)m_entities[0]).Radius += f;
        }

        public override void ScaleY(float f)
        {
            base.ScaleY(f);
            ((Cylinder)m_entities[0]).Height += f;
        }

        /// <summary>
        /// X holds the radius, not the diameter, matching SetScale so that feeding GetScale into
        /// SetScale changes nothing; Z is always 1.
        /// </summary>
        public override Vector3 GetScale()
        {
            return new Vector3(((Cylinder)m_entities[0]).Radius,
                ((Cylinder)m_entities[0]).Height, 1);
        }

        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Cylinder)m_entities[0]).Radius = v.X;
            ((Cylinder)m_entities[0]).Height = v.Y;
        }
    }
}

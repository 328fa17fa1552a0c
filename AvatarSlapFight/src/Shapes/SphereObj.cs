/*
 * Wraps one physics sphere as a shape: the constructor creates the entity, adds it to the physics
 * space and renderer, and builds a sphere primitive for drawing. The radius serves as the scale,
 * so X is the only scalable axis and the scale methods read and write the radius.
 */
using BEPUphysics.Entities.Prefabs;
using AvatarSlapFight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer3D;
using Renderer;
using static Screens.SceneComponents;

namespace Shapes
{
    public class SphereObj : ShapeController
    {
        Primitives3D.GeometricPrimitive m_sphere;
        /// <summary>
        /// The third Sphere argument is the mass, so the sphere is dynamic with mass 10.
        /// </summary>
        public SphereObj(World sim, Vector3 pos, float radius) : base(sim)
        {
            //Make the entity
            Sphere s = new Sphere(pos, radius, 10);
            m_entities.Add(s);
            sim.Space.Add(s);
            //Render them
            AddShapeToRender(s, sim);

            s.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_sphere = new SpherePrimitive(sim.Game.GraphicsDevice);
            ScalesX = true;
            m_objType = ENT_TYPES.SPHERE;
        }

       
        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            // The primitive is scaled uniformly by the diameter, so a radius of 1.5 gives a scale
            // of 3 on every axis.
            Matrix scale = Matrix.CreateScale(((Sphere)(m_entities[0])).Radius * 2, ((Sphere)(m_entities[0])).Radius * 2, ((Sphere)(m_entities[0])).Radius * 2);

            // Without a handler the sphere is drawn at once with the camera matrices; otherwise
            // the transform is queued on the handler.
            if(handler == null)
                m_sphere.Draw(scale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix,
                    m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
            else 
                handler.AddRegisteredShape(scale * m_entities[0].WorldTransform, m_color, m_RenderType);
        }

        /// <summary>
        /// The radius is increased by f rather than multiplied, so a radius of 2 with f = 0.5
        /// becomes 2.5.
        /// </summary>
        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Sphere)(m_entities[0])).Radius += f;
        }

        /// <summary>
        /// Returns the radius on all three components.
        /// </summary>
        public override Vector3 GetScale()
        {
            return new Vector3(((Sphere)(m_entities[0])).Radius);
        }

        /// <summary>
        /// Only v.X is used, so SetScale(GetScale()) leaves the radius unchanged.
        /// </summary>
        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Sphere)(m_entities[0])).Radius = v.X;
        }
    }
}

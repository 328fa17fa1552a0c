/*
 * A physics capsule that pushes itself along its own up axis on every update and is drawn as a
 * scaled pill mesh. It starts with the camera's orientation, and its radius and length double as
 * its editable X and Y scale.
 */
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AvatarSlapFight;

using Renderer;
using Renderer3D;
using Primitives3D;

namespace Shapes
{
    public class PropulsionRocketObj : ShapeController
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pos">The position of the capsule</param>
        public PropulsionRocketObj(World sim, Vector3 pos, float radius, float length)
            : base(sim)
        {
            // The capsule is given a mass of 10, and it is added to both the entity list and the
            // physics space so it both simulates and is tracked by the controller.
            Capsule c = new Capsule(pos, length, radius, 10f);
            m_entities.Add(c);
            sim.Space.Add(c);

            AddShapeToRender(c, sim);

            // The rocket starts aligned with the camera's current orientation.
            c.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_pill = new PillPrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;
            m_objType = Screens.SceneComponents.ENT_TYPES.ROCKET;
        }

        GeometricPrimitive m_pill;

        /// <param name="gameTime">Basic timing values</param>
        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            // The unit pill is stretched to the capsule's diameter across and its length along the
            // axis, then placed by the body's world transform.
            Matrix scaling = Matrix.CreateScale(((Capsule)(m_entities[0])).Radius * 2.0f, ((Capsule)(m_entities[0])).Length , ((Capsule)(m_entities[0])).Radius * 2.0f);
            // With no handler the pill draws itself directly. Otherwise the transform is handed to
            // the handler to render.
            if (handler == null)
            {
                m_pill.Draw(scaling * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
            }
            else
            {
                handler.AddRegisteredShape(scaling * m_entities[0].WorldTransform, m_color, m_RenderType);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            // Pushes with 2000 units per second along the capsule's current up direction at its
            // centre, so the thrust turns with the body.
            m_entities[0].ApplyImpulse(m_entities[0].Position, m_entities[0].OrientationMatrix.Up * 2000 * gameTime.FractionOfSecond);
        }

        /// <summary>
        /// Scale steps change the capsule's size by adding to it, here the radius.
        /// </summary>
        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Capsule)(m_entities[0])).Radius += f;  
        }

        public override void ScaleY(float f)
        {
            base.ScaleY(f);
            ((Capsule)(m_entities[0])).Length += f;
        }

        public override Vector3 GetScale()
        {
            // Returns radius and length as X and Y, with Z fixed at 1. SetScale reads the same two
            // fields back, so X and Y round-trip and Z is ignored.
            return new Vector3(((Capsule)(m_entities[0])).Radius, ((Capsule)(m_entities[0])).Length, 1f);
        }

        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Capsule)(m_entities[0])).Radius = v.X;
            ((Capsule)(m_entities[0])).Length = v.Y;
        }
    }
}

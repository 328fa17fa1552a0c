/*
 * Cone scene shape that pairs a BEPUphysics cone entity with a cone primitive for drawing. The
 * constructor adds the entity to the world's space, turns it to the camera's orientation, and
 * marks X and Y as scalable. Draw scales from the entity's live radius and height, so ScaleX,
 * ScaleY and SetScale show up on the next frame.
 */
using Renderer;
using Renderer3D;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;

namespace Shapes
{
    public class ConeObj : ShapeController
    {
        private Primitives3D.GeometricPrimitive m_cone;
        public ConeObj(AvatarSlapFight.World sim, Vector3 pos, float radius, float height)
            :base(sim)
        {
            // Height comes before radius in the prefab constructor. The last argument, 10, is the
            // mass.
            Cone c = new BEPUphysics.Entities.Prefabs.Cone(pos, height, radius, 10);
            m_entities.Add(c);
            sim.Space.Add(c);
            AddShapeToRender(c, sim);
            c.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);
            m_cone = new Primitives3D.ConePrimitive(sim.Game.GraphicsDevice);
            ScalesX = true;
            ScalesY = true;
            m_objType = Screens.SceneComponents.ENT_TYPES.CONE;
        }

        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            // The radius is doubled to a base diameter across X and Z, and the height goes on Y.
            // Radius 1 and height 3 give a scale of (2, 3, 2).
            Matrix worldScale = Matrix.CreateScale(((Cone)m_entities[0]).Radius * 2, ((Cone)m_entities[0]).Height, ((Cone)m_entities[0]).Radius * 2);

            // Draws at once when no handler is given. Otherwise the shape is registered with the
            // handler.
            if (handler == null)
            {
                m_cone.Draw(worldScale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
            }
            else
            {
                handler.AddRegisteredShape(worldScale * m_entities[0].WorldTransform, m_color, m_RenderType);
            }
        }

        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Cone)m_entities[0]).Radius += f;
        }

        public override void ScaleY(float f)
        {
            base.ScaleY(f);
            ((Cone)m_entities[0]).Height += f;
        }

        public override Vector3 GetScale()
        {
            // Radius and height fill X and Y, and Z is a constant 1. SetScale uses X and Y only,
            // so the two methods round-trip.
            return new Vector3(((Cone)m_entities[0]).Radius, ((Cone)m_entities[0]).Height, 1);
        }

        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Cone)m_entities[0]).Radius = v.X;
            ((Cone)m_entities[0]).Height = v.Y;
        }
         
    }
}

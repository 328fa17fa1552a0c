/*
 * Capsule scene shape that pairs a BEPUphysics capsule entity with a pill primitive for drawing.
 * The constructor adds the entity to the world's space, orients it to match the camera, and marks
 * X and Y as scalable. Draw rebuilds a scale matrix from the entity's current radius and length
 * each frame, so the picture follows changes made by ScaleX, ScaleY and SetScale.
 */
using Renderer;
using Renderer3D;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;


namespace Shapes
{
    public class CapsuleObj : ShapeController
    {
        private Primitives3D.GeometricPrimitive m_pill;
        public CapsuleObj(AvatarSlapFight.World sim, Vector3 pos, float radius, float length)
            : base(sim)
        {
            // The prefab takes length before radius. 10 is the mass.
            Capsule c = new BEPUphysics.Entities.Prefabs.Capsule(pos, length, radius, 10);
            m_entities.Add(c);
            sim.Space.Add(c);
            AddShapeToRender(c, sim);
            // Sets the orientation from the camera's world matrix after the entity is added to the
            // space.
            c.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);
            m_pill = new Primitives3D.PillPrimitive(sim.Game.GraphicsDevice);
            
            m_drawItems.Add(m_pill);
            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.SceneComponents.ENT_TYPES.CAPSULE;
        }

        
        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            // X and Z get the diameter, Y the length. Radius 0.5 and length 2 give a scale of (1,
            // 2, 1).
            Matrix worldScale = Matrix.CreateScale(((Capsule)m_entities[0]).Radius*2, ((Capsule)m_entities[0]).Length, ((Capsule)m_entities[0]).Radius*2);

            // With no handler the pill is drawn at once. Otherwise the transform is queued with
            // the handler.
            if(handler == null)
            {
                m_pill.Draw(worldScale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
            }
            else
            {
                handler.AddRegisteredShape(worldScale * m_entities[0].WorldTransform, m_color, m_RenderType);
            }
        }

        public override void ScaleX(float f)
        {
            // Adds f to the radius: radius 1 with f 0.1 becomes 1.1.
            base.ScaleX(f);
            ((Capsule)m_entities[0]).Radius += f;
        }

        public override void ScaleY(float f)
        {
            base.ScaleY(f);
            ((Capsule)m_entities[0]).Length += f;
        }

        public override Vector3 GetScale()
        {
            // X is the radius, Y the length, and Z is fixed at 1. SetScale reads back only X and
            // Y.
            return new Vector3(((Capsule)m_entities[0]).Radius, ((Capsule)m_entities[0]).Length, 1);
        }

        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Capsule)m_entities[0]).Radius = v.X;
            ((Capsule)m_entities[0]).Length = v.Y;
        }
    }
}

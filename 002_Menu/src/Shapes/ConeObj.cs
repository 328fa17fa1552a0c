/*
 * A cone-shaped physics object. The constructor builds a BEPUphysics Cone with mass 10, adds it to
 * the world's space and render list, and turns it to match the camera's current orientation. Draw
 * scales a cone primitive by the entity's live radius and height, so the changes made by ScaleX
 * and ScaleY show up on the next draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarSlapFight;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.MathExtensions;
using BEPUphysics.Constraints;
using BEPUphysicsDrawer.Models;
using Primitives3D;
using BEPUphysics.Entities.Prefabs;
namespace Shapes
{
    public class ConeObj : ShapeController
    {

        GeometricPrimitive m_cone;
 
        public ConeObj(World sim, Vector3 pos, float radius, float height):base(sim){
            Cone col = new Cone(pos, height, radius, 10f);
            m_entities.Add(col);

            sim.Space.Add(col);
            AddShapeToRender(col, sim);

            // CreateFromRotationMatrix uses only the rotation part of the camera's world matrix,
            // so the cone takes on the camera's facing and ignores its position.
            col.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_cone = new ConePrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;
        }

        public override void Draw(TimeTracker gameTime){
            // Width is twice the radius, so radius 1 and height 3 give a scale of (2, 3, 2).
            Matrix nMat = Matrix.CreateScale(((Cone)m_entities[0]).Radius * 2f, ((Cone)m_entities[0]).Height, ((Cone)m_entities[0]).Radius * 2f);

            // Scale comes before the entity transform, so it acts in the cone's local space.
            m_cone.Draw(nMat * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color);
        }
        public override void ScaleX(float f)
        {
            ((Cone)m_entities[0]).Radius += f;
        }
        public override void ScaleY(float f)
        {
            ((Cone)m_entities[0]).Height += f;
        }
    }
}

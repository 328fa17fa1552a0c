/*
 * Wraps a physics cylinder as a scalable shape. The constructor creates the cylinder at pos, adds
 * it to the space and the render list, and turns it to the camera's world orientation. Draw
 * stretches a unit cylinder primitive to the body's current size, and ScaleX and ScaleY change
 * that size in place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using AvatarSlapFight;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity.Motors;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Quaternion = Microsoft.Xna.Framework.Quaternion;
using Ray = Microsoft.Xna.Framework.Ray;

namespace Shapes
{
    public class CylinderObj : ShapeController
    {

        GeometricPrimitive m_cylinder;

        public CylinderObj(World sim, Vector3 pos, float radius, float height)
            : base(sim)
        {
            // The prefab takes height before radius, which is the reverse of this constructor's
            // order.
            BEPUphysics.Entities.Prefabs.Cylinder pOb = new BEPUphysics.Entities.Prefabs.Cylinder(pos, height, radius, 10);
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

            // The radius is doubled to a diameter on X and Z; radius 0.5 with height 2 gives a
            // scale of (1, 2, 1).
            Matrix scaler = Matrix.CreateScale(((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Radius * 2, ((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Height, ((BEPUphysics.Entities.Prefabs.Cylinder)m_entities[0]).Radius * 2);
            m_cylinder.Draw(scaler * m_entities[0].WorldTransform,
                                        world.Game.Camera.ViewMatrix,
                world.Game.Camera.ProjectionMatrix, this.m_color);
        }

        /// <summary>
        /// f is added to the radius, so a negative f shrinks it; no lower limit is applied here.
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

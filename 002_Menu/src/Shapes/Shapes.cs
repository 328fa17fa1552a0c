/*
 * Wraps BEPU bodies as resizable shapes. Each class builds one entity of mass 10 at the given
 * position and registers it in the entity list, the physics space and the render setup. It also
 * turns the entity to the camera's orientation at the moment of creation. Draw stretches a stock
 * primitive by the entity's current dimensions before applying its world transform, so a resize
 * through ScaleX or ScaleY shows on the next frame without rebuilding any mesh. The rocket shape
 * also pushes itself on every Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using XNA = Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Constraints.TwoEntity.Motors;
using Primitives3D;
using AvatarSlapFight;

namespace Shapes
{
    public class SphereObj : ShapeController
    {
        GeometricPrimitive m_sphere;

        public SphereObj(World sim, Vector3 pos, float radius)
            :base( sim )
        {

            Sphere obj = new Sphere(pos, radius, 10f);
            m_entities.Add(obj);
            sim.Space.Add(obj);
            AddShapeToRender(obj, sim);

            // Takes the rotation of the camera's world matrix, so the new shape faces the way the
            // view did at creation.
            obj.Orientation = Quaternion.CreateFromRotationMatrix( sim.Game.Camera.WorldMatrix);

            m_sphere = new SpherePrimitive(sim.Game.GraphicsDevice);
            // Only ScalesX is set, matching the single ScaleX override below.
            ScalesX = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Scales by the diameter so the mesh follows radius changes; the scale comes before
            // WorldTransform so it acts along the body's own axes.
            Matrix objScale = Matrix.CreateScale((m_entities[0] as Sphere).Radius * 2, (m_entities[0] as Sphere).Radius * 2, (m_entities[0] as Sphere).Radius * 2);
            m_sphere.Draw(objScale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color);
        }

        /// <summary>
        /// Adding f to the radius grows the drawn size by 2f: a radius of 1 with f = 0.5 becomes
        /// 1.5, drawn 3 across.
        /// </summary>
        public override void ScaleX(float f)
        {
            (m_entities[0] as Sphere).Radius += f;
        }
    }

    public class CubeObj : ShapeController
    {
        GeometricPrimitive m_cube;

        public CubeObj(World sim, Vector3 pos, float width, float height, float length)
            :base( sim )
        {

            Box obj = new Box(pos, width, height, length, 10f);
            m_entities.Add(obj);
            sim.Space.Add(obj);
            AddShapeToRender(obj, sim);

            obj.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_cube = new CubePrimitive(sim.Game.GraphicsDevice);
            ScalesX = true;
            ScalesY = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Width, Height and Length map to local X, Y and Z.
            Matrix objScale = Matrix.CreateScale((m_entities[0] as Box).Width, (m_entities[0] as Box).Height, (m_entities[0] as Box).Length);
            m_cube.Draw(objScale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color);
        }

        public override void ScaleX(float f)
        {
            (m_entities[0] as Box).Width += f;
        }

        public override void ScaleY(float f)
        {
            (m_entities[0] as Box).Height += f;
        }
    }

    public class CapsuleObj : ShapeController
    {
        GeometricPrimitive m_pill;

        public CapsuleObj(World sim, Vector3 pos, float radius, float length)
            : base(sim)
        {

            // BEPU's Capsule takes length before radius, the reverse of this constructor's
            // parameter order.
            Capsule obj = new Capsule(pos, length, radius, 10f);
            m_entities.Add(obj);
            sim.Space.Add(obj);
            AddShapeToRender(obj, sim);

            obj.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_pill = new PillPrimitive(sim.Game.GraphicsDevice);
            // Unlike the other shapes, this pill is also added to m_drawItems, and base.Draw runs
            // after the custom draw.
            m_drawItems.Add(m_pill);
            ScalesX = true;
            ScalesY = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Length scales local Y; the doubled radius scales X and Z.
            Matrix objScale = Matrix.CreateScale((m_entities[0] as Capsule).Radius * 2, (m_entities[0] as Capsule).Length, (m_entities[0] as Capsule).Radius * 2);
            m_pill.Draw(objScale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color);
            base.Draw(gameTime);
        }

        public override void ScaleX(float f)
        {
            (m_entities[0] as Capsule).Radius += f;
        }

        public override void ScaleY(float f)
        {
            (m_entities[0] as Capsule).Length += f;
        }
    }

    public class PropulsionRocketObj : ShapeController
    {
        GeometricPrimitive m_pill;

        public PropulsionRocketObj(World sim, Vector3 pos, float radius, float length)
            : base(sim)
        {

            Capsule obj = new Capsule(pos, length, radius, 10f);
            m_entities.Add(obj);
            sim.Space.Add(obj);
            AddShapeToRender(obj, sim);

            obj.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

            m_pill = new PillPrimitive(sim.Game.GraphicsDevice);
            ScalesX = true;
            ScalesY = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            Matrix objScale = Matrix.CreateScale((m_entities[0] as Capsule).Radius * 2, (m_entities[0] as Capsule).Length, (m_entities[0] as Capsule).Radius * 2);
            m_pill.Draw(objScale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color);
        }

        public override void Update( TimeTracker gameTime)
        {
            // The impulse is applied at the center, along the body's own up axis, so it pushes
            // without spinning. With FractionOfSecond at 1/60, each frame gives about 8.3, and at
            // mass 10 the 500 per second adds 50 units of speed per second.
            m_entities[0].ApplyImpulse(m_entities[0].Position, m_entities[0].OrientationMatrix.Up * 500 * gameTime.FractionOfSecond);
        }

        public override void ScaleX(float f)
        {
            (m_entities[0] as Capsule).Radius += f;
        }

        public override void ScaleY(float f)
        {
            (m_entities[0] as Capsule).Length += f;
        }
    }
}

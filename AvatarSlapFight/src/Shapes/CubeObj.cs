/*
 * Represents a box-shaped scene object. One BEPU Box of mass 10 holds both its size and its pose,
 * and is added to the physics space when created. Drawing scales a cube primitive by the box's
 * width, height and length and then applies the box's world transform. The result is either queued
 * on a shared instance handler or drawn directly with the camera. All three axes can be scaled:
 * each scale call first runs the base version and then changes the box dimensions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BEPUphysics.Entities.Prefabs;

using Renderer;
using Renderer3D;

using AvatarSlapFight;
using Primitives3D;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables;


namespace Shapes
{
    public class CubeObj : ShapeController
    {
        GeometricPrimitive m_cube;

        public CubeObj(World sim, Vector3 pos, float width, float height, float length)
            : base(sim)
        {
            Box mainBox = new Box(pos, width, height, length, 10);
            m_entities.Add(mainBox);
            sim.Space.Add(mainBox);

            AddShapeToRender(mainBox, sim);


            // Orientation is taken from the rotation part of the camera's world matrix, so a new
            // box faces the same way as the camera.
            mainBox.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);


            m_cube = new CubePrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;
            ScalesZ = true;

            m_objType = Screens.SceneComponents.ENT_TYPES.CUBE;
        }

        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            World sim = m_world;

            // Scale is applied before the world transform, so the cube is sized in its own axes
            // before being rotated and moved. A box of 2 by 1 by 3 gives CreateScale(2, 1, 3).
            Matrix scale = Matrix.CreateScale(((Box)(m_entities[0])).Width, ((Box)(m_entities[0])).Height, ((Box)(m_entities[0])).Length);

            // With a handler, the shape is queued for batched drawing instead of being drawn here.
            if (handler != null)
            {
                handler.AddRegisteredShape(scale * m_entities[0].WorldTransform, m_color, m_RenderType);
            }
            else
            {
                m_cube.Draw(scale * m_entities[0].WorldTransform,
                           sim.Game.Camera.ViewMatrix,
                           sim.Game.Camera.ProjectionMatrix,
                           m_color, m_RenderType, sim.Game.Camera.Position);
            }
        }

        #region Basic Shape Controls
        /// <summary>
        /// The amount is added to the current size: a width of 2 with f = 0.5 becomes 2.5. ScaleY
        /// and ScaleZ do the same for height and length.
        /// </summary>
        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Box)m_entities[0]).Width += f;
        }

        public override void ScaleY(float f)
        {
            base.ScaleY(f);
            ((Box)m_entities[0]).Height += f;
        }
        public override void ScaleZ(float f)
        {
            base.ScaleZ(f);
            ((Box)m_entities[0]).Length += f;
        }

        /// <summary>
        /// Returns the same box dimensions that Draw uses as its scale.
        /// </summary>
        public override Vector3 GetScale()
        {
            return new Vector3(((Box)m_entities[0]).Width, ((Box)m_entities[0]).Height, ((Box)m_entities[0]).Length);
        }
        /// <summary>
        /// Unlike the ScaleX, ScaleY and ScaleZ steps, this sets absolute box dimensions.
        /// </summary>
        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Box)m_entities[0]).Width = v.X;
            ((Box)m_entities[0]).Height = v.Y;
            ((Box)m_entities[0]).Length = v.Z;
        }
        #endregion

    }
}

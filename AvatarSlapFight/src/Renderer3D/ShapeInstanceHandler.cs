using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Primitives3D;

namespace Renderer3D
{
    /// <summary>
    /// Batches every shape of one kind for a frame: the scene clears the list, each shape registers
    /// its world matrix, colour and render type, and one Draw call then renders them all with the
    /// handler's primitive.
    /// </summary>
    public class ShapeInstanceHandler
    {
        /// <summary>
        /// One registered shape: where it is, its colour and its surface type.
        /// </summary>
        struct ShapeInstance
        {
            public Matrix World;
            public Color Color;
            public int RenderType;
        }

        GeometricPrimitive m_primitive;
        List<ShapeInstance> m_instances;

        /// <param name="capacity">Instances to make room for up front (the scene passes 0).</param>
        /// <param name="primitive">Unit mesh every instance is drawn with.</param>
        public ShapeInstanceHandler(int capacity, GeometricPrimitive primitive)
        {
            m_primitive = primitive;
            m_instances = new List<ShapeInstance>(capacity);
        }

        /// <summary>
        /// Forgets last frame's instances.
        /// </summary>
        public void ClearList()
        {
            m_instances.Clear();
        }

        public void AddRegisteredShape(Matrix world, Color color, int renderType)
        {
            ShapeInstance instance;
            instance.World = world;
            instance.Color = color;
            instance.RenderType = renderType;
            m_instances.Add(instance);
        }

        /// <summary>
        /// Draws every registered instance. The first argument is not used (the scene passes
        /// null); the camera position the primitives need is recovered from the view matrix.
        /// </summary>
        public void Draw(object context, Matrix view, Matrix projection)
        {
            Vector3 cameraPosition = Matrix.Invert(view).Translation;
            for (int i = 0; i < m_instances.Count; i++)
            {
                m_primitive.Draw(m_instances[i].World, view, projection, m_instances[i].Color, m_instances[i].RenderType, cameraPosition);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Base of the unit-sized primitive meshes. A subclass adds vertices and triangles in its
    /// constructor and then calls InitializePrimitive, which copies them into a vertex and an index
    /// buffer on the device. Draw renders the mesh in one colour with BasicEffect's default
    /// three-light rig; the world matrix scales the unit mesh to the shape it stands for.
    /// </summary>
    public abstract class GeometricPrimitive
    {
        List<VertexPositionNormal> m_vertices = new List<VertexPositionNormal>();
        List<ushort> m_indices = new List<ushort>();

        VertexBuffer m_vertexBuffer;
        IndexBuffer m_indexBuffer;
        BasicEffect m_effect;

        /// <summary>
        /// Index of the next vertex to be added, for building triangles from it.
        /// </summary>
        protected int CurrentVertex
        {
            get { return m_vertices.Count; }
        }

        /// <summary>
        /// Number of indices added so far, so a subclass can remember where a part of its mesh
        /// starts (PillPrimitive draws its body and end caps separately).
        /// </summary>
        protected int CurrentIndex
        {
            get { return m_indices.Count; }
        }

        protected void AddVertex(Vector3 position, Vector3 normal)
        {
            m_vertices.Add(new VertexPositionNormal(position, normal));
        }

        /// <summary>
        /// Adds one triangle. The three indices are reordered when needed so the triangle winds
        /// clockwise seen from the side its normals point to, which is the side the default
        /// CullCounterClockwise rasterizer state keeps.
        /// </summary>
        protected void AddTriangle(int a, int b, int c)
        {
            Vector3 pa = m_vertices[a].Position;
            Vector3 pb = m_vertices[b].Position;
            Vector3 pc = m_vertices[c].Position;
            Vector3 normal = m_vertices[a].Normal + m_vertices[b].Normal + m_vertices[c].Normal;
            if (Vector3.Dot(Vector3.Cross(pb - pa, pc - pa), normal) > 0)
            {
                int t = b;
                b = c;
                c = t;
            }
            m_indices.Add((ushort)a);
            m_indices.Add((ushort)b);
            m_indices.Add((ushort)c);
        }

        /// <summary>
        /// Copies the built mesh to the device and creates the effect used to draw it.
        /// </summary>
        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            m_vertexBuffer = new VertexBuffer(graphicsDevice, VertexPositionNormal.VertexDeclaration, m_vertices.Count, BufferUsage.None);
            m_vertexBuffer.SetData(m_vertices.ToArray());
            m_indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, m_indices.Count, BufferUsage.None);
            m_indexBuffer.SetData(m_indices.ToArray());

            m_effect = new BasicEffect(graphicsDevice);
            m_effect.EnableDefaultLighting();
            m_effect.PreferPerPixelLighting = true;
        }

        /// <summary>
        /// Draws the whole mesh. renderType picks the surface: 2 (targets) and above are glossy,
        /// anything lower is a mostly matte finish. The camera position is not needed here because
        /// BasicEffect takes the eye position for its specular highlight from the view matrix.
        /// </summary>
        public virtual void Draw(Matrix world, Matrix view, Matrix projection, Color color, int renderType, Vector3 cameraPosition)
        {
            DrawPart(world, view, projection, color, renderType, 0, m_indices.Count);
        }

        /// <summary>
        /// Draws indexCount indices of the mesh from startIndex on with the given world matrix.
        /// </summary>
        protected void DrawPart(Matrix world, Matrix view, Matrix projection, Color color, int renderType, int startIndex, int indexCount)
        {
            GraphicsDevice device = m_effect.GraphicsDevice;

            // The sprite batch leaves depth testing off and may change culling, so the 3D states
            // are set on every draw.
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.BlendState = color.A < 255 ? BlendState.AlphaBlend : BlendState.Opaque;

            m_effect.World = world;
            m_effect.View = view;
            m_effect.Projection = projection;
            m_effect.DiffuseColor = color.ToVector3();
            m_effect.Alpha = color.A / 255.0f;
            if (renderType >= 2)
            {
                m_effect.SpecularColor = new Vector3(0.8f);
                m_effect.SpecularPower = 32;
            }
            else
            {
                m_effect.SpecularColor = new Vector3(0.15f);
                m_effect.SpecularPower = 8;
            }

            device.SetVertexBuffer(m_vertexBuffer);
            device.Indices = m_indexBuffer;
            foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, startIndex, indexCount / 3);
            }
        }
    }
}

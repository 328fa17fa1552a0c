using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Capped cylinder along the Y axis centred on the origin, of height 1 and diameter 1 unless a
    /// size is given; size scales both, so the beam (size 1, scaled along Y by its length) spans
    /// exactly from end to end.
    /// </summary>
    public class CylinderPrimitive : GeometricPrimitive
    {
        const int Tessellation = 32;

        public CylinderPrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }

        public CylinderPrimitive(GraphicsDevice graphicsDevice, float size)
        {
            float radius = size / 2;
            float halfHeight = size / 2;

            // Side: one pair of vertices (bottom, top) per segment with outward normals.
            for (int i = 0; i <= Tessellation; i++)
            {
                Vector3 normal = GetCircleVector(i);
                AddVertex(normal * radius + Vector3.Down * halfHeight, normal);
                AddVertex(normal * radius + Vector3.Up * halfHeight, normal);
            }
            for (int i = 0; i < Tessellation; i++)
            {
                AddTriangle(i * 2, i * 2 + 1, i * 2 + 3);
                AddTriangle(i * 2, i * 2 + 3, i * 2 + 2);
            }

            CreateCap(radius, halfHeight, Vector3.Up);
            CreateCap(radius, halfHeight, Vector3.Down);

            InitializePrimitive(graphicsDevice);
        }

        void CreateCap(float radius, float halfHeight, Vector3 normal)
        {
            int centre = CurrentVertex;
            AddVertex(normal * halfHeight, normal);
            for (int i = 0; i < Tessellation; i++)
            {
                AddVertex(GetCircleVector(i) * radius + normal * halfHeight, normal);
            }
            for (int i = 0; i < Tessellation; i++)
            {
                AddTriangle(centre, centre + 1 + i, centre + 1 + (i + 1) % Tessellation);
            }
        }

        static Vector3 GetCircleVector(int i)
        {
            float angle = i * MathHelper.TwoPi / Tessellation;
            return new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
        }
    }
}

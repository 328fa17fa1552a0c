using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Cone of height 1 and base diameter 1 along the Y axis. Its origin is the cone's centre of
    /// mass, a quarter of the height above the base, because that is where the physics cone's
    /// position lies: the base is at y = -0.25 and the tip at y = 0.75.
    /// </summary>
    public class ConePrimitive : GeometricPrimitive
    {
        const int Tessellation = 32;
        const float BaseY = -0.25f;
        const float TipY = 0.75f;
        const float Radius = 0.5f;

        public ConePrimitive(GraphicsDevice graphicsDevice)
        {
            // Side normals lean up by the slope: radius 0.5 over height 1.
            for (int i = 0; i < Tessellation; i++)
            {
                Vector3 dir = GetCircleVector(i);
                Vector3 dirNext = GetCircleVector(i + 1);
                Vector3 dirMid = GetCircleVector(i) + GetCircleVector(i + 1);
                int start = CurrentVertex;
                AddVertex(dir * Radius + new Vector3(0, BaseY, 0), SideNormal(dir));
                AddVertex(dirNext * Radius + new Vector3(0, BaseY, 0), SideNormal(dirNext));
                AddVertex(new Vector3(0, TipY, 0), SideNormal(Vector3.Normalize(dirMid)));
                AddTriangle(start, start + 1, start + 2);
            }

            int centre = CurrentVertex;
            AddVertex(new Vector3(0, BaseY, 0), Vector3.Down);
            for (int i = 0; i < Tessellation; i++)
            {
                AddVertex(GetCircleVector(i) * Radius + new Vector3(0, BaseY, 0), Vector3.Down);
            }
            for (int i = 0; i < Tessellation; i++)
            {
                AddTriangle(centre, centre + 1 + i, centre + 1 + (i + 1) % Tessellation);
            }

            InitializePrimitive(graphicsDevice);
        }

        static Vector3 SideNormal(Vector3 dir)
        {
            return Vector3.Normalize(dir * (TipY - BaseY) + Vector3.Up * Radius);
        }

        static Vector3 GetCircleVector(int i)
        {
            float angle = i * MathHelper.TwoPi / Tessellation;
            return new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
        }
    }
}

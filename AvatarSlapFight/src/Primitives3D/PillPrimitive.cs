using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Capsule along the Y axis centred on the origin: a tube of diameter 1 and length 1 (the
    /// straight middle part) closed by two half spheres. Capsules are drawn scaled by (2 * radius,
    /// length, 2 * radius), so Draw keeps the end caps round: they take the tube's width on every
    /// axis and sit on the tube's scaled ends, which matches the physics capsule whose length
    /// leaves out the caps.
    /// </summary>
    public class PillPrimitive : GeometricPrimitive
    {
        const int Tessellation = 32;
        const int CapRings = 8;
        const float Radius = 0.5f;

        int m_topCapStart, m_bottomCapStart, m_indexCount;

        public PillPrimitive(GraphicsDevice graphicsDevice)
        {
            // Open tube from y = -0.5 to 0.5.
            for (int i = 0; i <= Tessellation; i++)
            {
                Vector3 normal = GetCircleVector(i, 1);
                AddVertex(normal * Radius + Vector3.Down * 0.5f, normal);
                AddVertex(normal * Radius + Vector3.Up * 0.5f, normal);
            }
            for (int i = 0; i < Tessellation; i++)
            {
                AddTriangle(i * 2, i * 2 + 1, i * 2 + 3);
                AddTriangle(i * 2, i * 2 + 3, i * 2 + 2);
            }

            // Each cap is a half sphere around the origin; Draw moves it onto its end.
            m_topCapStart = CurrentIndex;
            CreateCap(1);
            m_bottomCapStart = CurrentIndex;
            CreateCap(-1);
            m_indexCount = CurrentIndex;

            InitializePrimitive(graphicsDevice);
        }

        /// <summary>
        /// Half sphere of radius 0.5 on the side of the origin that sign (1 up, -1 down) points to:
        /// rings from the equator to the pole.
        /// </summary>
        void CreateCap(int sign)
        {
            int start = CurrentVertex;
            for (int r = 0; r < CapRings; r++)
            {
                float latitude = r * MathHelper.PiOver2 / CapRings;
                for (int i = 0; i < Tessellation; i++)
                {
                    Vector3 normal = GetCircleVector(i, (float)Math.Cos(latitude)) + Vector3.Up * sign * (float)Math.Sin(latitude);
                    AddVertex(normal * Radius, normal);
                }
            }
            int pole = CurrentVertex;
            AddVertex(Vector3.Up * sign * Radius, Vector3.Up * sign);

            for (int r = 0; r < CapRings - 1; r++)
            {
                for (int i = 0; i < Tessellation; i++)
                {
                    int next = (i + 1) % Tessellation;
                    int lower = start + r * Tessellation;
                    int upper = lower + Tessellation;
                    AddTriangle(lower + i, upper + i, upper + next);
                    AddTriangle(lower + i, upper + next, lower + next);
                }
            }
            int last = start + (CapRings - 1) * Tessellation;
            for (int i = 0; i < Tessellation; i++)
            {
                AddTriangle(pole, last + i, last + (i + 1) % Tessellation);
            }
        }

        public override void Draw(Matrix world, Matrix view, Matrix projection, Color color, int renderType, Vector3 cameraPosition)
        {
            DrawPart(world, view, projection, color, renderType, 0, m_topCapStart);

            // The caps keep the tube's axis and placement but take the average of its two widths
            // as their height, instead of the tube's length.
            float width = (world.Right.Length() + world.Backward.Length()) / 2;
            float length = world.Up.Length();
            Vector3 axis = length > 0.0001f ? world.Up / length : Vector3.Normalize(Vector3.Cross(world.Backward, world.Right));

            Matrix capWorld = world;
            capWorld.Up = axis * width;
            capWorld.Translation = world.Translation + world.Up * 0.5f;
            DrawPart(capWorld, view, projection, color, renderType, m_topCapStart, m_bottomCapStart - m_topCapStart);
            capWorld.Translation = world.Translation - world.Up * 0.5f;
            DrawPart(capWorld, view, projection, color, renderType, m_bottomCapStart, m_indexCount - m_bottomCapStart);
        }

        static Vector3 GetCircleVector(int i, float scale)
        {
            float angle = i * MathHelper.TwoPi / Tessellation;
            return new Vector3((float)Math.Cos(angle) * scale, 0, (float)Math.Sin(angle) * scale);
        }
    }
}

/*
 * Builds a sphere mesh from 16 latitude rings: 15 rings of 32 vertices sit between a bottom and a
 * top pole vertex, and each vertex's normal is its unit direction from the centre, scaled by the
 * radius to give its position. Triangle fans join each pole to its nearest ring, and each pair of
 * neighbouring rings is joined by quads split into two triangles, before the mesh goes to
 * InitializePrimitive.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Sphere centred on the origin, of diameter 1 unless another diameter is given (the joint
    /// markers use 0.3), built from latitude rings between two poles.
    /// </summary>
    public class SpherePrimitive : GeometricPrimitive
    {
        const int Tessellation = 16;

        public SpherePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }

        public SpherePrimitive(GraphicsDevice graphicsDevice, float diameter)
        {
            float radius = diameter / 2;
            int rings = Tessellation;
            int segments = Tessellation * 2;

            // Bottom pole, then rings from bottom to top, then the top pole.
            AddVertex(Vector3.Down * radius, Vector3.Down);
            for (int i = 0; i < rings - 1; i++)
            {
                // Latitude runs from -π/2 + π/16 at i = 0 to π/2 - π/16 at i = 14, so no ring
                // lands on a pole.
                float latitude = ((i + 1) * MathHelper.Pi / rings) - MathHelper.PiOver2;
                float y = (float)Math.Sin(latitude);
                float xz = (float)Math.Cos(latitude);
                for (int j = 0; j < segments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / segments;
                    Vector3 normal = new Vector3((float)Math.Cos(longitude) * xz, y, (float)Math.Sin(longitude) * xz);
                    AddVertex(normal * radius, normal);
                }
            }
            AddVertex(Vector3.Up * radius, Vector3.Up);

            int top = CurrentVertex - 1;
            for (int j = 0; j < segments; j++)
            {
                // Wraps segment 31 back to 0 so each ring closes.
                int next = (j + 1) % segments;
                AddTriangle(0, 1 + j, 1 + next);
                // top - segments is the first vertex of the highest ring, e.g. 481 - 32 = 449 with
                // 16 rings.
                AddTriangle(top, top - segments + j, top - segments + next);
            }
            for (int i = 0; i < rings - 2; i++)
            {
                for (int j = 0; j < segments; j++)
                {
                    int next = (j + 1) % segments;
                    // Ring i starts at 1 + i * 32, after the bottom pole; the 14 bands join the 15
                    // rings.
                    int lower = 1 + i * segments;
                    int upper = lower + segments;
                    AddTriangle(lower + j, upper + j, upper + next);
                    AddTriangle(lower + j, upper + next, lower + next);
                }
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}

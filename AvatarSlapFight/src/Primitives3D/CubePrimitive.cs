using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Cube of side 1 centred on the origin, so a scale of (width, height, length) gives a box of
    /// that size.
    /// </summary>
    public class CubePrimitive : GeometricPrimitive
    {
        public CubePrimitive(GraphicsDevice graphicsDevice)
        {
            Vector3[] normals =
            {
                Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY
            };

            foreach (Vector3 normal in normals)
            {
                // Two axes perpendicular to the face normal span the face.
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);

                int start = CurrentVertex;
                AddVertex((normal - side1 - side2) / 2, normal);
                AddVertex((normal - side1 + side2) / 2, normal);
                AddVertex((normal + side1 + side2) / 2, normal);
                AddVertex((normal + side1 - side2) / 2, normal);
                AddTriangle(start, start + 1, start + 2);
                AddTriangle(start, start + 2, start + 3);
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}

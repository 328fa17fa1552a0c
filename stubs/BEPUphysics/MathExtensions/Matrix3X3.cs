// Stand-in for BEPUphysics 0.16's Matrix3X3: a 3x3 rotation matrix in XNA's row-vector convention (rows are the
// Right, Up and Backward axes), with the members the game calls.
using Microsoft.Xna.Framework;

namespace BEPUphysics.MathExtensions
{
    public struct Matrix3X3
    {
        /// <summary>
        /// The elements are internal fields here, whereas BEPUphysics exposes M11 to M33 as public
        /// fields.
        /// </summary>
        internal float M11, M12, M13;
        internal float M21, M22, M23;
        internal float M31, M32, M33;

        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
        }

        public Vector3 Left
        {
            get { return new Vector3(-M11, -M12, -M13); }
            set { M11 = -value.X; M12 = -value.Y; M13 = -value.Z; }
        }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
        }

        public Vector3 Down
        {
            get { return new Vector3(-M21, -M22, -M23); }
        }

        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        internal static Matrix3X3 CreateFromMatrix(Matrix m)
        {
            Matrix3X3 r;
            r.M11 = m.M11; r.M12 = m.M12; r.M13 = m.M13;
            r.M21 = m.M21; r.M22 = m.M22; r.M23 = m.M23;
            r.M31 = m.M31; r.M32 = m.M32; r.M33 = m.M33;
            return r;
        }

        internal static Matrix3X3 CreateFromQuaternion(Quaternion q)
        {
            return CreateFromMatrix(Matrix.CreateFromQuaternion(q));
        }

        public static Matrix ToMatrix4X4(Matrix3X3 a)
        {
            return new Matrix(a.M11, a.M12, a.M13, 0,
                              a.M21, a.M22, a.M23, 0,
                              a.M31, a.M32, a.M33, 0,
                              0, 0, 0, 1);
        }

        public static Matrix3X3 CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return CreateFromMatrix(Matrix.CreateFromAxisAngle(Vector3.Normalize(axis), angle));
        }

        public static Matrix3X3 operator *(Matrix3X3 a, Matrix3X3 b)
        {
            Matrix3X3 r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33;
            return r;
        }

        /// <summary>Row vector times matrix: rotates v from the matrix's local frame into world space.</summary>
        public static Vector3 Transform(Vector3 v, Matrix3X3 matrix)
        {
            return new Vector3(v.X * matrix.M11 + v.Y * matrix.M21 + v.Z * matrix.M31,
                               v.X * matrix.M12 + v.Y * matrix.M22 + v.Z * matrix.M32,
                               v.X * matrix.M13 + v.Y * matrix.M23 + v.Z * matrix.M33);
        }

        public static void CreateQuaternion(ref Matrix3X3 r, out Quaternion q)
        {
            q = Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(ToMatrix4X4(r)));
        }

        /// <summary>General 3x3 inverse; matrix and result may be the same variable.</summary>
        public static void Invert(ref Matrix3X3 matrix, out Matrix3X3 result)
        {
            Matrix3X3 m = matrix;
            float c11 = m.M22 * m.M33 - m.M23 * m.M32;
            float c12 = m.M23 * m.M31 - m.M21 * m.M33;
            float c13 = m.M21 * m.M32 - m.M22 * m.M31;
            float det = m.M11 * c11 + m.M12 * c12 + m.M13 * c13;
            // A singular matrix with determinant 0 gives an all-zero result here, whereas
            // BEPUphysics divides by the determinant anyway and so yields non-finite entries.
            float inv = det != 0 ? 1f / det : 0f;
            result.M11 = c11 * inv;
            result.M12 = (m.M13 * m.M32 - m.M12 * m.M33) * inv;
            result.M13 = (m.M12 * m.M23 - m.M13 * m.M22) * inv;
            result.M21 = c12 * inv;
            result.M22 = (m.M11 * m.M33 - m.M13 * m.M31) * inv;
            result.M23 = (m.M13 * m.M21 - m.M11 * m.M23) * inv;
            result.M31 = c13 * inv;
            result.M32 = (m.M12 * m.M31 - m.M11 * m.M32) * inv;
            result.M33 = (m.M11 * m.M22 - m.M12 * m.M21) * inv;
        }
    }
}

// Stand-in for Unity's Matrix4x4: translation-rotation-scale matrices applied to points.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        // mRC: row R, column C.
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        /// <summary>The matrix that scales, then rotates, then translates.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            // Columns of the rotation are the rotated unit axes.
            Vector3 cx = q * new Vector3(1f, 0f, 0f);
            Vector3 cy = q * new Vector3(0f, 1f, 0f);
            Vector3 cz = q * new Vector3(0f, 0f, 1f);
            var m = new Matrix4x4();
            m.m00 = cx.x * s.x; m.m01 = cy.x * s.y; m.m02 = cz.x * s.z; m.m03 = pos.x;
            m.m10 = cx.y * s.x; m.m11 = cy.y * s.y; m.m12 = cz.y * s.z; m.m13 = pos.y;
            m.m20 = cx.z * s.x; m.m21 = cy.z * s.y; m.m22 = cz.z * s.z; m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>The point transformed by the matrix's first three rows (no projection).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);
    }
}

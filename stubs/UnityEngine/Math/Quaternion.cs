// Stand-in for Unity's Quaternion: rotations, with Unity's Euler order (Z, then X, then Y) and left-handed axes.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotation of z degrees around Z, then x around X, then y around Y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
            var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>Euler angles in degrees (each 0..360) that Euler(...) turns back into this rotation.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                // Entries of the rotation matrix R = Ry * Rx * Rz: R12 = -sin(ax), R10 = cos(ax) sin(az), R11 = cos(ax) cos(az).
                double qx = x, qy = y, qz = z, qw = w;
                double r12 = 2.0 * (qy * qz - qx * qw);
                double r10 = 2.0 * (qx * qy + qz * qw);
                double r11 = 1.0 - 2.0 * (qx * qx + qz * qz);
                double cx = Math.Sqrt(r10 * r10 + r11 * r11);
                double ax = Math.Atan2(-r12, cx);
                double ay, az;
                if (cx > 1E-05)
                {
                    ay = Math.Atan2(2.0 * (qx * qz + qy * qw), 1.0 - 2.0 * (qx * qx + qy * qy));
                    az = Math.Atan2(r10, r11);
                }
                else
                {
                    // Gimbal lock (X at +-90): put the whole turn on Y.
                    ay = Math.Atan2(-2.0 * (qx * qz - qy * qw), 1.0 - 2.0 * (qy * qy + qz * qz));
                    az = 0.0;
                }
                const double toDeg = 180.0 / Math.PI;
                return new Vector3(Wrap360((float)(ax * toDeg)), Wrap360((float)(ay * toDeg)), Wrap360((float)(az * toDeg)));
            }
        }

        private static float Wrap360(float degrees)
        {
            degrees %= 360f;
            if (degrees < 0f) degrees += 360f;
            return degrees >= 360f ? 0f : degrees + 0f; // + 0f turns -0 into 0
        }

        /// <summary>Rotation whose Z axis looks along forward and whose Y axis is as close as possible to upwards.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0f) return identity;
            Vector3 right = Cross(upwards, f);
            if (right.sqrMagnitude < 1E-12f)
            {
                // Up parallel to forward: any perpendicular axis will do.
                right = Cross(Math.Abs(f.x) < 0.9f ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 1f, 0f), f);
            }
            right = right.normalized;
            Vector3 up = Cross(f, right);
            return FromAxes(right, up, f);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        // Quaternion of the orthonormal basis whose columns are the rotated X, Y and Z axes.
        private static Quaternion FromAxes(Vector3 c0, Vector3 c1, Vector3 c2)
        {
            float m00 = c0.x, m10 = c0.y, m20 = c0.z;
            float m01 = c1.x, m11 = c1.y, m21 = c1.z;
            float m02 = c2.x, m12 = c2.y, m22 = c2.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q;
        }

        /// <summary>Spherical interpolation along the shorter arc; t is clamped to 0..1.</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            float wa, wb;
            if (dot > 0.9995f)
            {
                wa = 1f - t;
                wb = t;
            }
            else
            {
                float theta = (float)Math.Acos(dot);
                float sin = (float)Math.Sin(theta);
                wa = (float)Math.Sin((1f - t) * theta) / sin;
                wb = (float)Math.Sin(t * theta) / sin;
            }
            var q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n > 0f ? new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n) : identity;
        }

        /// <summary>The rotation rhs followed by lhs.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>The point rotated by the rotation.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F5", c) + ", " + y.ToString("F5", c) + ", " + z.ToString("F5", c) + ", " + w.ToString("F5", c) + ")";
        }
    }
}

// A plain stand-in for Unity's engine API (UnityEngine), not Unity itself: the vector and rotation
// math that the game's scripts and the host example call, done with System.Numerics.
using System;
using System.Globalization;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(Numerics.Vector3 value) : this(value.X, value.Y, value.Z) { }

        internal Numerics.Vector3 numerics => new Numerics.Vector3(x, y, z);

        public static Vector3 zero => new Vector3(0, 0, 0);

        public float magnitude => numerics.Length();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.numerics + b.numerics);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.numerics - b.numerics);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.numerics);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.numerics * d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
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

        internal Quaternion(Numerics.Quaternion value) : this(value.X, value.Y, value.Z, value.W) { }

        internal Numerics.Quaternion numerics => new Numerics.Quaternion(x, y, z, w);

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>Unity turns about Z, then X, then Y: q = qY * qX * qZ.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        /// <summary>
        /// A zero axis gives NaN components here, from normalizing a zero vector, where Unity
        /// returns the identity; frame avoids this by turning only when the spin is above zero.
        /// </summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new Quaternion(Numerics.Quaternion.CreateFromAxisAngle(Numerics.Vector3.Normalize(axis.numerics), angle * Mathf.Deg2Rad));

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(Numerics.Quaternion.Inverse(rotation.numerics));

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) =>
            new Quaternion(Numerics.Quaternion.Lerp(a.numerics, b.numerics, Math.Clamp(t, 0, 1)));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.numerics * b.numerics);
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => new Vector3(Numerics.Vector3.Transform(point.numerics, rotation.numerics));

        /// <summary>
        /// The angles that Euler takes back to this rotation, as Unity gives them: X within -90..90,
        /// each angle in [0, 360).
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                Numerics.Quaternion q = Numerics.Quaternion.Normalize(numerics);
                // Entries of the rotation matrix R = Ry * Rx * Rz.
                float m02 = 2 * (q.X * q.Z + q.Y * q.W), m22 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
                float m10 = 2 * (q.X * q.Y + q.Z * q.W), m11 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
                float m12 = 2 * (q.Y * q.Z - q.X * q.W), m00 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
                float m20 = 2 * (q.X * q.Z - q.Y * q.W);
                float pitch = MathF.Asin(Math.Clamp(-m12, -1, 1));
                if (MathF.Abs(m12) > 0.9999f)
                    return degrees(pitch, MathF.Atan2(-m20, m00), 0);
                return degrees(pitch, MathF.Atan2(m02, m22), MathF.Atan2(m10, m11));
            }
        }

        static Vector3 degrees(float x, float y, float z) => new Vector3(wrap(x), wrap(y), wrap(z));

        static float wrap(float radians)
        {
            float angle = radians * Mathf.Rad2Deg % 360;
            return angle < 0 ? angle + 360 : angle;
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = MathF.PI / 180;
        public const float Rad2Deg = 180 / MathF.PI;

        public static float Abs(float f) => MathF.Abs(f);
    }
}

/*
 * Stand-in for the game engine's maths types (UnityEngine), which do not run here: the members
 * src/ uses, with real maths. Euler angles are in degrees, applied z, then x, then y.
 */
using System;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;

        public Vector2 (float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 operator * (Vector2 v, float f) => new Vector2 (v.x * f, v.y * f);

        public static Vector2 Lerp (Vector2 a, Vector2 b, float t) {
            t = Mathf.Clamp01 (t);
            return new Vector2 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3 (float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3 (0, 0, 0);
        public static Vector3 up => new Vector3 (0, 1, 0);
        public static Vector3 down => new Vector3 (0, -1, 0);
        public static Vector3 forward => new Vector3 (0, 0, 1);

        /// <summary>
        /// Any index other than 0 or 1 gives z in this stub, unlike Unity, which throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;

        public float magnitude => (float) Math.Sqrt (x * x + y * y + z * z);

        public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator * (Vector3 v, float f) => new Vector3 (v.x * f, v.y * f, v.z * f);
        public static Vector3 operator / (Vector3 v, float f) => new Vector3 (v.x / f, v.y / f, v.z / f);

        public static float Distance (Vector3 a, Vector3 b) => (a - b).magnitude;

        static Vector3 Cross (Vector3 a, Vector3 b) => new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        internal static Vector3 Rotate (Quaternion q, Vector3 v) {
            var u = new Vector3 (q.x, q.y, q.z);
            var t = Cross (u, v) * 2;
            return v + t * q.w + Cross (u, t);
        }

        public override string ToString () => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion (float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public static Quaternion identity => new Quaternion (0, 0, 0, 1);

        public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion (
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator * (Quaternion q, Vector3 v) => Vector3.Rotate (q, v);

        public static Quaternion Inverse (Quaternion q) => new Quaternion (-q.x, -q.y, -q.z, q.w);

        static Quaternion Axis (float degrees, int axis) {
            float half = degrees * Mathf.Deg2Rad / 2, s = (float) Math.Sin (half);
            return new Quaternion (axis == 0 ? s : 0, axis == 1 ? s : 0, axis == 2 ? s : 0, (float) Math.Cos (half));
        }

        public static Quaternion Euler (float x, float y, float z) => Axis (y, 1) * Axis (x, 0) * Axis (z, 2);

        public static Quaternion Euler (Vector3 euler) => Euler (euler.x, euler.y, euler.z);

        public Vector3 eulerAngles {
            get {
                double ex = Math.Asin (Math.Clamp (-2 * (y * z - w * x), -1, 1));
                double ey = Math.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                double ez = Math.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                return new Vector3 (Degrees (ex), Degrees (ey), Degrees (ez));
            }
        }

        static float Degrees (double radians) => (float) ((radians / Math.PI * 180 + 360) % 360);

        /// <summary>The rotation that looks along forward with no roll, up being the world's up.</summary>
        public static Quaternion LookRotation (Vector3 forward) {
            float flat = (float) Math.Sqrt (forward.x * forward.x + forward.z * forward.z);
            return Euler ((float) -Math.Atan2 (forward.y, flat) * Mathf.Rad2Deg, (float) Math.Atan2 (forward.x, forward.z) * Mathf.Rad2Deg, 0);
        }

        /// <summary>Normalised linear interpolation along the shorter way, t clamped to [0, 1].</summary>
        public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
            t = Mathf.Clamp01 (t);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            var q = new Quaternion (a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float n = (float) Math.Sqrt (q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion (q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public struct Ray {
        public Vector3 origin, direction;

        /// <summary>
        /// A zero direction divides by zero here and gives NaN components, unlike Unity, which
        /// normalises it to the zero vector.
        /// </summary>
        public Ray (Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction / direction.magnitude);
    }

    public static class Mathf {
        public const float Deg2Rad = (float) Math.PI / 180, Rad2Deg = 180 / (float) Math.PI;

        public static int Max (int a, int b) => Math.Max (a, b);

        public static int RoundToInt (float f) => (int) Math.Round (f, MidpointRounding.ToEven);

        public static float Clamp01 (float f) => Math.Clamp (f, 0, 1);
    }

    public static class Random {
        static readonly System.Random random = new System.Random ();

        /// <summary>Both ends included.</summary>
        public static float Range (float min, float max) => min + (float) (random.Next (int.MaxValue) / (double) (int.MaxValue - 1)) * (max - min);

        /// <summary>max left out.</summary>
        public static int Range (int min, int max) => random.Next (min, max);
    }
}

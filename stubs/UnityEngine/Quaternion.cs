// Stand-in for the game engine (UnityEngine): Quaternion with the engine's conventions
// (Euler angles in degrees applied z, then x, then y).
using System;

namespace UnityEngine {
  public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion operator *(Quaternion a, Quaternion b) {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2 * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
    public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
    public override bool Equals(object o) { return o is Quaternion && this == (Quaternion) o; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
    public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }

    public static float Dot(Quaternion a, Quaternion b) {
      return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      Vector3 n = axis.normalized;
      double h = angle * Mathf.Deg2Rad / 2;
      float s = (float) Math.Sin(h);
      return new Quaternion(n.x * s, n.y * s, n.z * s, (float) Math.Cos(h));
    }

    public static Quaternion Euler(float x, float y, float z) {
      return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    }

    public static Quaternion Euler(Vector3 e) {
      return Euler(e.x, e.y, e.z);
    }

    public Vector3 eulerAngles {
      get {
        float m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
        float m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
        float m20 = 2 * (x * z - w * y), m00 = 1 - 2 * (y * y + z * z);
        double ax = Math.Asin(Mathf.Clamp(-m12, -1, 1)), ay, az;
        if (Math.Abs(m12) < 0.99999f) {
          ay = Math.Atan2(m02, m22);
          az = Math.Atan2(m10, m11);
        } else {
          ay = Math.Atan2(-m20, m00);
          az = 0;
        }
        return new Vector3(Deg(ax), Deg(ay), Deg(az));
      }
    }

    static float Deg(double r) {
      float d = (float) (r * Mathf.Rad2Deg) % 360;
      return d < 0 ? d + 360 : d + 0f;
    }

    public static Quaternion Inverse(Quaternion q) {
      float n = Dot(q, q);
      return n < 1e-12f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public static float Angle(Quaternion a, Quaternion b) {
      float d = Math.Min(Math.Abs(Dot(a, b)), 1);
      return d > 0.999999f ? 0 : (float) Math.Acos(d) * 2 * Mathf.Rad2Deg;
    }

    static Quaternion Normalize(Quaternion q) {
      float n = (float) Math.Sqrt(Dot(q, q));
      return n < 1e-12f ? identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
    }

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
      t = Mathf.Clamp01(t);
      float s = Dot(a, b) < 0 ? -1 : 1;
      return Normalize(new Quaternion(a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t, a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t));
    }
  }
}

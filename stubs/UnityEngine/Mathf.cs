// Stand-in for the game engine (UnityEngine): Mathf, Random (with a seed so that runs can
// repeat), Color, Color32 and Rect.
using System;

namespace UnityEngine {
  public static class Mathf {
    public const float PI = (float) Math.PI;
    public const float Deg2Rad = PI / 180;
    public const float Rad2Deg = 180 / PI;
    public const float Epsilon = float.Epsilon;
    public const float Infinity = float.PositiveInfinity;
    public const float NegativeInfinity = float.NegativeInfinity;

    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static int Max(int a, int b) { return a > b ? a : b; }
    public static float Min(params float[] v) { float m = v[0]; foreach (float f in v) { m = Min(m, f); } return m; }
    public static float Max(params float[] v) { float m = v[0]; foreach (float f in v) { m = Max(m, f); } return m; }
    public static float Sign(float f) { return f >= 0 ? 1 : -1; }
    public static float Sqrt(float f) { return (float) Math.Sqrt(f); }
    public static float Pow(float f, float p) { return (float) Math.Pow(f, p); }
    public static float Sin(float f) { return (float) Math.Sin(f); }
    public static float Cos(float f) { return (float) Math.Cos(f); }
    public static float Tan(float f) { return (float) Math.Tan(f); }
    public static float Atan2(float y, float x) { return (float) Math.Atan2(y, x); }
    public static float Floor(float f) { return (float) Math.Floor(f); }
    public static float Ceil(float f) { return (float) Math.Ceiling(f); }
    public static float Round(float f) { return (float) Math.Round(f); }
    public static int FloorToInt(float f) { return (int) Math.Floor(f); }
    public static int CeilToInt(float f) { return (int) Math.Ceiling(f); }
    public static int RoundToInt(float f) { return (int) Math.Round(f); }
    public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
    public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
    public static float Clamp01(float v) { return Clamp(v, 0, 1); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
    public static float InverseLerp(float a, float b, float v) { return a != b ? Clamp01((v - a) / (b - a)) : 0; }
    public static bool Approximately(float a, float b) { return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1e-7f); }
    public static float Repeat(float t, float length) { return Clamp(t - Floor(t / length) * length, 0, length); }

    public static float PingPong(float t, float length) {
      t = Repeat(t, length * 2);
      return length - Math.Abs(t - length);
    }

    public static float DeltaAngle(float current, float target) {
      float d = Repeat(target - current, 360);
      return d > 180 ? d - 360 : d;
    }

    public static float LerpAngle(float a, float b, float t) {
      return a + DeltaAngle(a, b) * Clamp01(t);
    }

    public static float MoveTowards(float current, float target, float maxDelta) {
      return Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
    }

    public static float SmoothStep(float from, float to, float t) {
      t = Clamp01(t);
      t = -2 * t * t * t + 3 * t * t;
      return to * t + from * (1 - t);
    }
  }

  public static class Random {
    static System.Random rng = new System.Random();

    public static void InitState(int seed) {
      rng = new System.Random(seed);
    }

    public static int seed {
      set { InitState(value); }
    }

    // From 0 to 1, both included.
    public static float value {
      get { return rng.Next(0, (1 << 24) + 1) / (float) (1 << 24); }
    }

    // The maximum is excluded for whole numbers (unless equal to the minimum), included for floats.
    public static int Range(int min, int max) {
      return max <= min ? min : rng.Next(min, max);
    }

    public static float Range(float min, float max) {
      return min + (max - min) * value;
    }

    public static Vector2 insideUnitCircle {
      get { double a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(rng.NextDouble()); return new Vector2((float) (Math.Cos(a) * r), (float) (Math.Sin(a) * r)); }
    }
  }

  public struct Color {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color white { get { return new Color(1, 1, 1); } }
    public static Color black { get { return new Color(0, 0, 0); } }
    public static Color clear { get { return new Color(0, 0, 0, 0); } }
    public static Color red { get { return new Color(1, 0, 0); } }
    public static Color green { get { return new Color(0, 1, 0); } }
    public static Color blue { get { return new Color(0, 0, 1); } }
    public static Color yellow { get { return new Color(1, 0.921568632f, 0.015686275f); } }
    public static Color cyan { get { return new Color(0, 1, 1); } }
    public static Color magenta { get { return new Color(1, 0, 1); } }
    public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
    public static Color grey { get { return gray; } }

    public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
    public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
    public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
    public static Color operator *(Color x, float f) { return new Color(x.r * f, x.g * f, x.b * f, x.a * f); }
    public static Color operator *(float f, Color x) { return x * f; }
    public static Color operator /(Color x, float f) { return new Color(x.r / f, x.g / f, x.b / f, x.a / f); }
    public static bool operator ==(Color x, Color y) { return Math.Abs(x.r - y.r) + Math.Abs(x.g - y.g) + Math.Abs(x.b - y.b) + Math.Abs(x.a - y.a) < 1e-5f; }
    public static bool operator !=(Color x, Color y) { return !(x == y); }
    public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
    public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

    public override bool Equals(object o) { return o is Color && this == (Color) o; }
    public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
    public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }

    public static Color Lerp(Color x, Color y, float t) {
      t = Mathf.Clamp01(t);
      return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    }
  }

  public struct Color32 {
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    public static implicit operator Color32(Color c) { return new Color32(B(c.r), B(c.g), B(c.b), B(c.a)); }

    static byte B(float f) {
      return (byte) Math.Round(Mathf.Clamp01(f) * 255);
    }
  }

  public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }

    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) {
    }

    public float xMin { get { return x; } }
    public float yMin { get { return y; } }
    public float xMax { get { return x + width; } }
    public float yMax { get { return y + height; } }
    public Vector2 position { get { return new Vector2(x, y); } }
    public Vector2 size { get { return new Vector2(width, height); } }
    public Vector2 center { get { return new Vector2(x + width / 2, y + height / 2); } }

    public bool Contains(Vector2 p) {
      return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    }

    public override string ToString() {
      return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
  }
}

// Stand-in for the game engine (UnityEngine): Mathf, Random (with a seed so that runs can
// repeat), Color and Rect.
using System;

namespace UnityEngine {
  public static class Mathf {
    public const float PI = (float) Math.PI;
    public const float Deg2Rad = PI / 180;
    public const float Rad2Deg = 180 / PI;

    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static int Max(int a, int b) { return a > b ? a : b; }
    public static float Sign(float f) { return f >= 0 ? 1 : -1; }
    public static float Sin(float f) { return (float) Math.Sin(f); }
    public static int FloorToInt(float f) { return (int) Math.Floor(f); }
    public static int RoundToInt(float f) { return (int) Math.Round(f); }
    public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
    public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
    public static float Clamp01(float v) { return Clamp(v, 0, 1); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static float Repeat(float t, float length) { return Clamp(t - (float) Math.Floor(t / length) * length, 0, length); }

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
  }

  public static class Random {
    /// <summary>
    /// Values come from System.Random, so a seed set through InitState repeats runs here but gives
    /// a different sequence from the engine's own generator for the same seed.
    /// </summary>
    static System.Random rng = new System.Random();

    public static void InitState(int seed) {
      rng = new System.Random(seed);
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

    public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
    public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
    public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
    public static Color operator *(Color x, float f) { return new Color(x.r * f, x.g * f, x.b * f, x.a * f); }
    public static Color operator *(float f, Color x) { return x * f; }
    public static Color operator /(Color x, float f) { return new Color(x.r / f, x.g / f, x.b / f, x.a / f); }
    public static bool operator ==(Color x, Color y) { return Math.Abs(x.r - y.r) + Math.Abs(x.g - y.g) + Math.Abs(x.b - y.b) + Math.Abs(x.a - y.a) < 1e-5f; }
    public static bool operator !=(Color x, Color y) { return !(x == y); }

    public override bool Equals(object o) { return o is Color && this == (Color) o; }
    public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
    public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }

    public static Color Lerp(Color x, Color y, float t) {
      t = Mathf.Clamp01(t);
      return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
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
  }
}

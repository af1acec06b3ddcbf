/*
 * Hue-saturation-brightness color with every component in 0–1. It converts to and from Unity's
 * Color and blends two colors along the hue circle. FromColor and ToColor both split hue into six
 * 60° sectors.
 */
using System;
using UnityEngine;

[Serializable]
public struct HSBColor {
    public float h; // 0 - 1
    public float s;  // 0 - 1
    public float b;  // 0 - 1
    public float a;  // 0 - 1

    public HSBColor(float h, float s, float b, float a) {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(float h, float s, float b) {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = 1f;
    }

    public HSBColor(Color col) {
        HSBColor temp = FromColor(col);
        h = temp.h;
        s = temp.s;
        b = temp.b;
        a = temp.a;
    }

    public static HSBColor FromColor(Color color)
    {
        // Black (max 0) returns h, s and b all at 0 and keeps the alpha.
        HSBColor ret = new HSBColor(0f, 0f, 0f, color.a);

        float r = color.r;
        float g = color.g;
        float b = color.b;

        float max = Mathf.Max(r, Mathf.Max(g, b));

        if (max <= 0) {
            return ret;
        }

        float min = Mathf.Min(r, Mathf.Min(g, b));
        float dif = max - min;

        // Hue is worked out from whichever channel is largest, and green is tested before blue.
        // Yellow (1,1,0) gives (0−1)/1·60+120 = 60°, so h ≈ 0.167. Red-max with b > g, as in
        // (1,0,0.5), gives 330°, so h ≈ 0.917.
        if (max > min) {
            if (g == max) {
                ret.h = (b - r) / dif * 60f + 120f;
            }
            else if (b == max) {
                ret.h = (r - g) / dif * 60f + 240f;
            }
            else if (b > g) {
                ret.h = (g - b) / dif * 60f + 360f;
            }
            else {
                ret.h = (g - b) / dif * 60f;
            }
            if (ret.h < 0) {
                ret.h = ret.h + 360f;
            }
        }
        else {
            // Grey has no hue, so 0 is used.
            ret.h = 0;
        }

        ret.h *= 1f / 360f;
        // For (1,0,0.5), s = 1/1 = 1 and b = 1.
        ret.s = (dif / max) * 1f;
        ret.b = max;
        return ret;
    }

    public static Color ToColor(HSBColor hsbColor)
    {
        float r = hsbColor.b;
        float g = hsbColor.b;
        float b = hsbColor.b;
        // Zero saturation yields grey, with every channel equal to b.
        if (hsbColor.s != 0) {
            float max = hsbColor.b;
            // dif is the spread between the highest and lowest channel, and min is the lowest.
            // With h = 0.5 and s = b = 1, 180° falls in the under-240° branch and gives r = 0, g =
            // 1, b = 1 (cyan).
            float dif = hsbColor.b * hsbColor.s;
            float min = hsbColor.b - dif;

            float h = hsbColor.h * 360f;

            if (h < 60f) {
                r = max;
                g = h * dif / 60f + min;
                b = min;
            }
            else if (h < 120f) {
                r = -(h - 120f) * dif / 60f + min;
                g = max;
                b = min;
            }
            else if (h < 180f) {
                r = min;
                g = max;
                b = (h - 120f) * dif / 60f + min;
            }
            else if (h < 240f) {
                r = min;
                g = -(h - 240f) * dif / 60f + min;
                b = max;
            }
            else if (h < 300f) {
                r = (h - 240f) * dif / 60f + min;
                g = min;
                b = max;
            }
            else if (h <= 360f) {
                r = max;
                g = min;
                b = -(h - 360f) * dif / 60 + min;
            }
            else {
                r = 0;
                g = 0;
                b = 0;
            }
        }

        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b), hsbColor.a);
    }

    public Color ToColor()
    {
        return ToColor(this);
    }

    public override string ToString() {
        return "H:" + h + " S:" + s + " B:" + b;
    }

    public static HSBColor Lerp(HSBColor a, HSBColor b, float t)
    {
        float h, s;
        
        //check special case were a or b is grey -> Always lerp to the color
        if (a.b == 0) {
            h = b.h;
            s = b.s;
        }
        else if (b.b == 0) {
            h = a.h;
            s = a.s;
        }
        else {
            // When one endpoint is unsaturated, only the hue comes from the other; saturation
            // still blends.
            if (a.s == 0) {
                h = b.h;
            }
            else if (b.s == 0) {
                h = a.h;
            }
            else {
                // works around bug with LerpAngle
                float angle = Mathf.LerpAngle(a.h * 360f, b.h * 360f, t);
                
                // LerpAngle takes the short way and can leave 0–360, so the loops wrap it back.
                // Going from 324° to 36° at t = 0.5 gives 360°, so h = 1.0.
                for (; angle < 0; angle += 360) ;
                for (; angle > 360; angle -= 360) ;
                h = angle / 360f;
            }
            s = Mathf.Lerp(a.s, b.s, t);
        }
        
        // Brightness and alpha always blend linearly, and Mathf.Lerp clamps t to 0–1.
        return new HSBColor(h, s, Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
    }
}

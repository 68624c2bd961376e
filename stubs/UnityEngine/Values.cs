// Stand-in for Unity (Color, ColorUtility, Random, Ray, Bounds): a plain replacement so the game's scripts build and run outside the engine.
using System.Globalization;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color cyan => new Color(0, 1, 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = Color.white;
            // Only strings that start with "#" are read here, so a colour name such as "red" gives
            // false in this stub, while Unity also accepts a set of named colours.
            if (s == null || !s.StartsWith("#") || !uint.TryParse(s.Substring(1), NumberStyles.HexNumber, null, out uint v))
            {
                return false;
            }
            switch (s.Length)
            {
                case 4: v = (v >> 8) * 0x110000 + (v >> 4 & 15) * 0x1100 + (v & 15) * 0x11; goto case 7;
                case 5: v = (v >> 12) * 0x11000000 + (v >> 8 & 15) * 0x110000 + (v >> 4 & 15) * 0x1100 + (v & 15) * 0x11; goto case 9;
                case 7: v = v << 8 | 0xFF; goto case 9;
                case 9: color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f); return true;
                default: return false;
            }
        }

        public static string ToHtmlStringRGB(Color c) => B(c.r) + B(c.g) + B(c.b);
        static string B(float f) => Mathf.RoundToInt(Mathf.Clamp01(f) * 255).ToString("X2");
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// The seed feeds System.Random, so a given seed gives a different sequence here than in
        /// Unity.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;
        public static float value => (float)rng.NextDouble();

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = value * 2 - 1, t = value * 2 * Mathf.PI, r = Mathf.Sqrt(1 - z * z);
                return new Vector3(r * Mathf.Cos(t), r * Mathf.Sin(t), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 max => center + extents;
    }
}

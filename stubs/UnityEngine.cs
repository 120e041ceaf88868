/*
 * Stand-in for the game's UnityEngine assembly: only the members that src/ calls. Nothing is drawn
 * on a screen.
 */
namespace UnityEngine
{
    public class Texture2D
    {
        public string name;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float xMax => x + width;
        public float yMax => y + height;

        /// <summary>
        /// Prints (x, y, widthxheight), unlike Unity, which names each field and gives two
        /// decimals.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {width}x{height})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class GUI
    {
        public static Color color = Color.white;
    }
}

// Stand-in for the game's TaleWorlds.Library: only what the module and its example use.
namespace TaleWorlds.Library
{
    public struct Color
    {
        public Color(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public static Color White => new Color(1f, 1f, 1f);
        public float Red { get; }
        public float Green { get; }
        public float Blue { get; }

        public override string ToString() => $"({Red}, {Green}, {Blue})";
    }
}

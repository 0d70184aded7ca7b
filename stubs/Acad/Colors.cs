// Stand-in for the CAD host's .NET API (colours): a colour keeps the method and index it was made with.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer, ByBlock, ByColor, ByAci, None }

    public sealed class Color
    {
        private Color(ColorMethod colorMethod, short colorIndex)
        {
            ColorMethod = colorMethod;
            ColorIndex = colorIndex;
        }

        public ColorMethod ColorMethod { get; }

        public short ColorIndex { get; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) => new Color(colorMethod, colorIndex);
    }
}

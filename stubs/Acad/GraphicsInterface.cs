// Stand-in for the CAD host's .NET API (graphics): nothing is drawn here, so these calls only accept
// what the plug-in hands them.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum TransientDrawingMode { DirectShortTerm, DirectTopmost, Main, Highlight }

    public class TransientManager
    {
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();

        /// <summary>
        /// Draws nothing yet reports success; the host would show it.
        /// </summary>
        public bool AddTransient(Entity drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers) => true;

        public void UpdateTransient(Entity drawable, IntegerCollection viewportNumbers) { }

        public bool EraseTransients(TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers) => true;
    }

    public class Viewport
    {
        /// <summary>
        /// Always one pixel per unit; the host's count follows the zoom.
        /// </summary>
        public Point2d GetNumPixelsInUnitSquare(Point3d point) => new Point2d(1, 1);

        public Matrix3d ModelToEyeTransform => Matrix3d.Identity;
    }

    public class ViewportGeometry
    {
        public bool PolygonEye(Point3dCollection points) => true;
    }

    public class ViewportDraw
    {
        public Viewport Viewport { get; } = new Viewport();

        public ViewportGeometry Geometry { get; } = new ViewportGeometry();
    }
}

/*
 * Tests whether two 3D extents overlap once projected onto the XY plane. Z is ignored.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace SoldeVan.Extension
{
    static class Extents3dExtension
    {
        internal static bool IsIntersectOnZPlane(Extents3d first,Extents3d second)
        {
            var firstX = first.MinPoint.X;
            var firstW = first.MaxPoint.X - first.MinPoint.X;
            var firstY = first.MinPoint.Y;
            var firstH = first.MaxPoint.Y - first.MinPoint.Y;

            var secondX = second.MinPoint.X;
            var secondW = second.MaxPoint.X - second.MinPoint.X;
            var secondY = second.MinPoint.Y;
            var secondH = second.MaxPoint.Y - second.MinPoint.Y;
            // The rectangles miss only when one begins past the other's far edge on X or on Y. The
            // comparisons are strict, so touching edges count as intersecting: first X 0..10 and
            // second X starting at 10 still intersect.
            if (secondX > firstX + firstW ||
                firstX > secondX + secondW ||
                secondY > firstY + firstH ||
                firstY > secondY + secondH)
            {
                return false;
            }
            return true;
        }
    }
}

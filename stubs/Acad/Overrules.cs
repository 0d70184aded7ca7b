// Stand-in for the CAD host's .NET API (overrules and grips): a registry of overrules by class,
// and grip data whose status calls the host makes while a grip is dragged (Editor.DragGrip).
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum GetGripPointsFlags { GripPointsOnly = 1 }

    public enum MoveGripPointsFlags { Polar = 1 }

    public abstract class Overrule : RXObject
    {
        private static readonly List<KeyValuePair<RXClass, Overrule>> _registry = new List<KeyValuePair<RXClass, Overrule>>();

        public static bool Overruling { get; set; }

        public static void AddOverrule(RXClass targetClass, Overrule overrule, bool addAtLast)
        {
            var entry = new KeyValuePair<RXClass, Overrule>(targetClass, overrule);
            if (addAtLast) _registry.Add(entry); else _registry.Insert(0, entry);
        }

        public static void RemoveOverrule(RXClass targetClass, Overrule overrule)
        {
            _registry.RemoveAll(x => x.Key == targetClass && x.Value == overrule);
        }

        /// <summary>The overrules that apply to the object now: none while overruling is off.</summary>
        internal static List<T> Registered<T>(RXObject target) where T : Overrule
        {
            if (!Overruling)
                return new List<T>();
            RXClass rxClass = GetClass(target.GetType());
            return _registry.Where(x => x.Key == rxClass).Select(x => x.Value).OfType<T>().ToList();
        }
    }

    /// <summary>The host's own grips are not modelled: the base methods add and move nothing.</summary>
    public class GripOverrule : Overrule
    {
        public virtual void GetGripPoints(Entity entity, GripDataCollection grips, double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags) { }

        public virtual void MoveGripPointsAt(Entity entity, GripDataCollection grips, Vector3d offset, MoveGripPointsFlags bitFlags) { }
    }

    public class GripData
    {
        public enum Status { GripStart, GripEnd, GripAbort, Stretch, Move, Rotate, Scale, Mirror }

        public enum DrawType { WcsCommonDraw, HoverGrip, HotGrip, WarmGrip }

        public Point3d GripPoint { get; set; }

        public virtual bool ViewportDraw(ViewportDraw worldDraw, ObjectId entityId, DrawType type, Point3d? imageGripPoint, int gripSizeInPixels) => false;

        public virtual void OnGripStatusChanged(ObjectId entityId, Status newStatus) { }
    }

    public class GripDataCollection : List<GripData>
    {
    }
}

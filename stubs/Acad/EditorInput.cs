// Stand-in for the CAD host's .NET API (command line): messages go to standard output, and each
// prompt reads one line from the text input that the host hands the editor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None, OK, Cancel, Error }

    public class PromptEntityOptions
    {
        public PromptEntityOptions(string message) { Message = message; }

        public string Message { get; set; }
    }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message) { Message = message; }

        public string Message { get; set; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] _ids;

        internal SelectionSet(ObjectId[] ids) { _ids = ids; }

        public ObjectId[] GetObjectIds() => (ObjectId[])_ids.Clone();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        public SelectionSet Value { get; }
    }

    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        public Point3d Value { get; }
    }

    public class Editor
    {
        private readonly Document _document;

        internal Editor(Document document) { _document = document; }

        /// <summary>Where the prompts read their answers; the host sets it.</summary>
        public TextReader Input { get; set; } = TextReader.Null;

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>Reads handles separated by spaces, or ALL for every entity of model space.</summary>
        public PromptSelectionResult GetSelection()
        {
            WriteMessage("\nSelect objects: ");
            string line = Input.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return new PromptSelectionResult(line == null ? PromptStatus.Cancel : PromptStatus.Error, null);

            Database db = _document.Database;
            var ids = new List<ObjectId>();
            foreach (string token in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (token.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                {
                    ids.AddRange(db.ModelSpace);
                    continue;
                }
                ObjectId id = ObjectId.Null;
                if (long.TryParse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle))
                    id = db.GetObjectId(false, new Handle(handle), 0);
                if (id.IsNull || id.Object.OwnerId != db.ModelSpace.ObjectId)
                    WriteMessage("\n" + token + ": not found");
                else if (!ids.Contains(id))
                    ids.Add(id);
            }
            return ids.Count == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }

        /// <summary>Reads "x,y" or "x,y,z".</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            WriteMessage(options.Message);
            string line = Input.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return new PromptPointResult(line == null ? PromptStatus.Cancel : PromptStatus.Error, Point3d.Origin);

            string[] parts = line.Split(',');
            var values = new double[3];
            if (parts.Length < 2 || parts.Length > 3 ||
                parts.Where((part, i) => !double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])).Any())
                return new PromptPointResult(PromptStatus.Error, Point3d.Origin);
            return new PromptPointResult(PromptStatus.OK, new Point3d(values[0], values[1], values[2]));
        }

        /// <summary>
        /// Drags the grip at gripPoint by offset as the host does: the grip overrules of the entity's
        /// class give its grips; after GripStart, MoveGripPointsAt is called as the cursor moves
        /// there in steps of at most 10 units, and once more for the click, then GripEnd.
        /// False when no grip is at gripPoint.
        /// </summary>
        public bool DragGrip(ObjectId entityId, Point3d gripPoint, Vector3d offset)
        {
            var entity = (Entity)entityId.GetObject(OpenMode.ForRead);
            var overrules = Overrule.Registered<GripOverrule>(entity);
            var grips = new GripDataCollection();
            foreach (GripOverrule overrule in overrules)
                overrule.GetGripPoints(entity, grips, 1, 5, Vector3d.ZAxis, GetGripPointsFlags.GripPointsOnly);

            GripData grip = grips.FirstOrDefault(x => x.GripPoint.DistanceTo(gripPoint) < 1e-6);
            if (grip == null)
                return false;

            grip.OnGripStatusChanged(entityId, GripData.Status.GripStart);
            int steps = Math.Max(1, (int)Math.Ceiling(offset.Length / 10));
            for (int step = 1; step <= steps + 1; step++)
            {
                foreach (GripOverrule overrule in overrules)
                    overrule.MoveGripPointsAt(entity, new GripDataCollection { grip }, offset * Math.Min(step, steps) / steps, 0);
            }
            grip.OnGripStatusChanged(entityId, GripData.Status.GripEnd);
            return true;
        }
    }
}

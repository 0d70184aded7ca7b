// Stand-in for the CAD host's drawing files: DWG can't be read here, so a drawing is a JSON text
// file (its format is in the README). Read builds the in-memory database; Write saves it back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD
{
    internal static class DrawingFile
    {
        public static Database Read(string fileName)
        {
            JObject root = JObject.Parse(File.ReadAllText(fileName));
            // New handles start after the file's own, so that no object takes another's.
            var handles = root.SelectTokens("$..handle").Select(x => ParseHandle((string)x)).ToList();
            var db = new Database(handles.Count == 0 ? 0 : handles.Max());

            foreach (JObject style in root["textStyles"] ?? new JArray())
                db.TextStyleTable.Add(WithHandle(db, new TextStyleTableRecord { Name = (string)style["name"] }, style));

            var blocks = (root["blocks"] ?? new JArray()).Cast<JObject>().ToList();
            foreach (JObject block in blocks)
                db.BlockTable.Add(WithHandle(db, new BlockTableRecord { Name = (string)block["name"], IsDynamicBlock = (bool?)block["dynamic"] ?? false }, block));
            foreach (JObject block in blocks)
                ReadEntities(db, (BlockTableRecord)db.BlockTable[(string)block["name"]].GetObject(OpenMode.ForRead), block["entities"]);
            ReadEntities(db, db.ModelSpace, root["modelSpace"]);
            return db;
        }

        public static void Write(Database db, string fileName)
        {
            // A DWG save keeps every entity. Here, any entity other than a line, text, attribute
            // definition, block reference or table is written without a type, and Read then throws
            // for it.
            var root = new JObject
            {
                ["textStyles"] = new JArray(db.TextStyleTable.Select(id => (TextStyleTableRecord)id.GetObject(OpenMode.ForRead))
                    .Select(style => new JObject { ["handle"] = style.Handle.ToString(), ["name"] = style.Name })),
                ["blocks"] = new JArray(db.BlockTable.Select(id => (BlockTableRecord)id.GetObject(OpenMode.ForRead))
                    .Where(block => block.Name != BlockTableRecord.ModelSpace)
                    .Select(block => new JObject
                    {
                        ["handle"] = block.Handle.ToString(),
                        ["name"] = block.Name,
                        ["dynamic"] = block.IsDynamicBlock,
                        ["entities"] = WriteEntities(block)
                    })),
                ["modelSpace"] = WriteEntities(db.ModelSpace)
            };
            File.WriteAllText(fileName, root.ToString(Formatting.Indented));
        }

        private static long ParseHandle(string handle) => Convert.ToInt64(handle, 16);

        private static T WithHandle<T>(Database db, T obj, JObject json) where T : DBObject
        {
            if (json["handle"] != null)
                db.Add(obj, ParseHandle((string)json["handle"]));
            return obj;
        }

        private static void ReadEntities(Database db, BlockTableRecord owner, JToken entities)
        {
            foreach (JObject json in entities ?? new JArray())
            {
                Entity entity = ReadEntity(db, json);
                WithHandle(db, entity, json);
                owner.AppendEntity(entity);
                if (json["visible"] != null) entity.Visible = (bool)json["visible"];
                if (json["lineWeight"] != null) entity.LineWeight = (LineWeight)Enum.Parse(typeof(LineWeight), (string)json["lineWeight"]);
                if (json["color"] is JObject color)
                    entity.Color = Color.FromColorIndex((ColorMethod)Enum.Parse(typeof(ColorMethod), (string)color["method"]), (short)color["index"]);
                if (entity is BlockReference reference && json["attributes"] is JObject attributes)
                {
                    foreach (var attribute in attributes.Properties())
                        reference.AttributeCollection.AppendAttribute(new AttributeReference { Tag = attribute.Name, TextString = (string)attribute.Value, Position = reference.Position });
                }
            }
        }

        private static Entity ReadEntity(Database db, JObject json)
        {
            switch ((string)json["type"])
            {
                case "line":
                    return new Line(ReadPoint(json["start"]), ReadPoint(json["end"]));
                case "text":
                    return ReadText(db, new DBText(), json);
                case "attdef":
                    return ReadText(db, new AttributeDefinition { Tag = (string)json["tag"] }, json);
                case "insert":
                    var reference = new BlockReference(Point3d.Origin, db.BlockTable[(string)json["block"]]);
                    reference.TransformBy(Matrix3d.Scaling((double?)json["scale"] ?? 1, Point3d.Origin));
                    reference.TransformBy(Matrix3d.Rotation((double?)json["rotation"] ?? 0, Vector3d.ZAxis, Point3d.Origin));
                    reference.TransformBy(Matrix3d.Displacement(ReadPoint(json["position"]).GetAsVector()));
                    foreach (var property in ((JObject)json["properties"] ?? new JObject()).Properties())
                        reference.AddProperty(property.Name, property.Value.Type == JTokenType.String ? (object)(string)property.Value : (double)property.Value);
                    return reference;
                case "table":
                    var table = new Table { Position = ReadPoint(json["position"]) };
                    var rows = (JArray)json["cells"];
                    table.SetSize(rows.Count, rows.Count == 0 ? 0 : ((JArray)rows[0]).Count);
                    for (int row = 0; row < rows.Count; row++)
                        for (int column = 0; column < table.NumColumns; column++)
                            table.Cells[row, column].Value = (string)rows[row][column];
                    return table;
                default:
                    throw new InvalidDataException("Unknown entity type: " + json["type"]);
            }
        }

        private static DBText ReadText(Database db, DBText text, JObject json)
        {
            text.Position = ReadPoint(json["position"]);
            text.TextString = (string)json["text"] ?? string.Empty;
            if (json["style"] != null)
                text.TextStyleId = db.TextStyleTable[(string)json["style"]];
            return text;
        }

        private static Point3d ReadPoint(JToken token)
        {
            if (token == null)
                return Point3d.Origin;
            var values = token.Select(x => (double)x).ToList();
            return new Point3d(values[0], values[1], values.Count > 2 ? values[2] : 0);
        }

        private static JArray WritePoint(Point3d point) => new JArray(point.X, point.Y, point.Z);

        private static JArray WriteEntities(BlockTableRecord owner)
        {
            var result = new JArray();
            foreach (ObjectId id in owner)
            {
                var entity = (Entity)id.GetObject(OpenMode.ForRead);
                var json = new JObject { ["handle"] = entity.Handle.ToString() };
                switch (entity)
                {
                    case Line line:
                        json["type"] = "line";
                        json["start"] = WritePoint(line.StartPoint);
                        json["end"] = WritePoint(line.EndPoint);
                        break;
                    case DBText text:
                        json["type"] = text is AttributeDefinition ? "attdef" : "text";
                        if (text is AttributeDefinition definition) json["tag"] = definition.Tag;
                        json["position"] = WritePoint(text.Position);
                        json["text"] = text.TextString;
                        if (!text.TextStyleId.IsNull) json["style"] = ((TextStyleTableRecord)text.TextStyleId.GetObject(OpenMode.ForRead)).Name;
                        break;
                    case BlockReference reference:
                        json["type"] = "insert";
                        json["block"] = reference.Name;
                        json["position"] = WritePoint(reference.Position);
                        json["rotation"] = reference.Rotation;
                        if (Math.Abs(reference.Scale - 1) > 1e-12) json["scale"] = reference.Scale;
                        json["attributes"] = new JObject(reference.AttributeCollection.Select(x => (AttributeReference)x.GetObject(OpenMode.ForRead))
                            .Select(x => new JProperty(x.Tag, x.TextString)));
                        json["properties"] = new JObject(reference.DynamicBlockReferencePropertyCollection.Select(x => new JProperty(x.PropertyName, x.Value)));
                        break;
                    case Table table:
                        json["type"] = "table";
                        json["position"] = WritePoint(table.Position);
                        json["cells"] = new JArray(Enumerable.Range(0, table.NumRows)
                            .Select(row => new JArray(Enumerable.Range(0, table.NumColumns).Select(column => table.Cells[row, column].Value?.ToString() ?? string.Empty))));
                        break;
                }
                if (!entity.Visible) json["visible"] = false;
                if (entity.LineWeight != LineWeight.ByLayer) json["lineWeight"] = entity.LineWeight.ToString();
                if (entity.Color.ColorMethod != ColorMethod.ByLayer || entity.Color.ColorIndex != 256)
                    json["color"] = new JObject { ["method"] = entity.Color.ColorMethod.ToString(), ["index"] = entity.Color.ColorIndex };
                result.Add(json);
            }
            return result;
        }
    }
}

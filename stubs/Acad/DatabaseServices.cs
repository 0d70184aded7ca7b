// Stand-in for the CAD host's .NET API (drawing database): an in-memory drawing whose objects are
// live; a transaction hands them out as they are and keeps no undo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }

    public enum LineWeight { ByLayer, ByBlock, ByLineWeightDefault, LineWeight025, LineWeight050 }

    public enum CellAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public enum DwgVersion { Current }

    public struct Handle
    {
        public Handle(long value) { Value = value; }

        public long Value { get; }

        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        internal readonly DBObject Object;

        internal ObjectId(DBObject obj) { Object = obj; }

        public static readonly ObjectId Null = new ObjectId();

        public bool IsNull => Object == null;

        public RXClass ObjectClass => Object == null ? null : RXObject.GetClass(Object.GetType());

        public Handle Handle => Object?.Handle ?? new Handle();

        /// <summary>
        /// Any open mode gives the same live object. As a result, changes made through an object
        /// opened ForRead stick here, unlike AutoCAD, which throws eNotOpenForWrite. A null id
        /// throws InvalidOperationException here, not the host's runtime exception.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            if (Object == null)
                throw new InvalidOperationException("eNullObjectId");
            return Object;
        }

        public static bool operator ==(ObjectId a, ObjectId b) => ReferenceEquals(a.Object, b.Object);
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object obj) => obj is ObjectId id && this == id;
        public override int GetHashCode() => Object == null ? 0 : Object.GetHashCode();
        public override string ToString() => $"({Handle})";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class IdPair
    {
        internal IdPair(ObjectId key, ObjectId value) { Key = key; Value = value; }

        public ObjectId Key { get; }

        public ObjectId Value { get; }
    }

    public class IdMapping
    {
        internal readonly Dictionary<ObjectId, IdPair> Pairs = new Dictionary<ObjectId, IdPair>();

        public IdPair this[ObjectId key] => Pairs[key];
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }

        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d point)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Min(MinPoint.Z, point.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y), Math.Max(MaxPoint.Z, point.Z));
        }

        /// <summary>The box around the eight transformed corners.</summary>
        public void TransformBy(Matrix3d matrix)
        {
            Point3d min = MinPoint, max = MaxPoint;
            Extents3d result = new Extents3d(min.TransformBy(matrix), min.TransformBy(matrix));
            foreach (double x in new[] { min.X, max.X })
                foreach (double y in new[] { min.Y, max.Y })
                    foreach (double z in new[] { min.Z, max.Z })
                        result.AddPoint(new Point3d(x, y, z).TransformBy(matrix));
            this = result;
        }

        internal static Extents3d? Union(Extents3d? a, Extents3d? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            Extents3d result = a.Value;
            result.AddPoint(b.Value.MinPoint);
            result.AddPoint(b.Value.MaxPoint);
            return result;
        }
    }

    public class Database
    {
        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private long _nextHandle = 1;

        /// <summary>Handles up to lastReservedHandle are left to the objects of a drawing file.</summary>
        internal Database(long lastReservedHandle)
        {
            _nextHandle = lastReservedHandle + 1;
            TransactionManager = new TransactionManager();
            var blockTable = new BlockTable();
            BlockTableId = Add(blockTable);
            TextStyleTableId = Add(new TextStyleTable());
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }

        public ObjectId BlockTableId { get; }

        public ObjectId TextStyleTableId { get; }

        public ObjectId Tablestyle { get; set; }

        public TransactionManager TransactionManager { get; }

        internal BlockTable BlockTable => (BlockTable)BlockTableId.Object;

        internal TextStyleTable TextStyleTable => (TextStyleTable)TextStyleTableId.Object;

        internal BlockTableRecord ModelSpace => (BlockTableRecord)BlockTable[BlockTableRecord.ModelSpace].Object;

        /// <summary>Gives the object its handle (a new one when 0) and makes it part of this drawing.</summary>
        internal ObjectId Add(DBObject obj, long handle = 0)
        {
            if (obj.Database == this)
                return obj.ObjectId;
            if (handle == 0 || _objects.ContainsKey(handle))
                handle = _nextHandle;
            _nextHandle = Math.Max(_nextHandle, handle + 1);
            obj.Handle = new Handle(handle);
            obj.Database = this;
            _objects[handle] = obj;
            return obj.ObjectId;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            return _objects.TryGetValue(objHandle.Value, out DBObject obj) ? obj.ObjectId : ObjectId.Null;
        }

        /// <summary>Copies each block reference, with its attributes and properties, into the owner.</summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation)
        {
            var owner = (BlockTableRecord)id.Object;
            foreach (ObjectId sourceId in identifiers)
            {
                var source = (Entity)sourceId.Object;
                var copy = (Entity)source.Clone();
                owner.AppendEntity(copy);
                if (source is BlockReference sourceRef)
                {
                    var copyRef = (BlockReference)copy;
                    foreach (ObjectId attributeId in sourceRef.AttributeCollection)
                        copyRef.AttributeCollection.AppendAttribute((AttributeReference)attributeId.Object.Clone());
                }
                mapping.Pairs[sourceId] = new IdPair(sourceId, copy.ObjectId);
            }
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            DrawingFile.Write(this, fileName);
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();

        public OpenCloseTransaction StartOpenCloseTransaction() => new OpenCloseTransaction();
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => id.GetObject(mode);

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        /// <summary>
        /// Commit and Dispose do nothing, and changes land on the live objects at once. So a
        /// transaction left without Commit keeps its changes here, while AutoCAD aborts it and
        /// rolls them back. AddNewlyCreatedDBObject is likewise empty.
        /// </summary>
        public void Commit() { }

        public void Dispose() { }
    }

    public class OpenCloseTransaction : Transaction
    {
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpace.ObjectId;
    }

    public abstract class DBObject : RXObject
    {
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);

        public ObjectId Id => ObjectId;

        public Handle Handle { get; internal set; }

        public Database Database { get; internal set; }

        public ObjectId OwnerId { get; internal set; }

        public void RecordGraphicsModified(bool setModified) { }

        /// <summary>A copy that belongs to no drawing.</summary>
        public override object Clone()
        {
            var copy = (DBObject)base.Clone();
            copy.Database = null;
            copy.Handle = new Handle();
            copy.OwnerId = ObjectId.Null;
            return copy;
        }
    }

    public abstract class Entity : DBObject
    {
        public bool Visible { get; set; } = true;

        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;

        public virtual Extents3d? Bounds => null;

        /// <summary>
        /// Entity types without an override, such as Table, are not moved by TransformBy and have
        /// null Bounds here. In AutoCAD, every entity transforms and a table has extents.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform) { }
    }

    public abstract class Curve : Entity
    {
    }

    public class Line : Curve
    {
        public Line() { }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            StartPoint = pointer1;
            EndPoint = pointer2;
        }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public override Extents3d? Bounds
        {
            get
            {
                var extents = new Extents3d(StartPoint, StartPoint);
                extents.AddPoint(EndPoint);
                return extents;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }

        /// <summary>The nearest point on the segment, or on its infinite line when extend is true.</summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            Vector3d direction = StartPoint.GetVectorTo(EndPoint);
            double lengthSquared = direction.DotProduct(direction);
            if (lengthSquared == 0)
                return StartPoint;
            double t = StartPoint.GetVectorTo(givenPoint).DotProduct(direction) / lengthSquared;
            if (!extend)
                t = Math.Max(0, Math.Min(1, t));
            return StartPoint + direction * t;
        }
    }

    public class DBText : Entity
    {
        public Point3d Position { get; set; }

        public string TextString { get; set; } = string.Empty;

        public ObjectId TextStyleId { get; set; }

        public override Extents3d? Bounds => new Extents3d(Position, Position);

        public override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
        }
    }

    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; } = string.Empty;
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = string.Empty;
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference _owner;
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        internal AttributeCollection(BlockReference owner) { _owner = owner; }

        public ObjectId AppendAttribute(AttributeReference attributeReference)
        {
            ObjectId id = _owner.Database.Add(attributeReference);
            attributeReference.OwnerId = _owner.ObjectId;
            _ids.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DynamicBlockReferenceProperty
    {
        private object _value;

        internal DynamicBlockReferenceProperty(string propertyName, object value)
        {
            PropertyName = propertyName;
            _value = value;
        }

        public string PropertyName { get; }

        /// <summary>A new value must have the type of the old one, or the host refuses it.</summary>
        public object Value
        {
            get => _value;
            set
            {
                // Only the value's type is checked, and a mismatch throws ArgumentException.
                // AutoCAD reports eInvalidInput through its own runtime exception instead.
                if (value == null || value.GetType() != _value.GetType())
                    throw new ArgumentException("eInvalidInput: " + PropertyName);
                _value = value;
            }
        }
    }

    public class DynamicBlockReferencePropertyCollection : IEnumerable<DynamicBlockReferenceProperty>
    {
        internal readonly List<DynamicBlockReferenceProperty> Items = new List<DynamicBlockReferenceProperty>();

        public int Count => Items.Count;

        public IEnumerator<DynamicBlockReferenceProperty> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        private Matrix3d _transform;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _transform = Matrix3d.Displacement(position.GetAsVector());
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public ObjectId BlockTableRecord { get; }

        /// <summary>
        /// This is always the reference's own definition here. In AutoCAD, a dynamic block
        /// reference with changed properties has BlockTableRecord pointing to an anonymous copy,
        /// and only DynamicBlockTableRecord gives the dynamic definition.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;

        private BlockTableRecord Definition => (BlockTableRecord)BlockTableRecord.Object;

        public string Name => Definition.Name;

        public bool IsDynamicBlock => Definition.IsDynamicBlock;

        public Matrix3d BlockTransform => _transform;

        public Point3d Position => Point3d.Origin.TransformBy(_transform);

        /// <summary>Angle of the block's X axis about Z, 0..2pi.</summary>
        public double Rotation
        {
            get
            {
                Vector3d x = Vector3d.XAxis.TransformBy(_transform);
                double angle = Math.Atan2(x.Y, x.X);
                return angle < 0 ? angle + 2 * Math.PI : angle;
            }
        }

        internal double Scale => Vector3d.XAxis.TransformBy(_transform).Length;

        public AttributeCollection AttributeCollection { get; private set; }

        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection { get; private set; } =
            new DynamicBlockReferencePropertyCollection();

        internal void AddProperty(string name, object value)
        {
            DynamicBlockReferencePropertyCollection.Items.Add(new DynamicBlockReferenceProperty(name, value));
        }

        /// <summary>The box around the definition's geometry placed by this reference, or null without geometry.</summary>
        public override Extents3d? Bounds
        {
            get
            {
                Extents3d? result = null;
                foreach (ObjectId id in Definition)
                {
                    var entity = (Entity)id.Object;
                    if (entity is AttributeDefinition) continue;
                    result = Extents3d.Union(result, entity.Bounds);
                }
                if (result == null)
                    return null;
                Extents3d extents = result.Value;
                extents.TransformBy(_transform);
                return extents;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            _transform = _transform.PreMultiplyBy(transform);
        }

        /// <summary>A copy with the same definition, place and properties; attributes are not copied.</summary>
        public override object Clone()
        {
            var copy = (BlockReference)base.Clone();
            copy.AttributeCollection = new AttributeCollection(copy);
            copy.DynamicBlockReferencePropertyCollection = new DynamicBlockReferencePropertyCollection();
            foreach (var property in DynamicBlockReferencePropertyCollection)
                copy.AddProperty(property.PropertyName, property.Value);
            return copy;
        }
    }

    public class Cell
    {
        public double? TextHeight { get; set; }

        public object Value { get; set; }

        public CellAlignment? Alignment { get; set; }
    }

    public class CellRange
    {
        private readonly Table _table;

        internal CellRange(Table table) { _table = table; }

        public Cell this[int row, int column] => _table.CellsData[row, column];
    }

    public class Table : Entity
    {
        internal Cell[,] CellsData = new Cell[0, 0];

        public Table()
        {
            Cells = new CellRange(this);
        }

        public ObjectId TableStyle { get; set; }

        public Point3d Position { get; set; }

        public CellRange Cells { get; }

        public int NumRows => CellsData.GetLength(0);

        public int NumColumns => CellsData.GetLength(1);

        public void SetSize(int rows, int columns)
        {
            CellsData = new Cell[rows, columns];
            for (int row = 0; row < rows; row++)
                for (int column = 0; column < columns; column++)
                    CellsData[row, column] = new Cell();
        }

        /// <summary>
        /// Row height, column width and layout are ignored in this stub, unlike the AutoCAD table,
        /// which applies them.
        /// </summary>
        public void SetRowHeight(double height) { }

        public void SetColumnWidth(double width) { }

        public void GenerateLayout() { }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<ObjectId> _entities = new List<ObjectId>();

        public bool IsDynamicBlock { get; internal set; }

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity);
            entity.OwnerId = ObjectId;
            _entities.Add(id);
            return id;
        }

        /// <summary>
        /// Does nothing here; in AutoCAD it updates the anonymous copies of a dynamic block
        /// definition.
        /// </summary>
        public void UpdateAnonymousBlocks() { }

        public IEnumerator<ObjectId> GetEnumerator() => _entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
    }

    /// <summary>Records found by name, case-insensitively.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _records = new List<ObjectId>();

        public ObjectId this[string key]
        {
            get
            {
                ObjectId found = _records.FirstOrDefault(id => string.Equals(((SymbolTableRecord)id.Object).Name, key, StringComparison.OrdinalIgnoreCase));
                // A missing name throws KeyNotFoundException here, while AutoCAD throws its
                // runtime exception with eKeyNotFound.
                return found.IsNull ? throw new KeyNotFoundException("eKeyNotFound: " + key) : found;
            }
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            ObjectId id = Database.Add(value);
            value.OwnerId = ObjectId;
            _records.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _records.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }
}

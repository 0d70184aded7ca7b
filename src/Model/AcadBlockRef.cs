/*
 * Wraps an AutoCAD block reference as a cached model. The constructor reads the bounds. Init then
 * reads the block transform, the attribute texts and a fixed set of dynamic properties once,
 * guarded by IsInit. The busbar queries answer from those caches, while SetLength, SetColor and
 * the copy method write back to the drawing through the transaction the caller passes. Each
 * instance may point to a Parent, and transforms chain through it so positions come out in the
 * outermost space. ChangePosition moves only the cached matrix and bounds, not the drawing entity.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.AutocadManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Model
{
    public abstract class AcadBlockRef
    {
        public ObjectId Id;

        public string Name { get; private set; }

        /// <summary>
        /// Null for a top-level block; GetTotalTransform walks this chain up to the first null.
        /// </summary>
        public AcadBlockRef Parent;

        /// <summary>
        /// A field rather than a property, so ChangePosition and AddSizeBound change the stored
        /// struct in place.
        /// </summary>
        public Extents3d Bound3d;

        /// <summary>
        /// Keys are lowercased tags; empty until Init fills it.
        /// </summary>
        protected Dictionary<string, string> Attributes { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Holds only the dynamic properties named in Init, keyed by their exact names; empty until
        /// Init.
        /// </summary>
        protected Dictionary<string, object> Properties { get; private set; } = new Dictionary<string, object>();

        /// <summary>
        /// The block's own transform, set in Init and then shifted by ChangePosition;
        /// GetTotalTransform and the copy method rely on it, so Init must run first.
        /// </summary>
        protected Matrix3d _matrix;


        protected AcadBlockRef(Transaction tr, ObjectId id, AcadBlockRef parent) 
        { 
            Id = id;
            Parent = parent;

            BlockReference blockRef = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

            // A reference with no extents gets an empty Extents3d instead.
            Bound3d = blockRef.Bounds ?? new Extents3d() ;
        }

        public bool IsInit { get; private set; }

        public virtual void Init(Transaction tr)
        {
            // Repeated calls do nothing, so the caches keep the values from the first read.
            if (IsInit)
                return;

            BlockReference blockRef = tr.GetObject(Id, OpenMode.ForRead) as BlockReference;

            _matrix = blockRef.BlockTransform;

            // Only these names reach Properties, and the busbar helpers below look up nothing else
            // there.
            var propertyToFind = new List<string>()
            {
                Constants.NameParameter_LengthBusbar,
                Constants.NameParameter_LengthBusbarForDisplacement,
                Constants.NameParameter_View,
                Constants.NameParameter_MirrorElement,
                Constants.NameParameter_IsExistCover
            };

            Attributes = GetAttributes(tr);
            Properties = GetProperties(tr, propertyToFind);

            IsInit = true;
        }


        /// <summary>
        /// Keeps the first property seen for each wanted name and ignores later ones with the same
        /// name.
        /// </summary>
        private Dictionary<string, object> GetProperties(Transaction tr, List<string> propsName)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            List<DynamicBlockReferenceProperty> dynProps = BlockReferenceManager
                .GetProprties(tr, Id);

            foreach (DynamicBlockReferenceProperty prop in dynProps)
            {
                string propName = prop.PropertyName;
                object value = prop.Value;

                if (!propsName.Contains(propName))
                    continue;

                if (properties.ContainsKey(propName))
                    continue;

                properties.Add(propName, value);
            }

            return properties;
        }

        /// <summary>
        /// Tags are lowercased and the first of each wins. Dynamic properties then fill in only
        /// names not already taken, so an attribute beats a property of the same lowercased name.
        /// Example: tag "LEN" with text "5" and property "len" with value 7 give len -&gt; "5".
        /// </summary>
        private Dictionary<string, string> GetAttributes(Transaction tr)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            List<AttributeReference> attrs = BlockReferenceManager.GetAttributeReference(tr, Id);

            foreach (AttributeReference attr in attrs)
            {
                string tag = attr.Tag.ToLower();
                if(attributes.ContainsKey(tag)) continue;

                attributes.Add(tag, attr.TextString);
            }

            // If the id isn't a block reference, only the attribute texts are returned.
            if (!(tr.GetObject(Id, OpenMode.ForRead) is BlockReference blockRef))
                return attributes;

            var propSets = blockRef.DynamicBlockReferencePropertyCollection;

            foreach (DynamicBlockReferenceProperty prop in propSets)
            {
                string tag = prop.PropertyName.ToLower();

                if (attributes.ContainsKey(tag)) continue;

                attributes.Add(tag, prop.Value.ToString());
            }

            return attributes;
        }

        /// <summary>
        /// The lookup ignores case because keys are stored lowercased; a missing name gives an
        /// empty string.
        /// </summary>
        public string GetValueFromAttr(string nameProp)
        {
            if (Attributes.TryGetValue(nameProp.ToLower(), out string value))
            {
                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets only Parent; Id, Bound3d and the matrix keep their defaults.
        /// </summary>
        protected AcadBlockRef(AcadBlockRef parent)
        {
            Parent = parent;
        }
        /// <summary>
        /// Case-sensitive, unlike GetValueFromAttr. A missing name returns string.Empty, so callers
        /// can get a string even where they expect a number.
        /// </summary>
        public object GetValueFromProps(string nameProp)
        {
            if (Properties.TryGetValue(nameProp, out object value))
            {
                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Views other than up or front pass without a length check, and a block with no view
        /// property is checked. A length that isn't a double counts as 0 and passes.
        /// </summary>
        public bool IsRightLengthOfBusbar()
        {
            if (Properties.TryGetValue(Constants.NameParameter_View, out object viewType))
            {
                // Both sides are lowercased, so the comparison ignores case.
                bool isView = viewType.ToString().ToLower().CompareTo(Constants.NameParameter_ViewValueUp.ToLower()) == 0
                   || viewType.ToString().ToLower().CompareTo(Constants.NameParameter_ViewValueFront.ToLower()) == 0;

                if(!isView)
                {
                    return true;
                }
            }

            if (Properties.TryGetValue(Constants.NameParameter_LengthBusbar, out object lengthObj))
            {
                double length = 0;

                if(lengthObj is double lengthDouble)
                {
                    length = lengthDouble;
                }

                // Length is above the maximum here, so the absolute value equals length minus the
                // maximum. The test therefore means "exceeds the limit by more than MinDistance",
                // and a value just over the limit but within that margin passes.
                if(length > Constants.MaxLengthOfBusbar && Math.Abs(length - Constants.MaxLengthOfBusbar) > Constants.MinDistance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only when the cover property exists and its text equals the expected value,
        /// ignoring case.
        /// </summary>
        public bool IsExistCover()
        {
            if (Properties.TryGetValue(Constants.NameParameter_IsExistCover, out object isExistCoverObj))
            {
                return isExistCoverObj.ToString().ToLower().CompareTo(Constants.NameParameter_ExistCover.ToLower()) == 0;
            }

            return false;
        }

        /// <summary>
        /// Returns NaN when the property is missing or isn't a double, so callers must check with
        /// double.IsNaN.
        /// </summary>
        public double GetLengthOfBusbar()
        {
            if (Properties.TryGetValue(Constants.NameParameter_LengthBusbar, out object lengthObj))
            {
                if (lengthObj is double length)
                {
                    return length;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Falls back to the busbar length, and so possibly to NaN, when the displacement property
        /// is missing or isn't a double.
        /// </summary>
        public double GetDisplacementOfBusbar()
        {
            if (Properties.TryGetValue(Constants.NameParameter_LengthBusbarForDisplacement, out object lengthObj))
            {
                if (lengthObj is double length)
                {
                    return length;
                }
            }

            return GetLengthOfBusbar();
        }

        /// <summary>
        /// Writes the maximum length to the drawing. Properties keeps the value read at Init, so
        /// the getters here still report the old length.
        /// </summary>
        public void SetRightLength( Transaction tr)
        {
            BlockReferenceManager.SetProp(tr, Id, Constants.NameParameter_LengthBusbar, Constants.MaxLengthOfBusbar);
        }

        public void SetLength(Transaction tr,double length)
        {
            BlockReferenceManager.SetProp(tr, Id,Constants.NameParameter_LengthBusbar, length);
        }

        /// <summary>
        /// Moves the copy along the block's X axis as transformed by _matrix, which carries
        /// rotation and scale. Example: a block rotated 90° at scale 1 maps X to (0,1,0), so
        /// lengthMove 100 shifts the copy by (0,100,0); at scale 2 it shifts by 200.
        /// </summary>
        public ObjectId CreateNewCopyOfBusbarAndMove(Transaction tr,double lengthMove)
        {
            Vector3d vec = Vector3d.XAxis.TransformBy(_matrix);

            Matrix3d matrix3d = Matrix3d.Displacement(vec * lengthMove);

            return BlockReferenceManager.CopyBlockAndMove(tr, Id, matrix3d);
        }

        /// <summary>
        /// PreMultiplyBy puts the parent after the child, so the block's own transform applies
        /// first. Example: a child at (10,0,0) inside a parent inserted at (100,0,0) gives a total
        /// translation of (110,0,0).
        /// </summary>
        public Matrix3d GetTotalTransform()
        {
            Matrix3d mat = _matrix;

            if (Parent != null)
            {
                Matrix3d parentMat = Parent.GetTotalTransform();
                mat = mat.PreMultiplyBy(parentMat);
            }

            return mat;
        }

        /// <summary>
        /// Premultiplying applies the displacement after the current placement, in outer
        /// coordinates; the entity in the drawing isn't touched.
        /// </summary>
        public void ChangePosition(Matrix3d displMatrix)
        {
            _matrix = _matrix.PreMultiplyBy(displMatrix);
            Bound3d.TransformBy(displMatrix);
        }

        /// <summary>
        /// Grows the box by distance on both sides in X and Y only. Example: (0,0)-(10,5) with
        /// distance 2 becomes (-2,-2)-(12,7). AddPoint only expands the box, so a negative distance
        /// leaves it as it was.
        /// </summary>
        public void AddSizeBound(double distance)
        {
            Vector3d addVec = new Vector3d(distance, distance, 0);

            Bound3d.AddPoint(Bound3d.MaxPoint + addVec);
            Bound3d.AddPoint(Bound3d.MinPoint - addVec);
        }

        public void SetStandartColor(Transaction tr)
        {
            Color color = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByLayer, 0);

            SetColor(tr, color);
        }

        /// <summary>
        /// Opens the entity for write, so the change stays only if the caller commits the
        /// transaction; an id that isn't a block reference is ignored.
        /// </summary>
        public void SetColor(Transaction tr, Color color)
        {
            if (tr.GetObject(Id, OpenMode.ForWrite) is BlockReference blockRef)
            {
                blockRef.Color = color;
            }
        }

        /// <summary>
        /// The transformed origin is the insertion point, expressed in the space of the outermost
        /// Parent.
        /// </summary>
        public Point3d GetPosition()
        {
            return Point3d.Origin.TransformBy(GetTotalTransform());
        }
    }
}

// Plain stand-in for Revit's API (host program, not to be had here): elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id) => IntegerValue = id;

        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public override bool Equals(object obj) => (obj as ElementId)?.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public enum BuiltInParameter { INVALID = -1, VIEWER_BOUND_ACTIVE_FAR = -1001001, VIEWER_BOUND_OFFSET_FAR = -1001002, PLAN_VIEW_LEVEL = -1001003 }

    public enum BuiltInCategory
    {
        INVALID = -1, OST_Views = -2000101, OST_Levels = -2000102, OST_Rooms = -2000103, OST_VolumeOfInterest = -2000104,
        OST_ProjectInformation = -2000105, OST_GenericAnnotation = -2000106
    }

    public class Category
    {
        internal Category(BuiltInCategory cat)
        {
            Id = new ElementId((int)cat);
            Name = cat.ToString().Substring(4);
        }

        public ElementId Id { get; }
        public string Name { get; }
    }

    // Holds an int, double, string or ElementId; Set of another kind, or on a computed one, returns false.
    public class Parameter
    {
        private object value;
        private readonly Func<object> getter;

        internal Parameter(BuiltInParameter id, string name, object value, Func<object> getter = null)
        {
            Id = id;
            Name = name;
            this.value = value;
            this.getter = getter;
        }

        internal BuiltInParameter Id { get; }
        internal string Name { get; }
        internal object Value => getter != null ? getter() : value;

        private bool Store(object v)
        {
            if (getter != null || v == null || value.GetType() != v.GetType())
            {
                return false;
            }
            value = v;
            return true;
        }

        public bool Set(int v) => Store(v);
        public bool Set(double v) => Store(v);
        public bool Set(string v) => Store(v);
        public bool Set(ElementId v) => Store(v);
        public int AsInteger() => Value as int? ?? 0;
        public double AsDouble() => Value as double? ?? 0;
        public string AsString() => Value as string;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;
    }

    public class Element
    {
        internal readonly List<Parameter> Parameters = new List<Parameter>();

        internal Element(BuiltInCategory category, string name = "")
        {
            CategoryId = category;
            BaseName = name;
        }

        public ElementId Id { get; internal set; }
        public Document Document { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        internal BuiltInCategory CategoryId { get; }
        internal string BaseName { get; set; }

        public virtual string Name
        {
            get { return BaseName; }
            set { BaseName = value; }
        }

        public Category Category => CategoryId == BuiltInCategory.INVALID ? null : new Category(CategoryId);
        public Parameter get_Parameter(BuiltInParameter id) => Parameters.FirstOrDefault(p => p.Id == id);
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;
    }

    public class ElementType : Element
    {
        internal ElementType(BuiltInCategory category, string name) : base(category, name)
        {
        }
    }

    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(ViewFamily family, string name) : base(BuiltInCategory.INVALID, name) => ViewFamily = family;

        public ViewFamily ViewFamily { get; }
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(string name) : base(BuiltInCategory.OST_GenericAnnotation, name)
        {
        }
    }

    public class Level : Element
    {
        internal Level(string name, double elevation) : base(BuiltInCategory.OST_Levels, name) => Elevation = elevation;

        public double Elevation { get; }
        public double ProjectElevation => Elevation;
    }

    public class SpatialElement : Element
    {
        internal SpatialElement(BuiltInCategory category, string name) : base(category, name)
        {
        }
    }

    public class SketchPlane : Element
    {
        private Plane plane;

        private SketchPlane() : base(BuiltInCategory.INVALID)
        {
        }

        public static SketchPlane Create(Document document, Plane plane) => document.Add(new SketchPlane { plane = plane });
        public Plane GetPlane() => plane;
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) => Point = point;

        public XYZ Point { get; }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(FamilySymbol symbol, View ownerView, XYZ point) : base(symbol.CategoryId, symbol.Name)
        {
            Symbol = symbol;
            OwnerViewId = ownerView.Id;
            Location = new LocationPoint(point);
            LevelId = (ownerView as ViewPlan)?.GenLevel.Id ?? ElementId.InvalidElementId;
        }

        public FamilySymbol Symbol { get; }
        public ElementId OwnerViewId { get; }
        public Location Location { get; }
    }

    public class ElementSet
    {
    }

    public enum DisplayUnit { METRIC, IMPERIAL }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        private readonly XYZ min, max;

        internal Room(string name, Level level, XYZ min, XYZ max) : base(BuiltInCategory.OST_Rooms, name)
        {
            Level = level;
            LevelId = level.Id;
            this.min = min;
            this.max = max;
        }

        public Level Level { get; }
        public GeometryElement ClosedShell => new GeometryElement(new Solid(min, max));
        public override BoundingBoxXYZ get_BoundingBox(View view) => new BoundingBoxXYZ { Min = min, Max = max };
    }
}

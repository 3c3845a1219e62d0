// Plain stand-in for Revit's API (host program, not to be had here): plan and 3D views.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum DisplayStyle { Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic, FlatColors, RealisticWithEdges }

    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }

    public class View : Element
    {
        private BoundingBoxXYZ cropBox;
        private readonly Dictionary<ElementId, bool> hidden = new Dictionary<ElementId, bool>();

        internal View(BoundingBoxXYZ cropBox, DisplayStyle style) : base(BuiltInCategory.OST_Views)
        {
            this.cropBox = cropBox;
            DisplayStyle = style;
        }

        /// <summary>
        /// Fixed false here; Revit tells whether the view is a template.
        /// </summary>
        public bool IsTemplate => false;
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; }
        public DisplayStyle DisplayStyle { get; set; }
        public SketchPlane SketchPlane { get; set; }
        public virtual XYZ Origin => XYZ.Zero;
        internal bool WorkPlaneShown { get; private set; }

        public BoundingBoxXYZ CropBox
        {
            get { return cropBox.Copy(); }
            set { cropBox = value.Copy(); }
        }

        // Must be non-empty, free of {}[]|;<>?`~\: and not used by another view of the same class.
        public override string Name
        {
            get { return BaseName; }
            set
            {
                if (string.IsNullOrEmpty(value) || value.IndexOfAny("{}[]|;<>?`~\\:".ToCharArray()) >= 0)
                {
                    throw new Exceptions.ArgumentException("Invalid view name '" + value + "'.");
                }
                if (Document.Elements.Any(e => e != this && e.GetType() == GetType() && e.Name == value))
                {
                    throw new Exceptions.ArgumentException("The view name '" + value + "' is already in use.");
                }
                BaseName = value;
            }
        }

        public void ShowActiveWorkPlane() => WorkPlaneShown = true;
        public void SetCategoryHidden(ElementId categoryId, bool hide) => hidden[categoryId] = hide;
        public bool GetCategoryHidden(ElementId categoryId) => hidden.TryGetValue(categoryId, out var h) && h;
    }

    public class PlanViewRange
    {
        private readonly ElementId[] levels;
        private readonly double[] offsets = { 7.5, 4, 0, 0, 0 };

        internal PlanViewRange(ElementId levelId) => levels = Enumerable.Repeat(levelId, 5).ToArray();

        public ElementId GetLevelId(PlanViewPlane plane) => levels[(int)plane];
        public void SetLevelId(PlanViewPlane plane, ElementId id) => levels[(int)plane] = id;
        public double GetOffset(PlanViewPlane plane) => offsets[(int)plane];
        public void SetOffset(PlanViewPlane plane, double offset) => offsets[(int)plane] = offset;

        internal PlanViewRange Copy()
        {
            var r = new PlanViewRange(null);
            levels.CopyTo(r.levels, 0);
            offsets.CopyTo(r.offsets, 0);
            return r;
        }
    }

    public class ViewPlan : View
    {
        private PlanViewRange range;

        internal ViewPlan(Level level, double minX, double minY, double maxX, double maxY)
            : base(new BoundingBoxXYZ { Min = new XYZ(minX, minY, level.Elevation), Max = new XYZ(maxX, maxY, level.Elevation + 10) }, DisplayStyle.HLR)
        {
            GenLevel = level;
            LevelId = level.Id;
            range = new PlanViewRange(level.Id);
            Parameters.Add(new Parameter(BuiltInParameter.PLAN_VIEW_LEVEL, "Associated Level", null, () => GenLevel.Name));
        }

        public Level GenLevel { get; }
        public override XYZ Origin => new XYZ((CropBox.Min.X + CropBox.Max.X) / 2, (CropBox.Min.Y + CropBox.Max.Y) / 2, GenLevel.Elevation);
        public PlanViewRange GetViewRange() => range.Copy();
        public void SetViewRange(PlanViewRange newRange) => range = newRange.Copy();
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            // The vectors are stored unchecked here, whereas Revit's constructor throws
            // ArgumentException for zero-length or non-perpendicular directions.
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class ViewDisplayModel
    {
        internal ViewDisplayModel()
        {
        }

        public bool SmoothEdges { get; set; }
        public bool EnableSilhouettes { get; set; }

        internal ViewDisplayModel Copy() => (ViewDisplayModel)MemberwiseClone();
    }

    public class View3D : View
    {
        private ViewOrientation3D orientation;
        private ViewDisplayModel displayModel = new ViewDisplayModel();

        internal View3D(XYZ eye, bool isPerspective)
            : base(new BoundingBoxXYZ { Min = new XYZ(-0.1, -0.1, 0), Max = new XYZ(0.1, 0.1, 1) }, DisplayStyle.Shading)
        {
            IsPerspective = isPerspective;
            CropBoxActive = isPerspective;
            orientation = new ViewOrientation3D(eye, XYZ.BasisZ, XYZ.BasisY);
            Parameters.Add(new Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR, "Far Clip Active", 1));
            Parameters.Add(new Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR, "Far Clip Offset", 100.0));
        }

        public bool IsPerspective { get; }
        /// <summary>
        /// Fixed false here; Revit reports true for a 3D view that has been locked.
        /// </summary>
        public bool IsLocked => false;
        public int ShadowIntensity { get; set; }
        public override XYZ Origin => orientation.EyePosition;
        public ViewOrientation3D GetOrientation() => orientation;
        public void SetOrientation(ViewOrientation3D newOrientation) => orientation = newOrientation;
        // A copy, as in Revit: changes take effect only through SetViewDisplayModel.
        public ViewDisplayModel GetViewDisplayModel() => displayModel.Copy();
        public void SetViewDisplayModel(ViewDisplayModel model) => displayModel = model.Copy();

        // No section box of its own here: a copy of the crop box.
        public BoundingBoxXYZ GetSectionBox() => CropBox;

        // Keeps the eye; up is world Z made perpendicular to forward (world Y when looking straight up or down).
        public void OrientTo(XYZ forwardDirection)
        {
            var f = forwardDirection.Normalize();
            var up = XYZ.BasisZ - f * f.Z;
            if (up.GetLength() < 1e-9)
            {
                up = XYZ.BasisY - f * f.Y;
            }
            orientation = new ViewOrientation3D(orientation.EyePosition, up.Normalize(), f);
        }

        public static View3D CreatePerspective(Document document, ElementId viewFamilyTypeId)
        {
            if ((document.GetElement(viewFamilyTypeId) as ViewFamilyType)?.ViewFamily != ViewFamily.ThreeDimensional)
            {
                throw new Exceptions.ArgumentException("Not a three-dimensional view family type.");
            }
            var n = 1;
            while (document.Elements.Any(e => e is View3D && e.Name == "3D View " + n))
            {
                n++;
            }
            return document.AddView3D("3D View " + n, XYZ.Zero);
        }
    }
}

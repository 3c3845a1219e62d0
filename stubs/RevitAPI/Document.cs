// Plain stand-in for Revit's API (host program, not to be had here): document, transactions, image export.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly List<Element> elements = new List<Element>();
        internal Transaction OpenTransaction;

        public Document(string pathName)
        {
            PathName = pathName;
            Create = new Creation.Document(this);
            Add(new Element(BuiltInCategory.OST_ProjectInformation, "Project Information"));
            Add(new ViewFamilyType(ViewFamily.ThreeDimensional, "3D View"));
            Add(new ViewFamilyType(ViewFamily.FloorPlan, "Floor Plan"));
        }

        public string PathName { get; }
        public View ActiveView { get; set; }
        public DisplayUnit DisplayUnitSystem { get; set; } = DisplayUnit.IMPERIAL;
        public Creation.Document Create { get; }
        public IList<Element> Elements => elements.AsReadOnly();

        internal T Add<T>(T e) where T : Element
        {
            e.Id = new ElementId(elements.Count + 1);
            e.Document = this;
            elements.Add(e);
            return e;
        }

        public Element GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);

        public bool LoadFamilySymbol(string fileName, string symbolName, out FamilySymbol symbol)
        {
            symbol = File.Exists(fileName)
                ? elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Name == symbolName) ?? Add(new FamilySymbol(symbolName))
                : null;
            return symbol != null;
        }

        // Writes a blank white PNG for each view asked, at exactly options.FilePath.
        public void ExportImage(ImageExportOptions options)
        {
            var views = options.ExportRange == ExportRange.SetOfViews
                ? options.GetViewsAndSheets().Select(GetElement).OfType<View>().ToList()
                : new[] { ActiveView }.Where(v => v != null).ToList();
            if (views.Count == 0 || !ImageExportOptions.IsValidFileName(options.FilePath))
            {
                throw new Exceptions.ArgumentException("No view to export, or bad FilePath.");
            }
            foreach (var v in views)
            {
                var w = Math.Max(1, options.PixelSize);
                var b = v.CropBox;
                var h = v is ViewPlan && b.Max.X > b.Min.X ? Math.Max(1, (int)Math.Round(w * (b.Max.Y - b.Min.Y) / (b.Max.X - b.Min.X))) : w;
                using (var bmp = new Bitmap(w, h))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                    }
                    bmp.Save(options.FilePath, ImageFormat.Png);
                }
            }
        }

        public Level AddLevel(string name, double elevation) => Add(new Level(name, elevation));
        public Room AddRoom(string name, Level level, XYZ min, XYZ max) => Add(new Room(name, level, min, max));

        public ViewPlan AddViewPlan(string name, Level level, double minX, double minY, double maxX, double maxY)
        {
            return Named(Add(new ViewPlan(level, minX, minY, maxX, maxY)), name);
        }

        public View3D AddView3D(string name, XYZ eye, bool isPerspective = true) => Named(Add(new View3D(eye, isPerspective)), name);

        private static T Named<T>(T view, string name) where T : View
        {
            view.Name = name;
            return view;
        }

        // Reads the stand-in's model JSON; an unknown level or active plan name throws.
        public static Document Open(string modelJsonPath)
        {
            var j = JObject.Parse(File.ReadAllText(modelJsonPath));
            var doc = new Document(modelJsonPath);
            doc.DisplayUnitSystem = (DisplayUnit)Enum.Parse(typeof(DisplayUnit), (string)j["units"] ?? "IMPERIAL", true);
            Func<JToken, XYZ> xyz = t => new XYZ((double)t[0], (double)t[1], t.Count() > 2 ? (double)t[2] : 0);
            Func<JToken, Level> level = t => doc.elements.OfType<Level>().FirstOrDefault(l => l.Name == (string)t)
                ?? throw new Exceptions.ArgumentException("Unknown level '" + t + "'.");
            Func<string, IEnumerable<JToken>> list = k => j[k] ?? new JArray();
            foreach (var l in list("levels"))
            {
                doc.AddLevel((string)l["name"], (double)l["elevation"]);
            }
            foreach (var p in list("plans"))
            {
                XYZ a = xyz(p["min"]), b = xyz(p["max"]);
                doc.AddViewPlan((string)p["name"], level(p["level"]), a.X, a.Y, b.X, b.Y);
            }
            foreach (var r in list("rooms"))
            {
                doc.AddRoom((string)r["name"], level(r["level"]), xyz(r["min"]), xyz(r["max"]));
            }
            foreach (var v in list("views3d"))
            {
                doc.AddView3D((string)v["name"], xyz(v["eye"]), (bool?)v["perspective"] ?? true);
            }
            var plans = doc.elements.OfType<ViewPlan>();
            var active = (string)j["active"];
            doc.ActiveView = active == null ? plans.FirstOrDefault() : plans.FirstOrDefault(p => p.Name == active)
                ?? throw new Exceptions.ArgumentException("Unknown active plan '" + active + "'.");
            return doc;
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

    // No undo is kept: rolling back only ends the transaction.
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status;

        public Transaction(Document document, string name = null) => this.document = document;

        public TransactionStatus Start(string name = null)
        {
            if (document.OpenTransaction != null)
            {
                throw new Exceptions.InvalidOperationException("A transaction is already open on this document.");
            }
            document.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        private TransactionStatus End(TransactionStatus end)
        {
            if (status != TransactionStatus.Started)
            {
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            }
            document.OpenTransaction = null;
            return status = end;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBack();
            }
        }
    }

    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum FitDirectionType { Horizontal, Vertical }
    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
    public enum ZoomFitType { FitToPage, Zoom }

    public class ImageExportOptions
    {
        private List<ElementId> viewIds = new List<ElementId>();

        public string FilePath { get; set; }
        public FitDirectionType FitDirection { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageFileType ShadowViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageResolution ImageResolution { get; set; }
        public bool ShouldCreateWebSite { get; set; }
        public int PixelSize { get; set; } = 512;
        public ExportRange ExportRange { get; set; }
        public ZoomFitType ZoomType { get; set; }

        public void SetViewsAndSheets(IList<ElementId> ids) => viewIds = ids.ToList();
        public IList<ElementId> GetViewsAndSheets() => viewIds.ToList();
        public static bool IsValidFileName(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidPathChars()) < 0;

        // "-" + view class + "-" + view name, characters not allowed in file names made '_'.
        public static string GetFileName(Document document, ElementId viewId)
        {
            var v = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException("Not a view.");
            var s = "-" + v.GetType().Name + "-" + v.Name;
            return new string(s.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public abstract class ItemFactoryBase
    {
        private readonly DB.Document document;

        internal ItemFactoryBase(DB.Document document) => this.document = document;

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View specView)
        {
            if (location == null || symbol == null || specView == null)
            {
                throw new Exceptions.ArgumentException("The location, symbol or view is null.");
            }
            return document.Add(new FamilyInstance(symbol, specView, location));
        }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document)
        {
        }
    }
}

/*
 * Extension methods over the Revit API that read and set 3D view camera, clip and crop settings,
 * convert between internal feet and the user's display units, export views to image files, find
 * the levels behind plan views, and collect rooms, levels and other elements. Image export goes
 * through CreateOutPathForImage, then ExportImage, and then a file-existence check that alone
 * decides success, because errors thrown by the export are ignored. Crop box queries go through
 * CropBoxV2, which may open and roll back a short transaction to read a disabled crop box, and
 * which replaces Z with level elevations for plan views. Level lookups rely on getAllLevels
 * returning levels sorted by ascending elevation.
 */
using Autodesk.Revit.Exceptions;

namespace com.zenterio
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DirectoryInfo = System.IO.DirectoryInfo;
using Element = Autodesk.Revit.DB.Element;
using StringStringMap = System.Collections.Generic.Dictionary<string, string>;
using Transform = Autodesk.Revit.DB.Transform;
using Ui = Autodesk.Revit.UI;


  /**
  * Convenience extension functions to handle Revit-specific behavior and map missing functionality that was lost
  * from 2017 to 2018 (we are porting our previously 2017 extension to 2019).
  */
  public static partial class RevitExtensions
  {
    /// <summary>
    /// Feet in one meter, used to move between Revit's internal feet and metric display values.
    /// </summary>
    private const double METER_TO_FOOT = 3.28084;
    /// <summary>
    /// Levels less than this far above a level are skipped by getLevelAbove, so a nearby level is
    /// not taken as the next storey.
    /// </summary>
    private const double MIN_FLOOR_HEIGHT_IN_FEET = 6.6;

    public static void setFarClipPlaneEnabled(this View3D v, bool enabled)
    {
      // The built-in parameter is an integer flag, so the bool is written as 1 or 0.
      v.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR).Set(enabled ? 1 : 0);
    }

    public static bool getFarClipPlaneEnabled(this View3D v)
    {
      // Any value other than 1 reads as disabled.
      return v.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR).AsInteger() == 1;
    }

    [Obsolete("Causes https://issues.example/browse/ARMOB-4749 should not be used until known why", false)]
    public static bool setFarClipPlaneDistanceOffset(this View3D v, double distance)
    {
      // Returns the bool from Parameter.Set rather than throwing when the value is not accepted.
      return v.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(distance);
    }

    public static XYZ getCamPosition(this View3D v)
    {
      // Returns the camera eye point from the view's current orientation, in model coordinates.
      return v.GetOrientation().EyePosition;
    }

    public static bool setNameV2(this View3D self, string newViewName)
    {
      try
      {
        // A name the platform rejects with its ArgumentException gives false; any other exception
        // type still propagates to the caller.
        self.Name = newViewName;
        return true;
      }
      catch (Autodesk.Revit.Exceptions.ArgumentException)
      {
        return false;
      }
    }

    /// <summary>
    /// Collects every element of class T in the document, casts each to T and drops view templates,
    /// so a call for View yields only real views.
    /// </summary>
    public static IEnumerable<T> getAll<T>(this Document d) where T : Element
    {
      return new FilteredElementCollector(d).OfClass(typeof(T))
        .Map(x => x as T)
        .Filter(filterOutViewTemplates<T>());
    }

    private static Func<T, bool> filterOutViewTemplates<T>()
    {
      // Elements that are not views always pass; views pass only when they are not templates.
      return x => !(x is View) || !(x as View).IsTemplate;
    }

    public static IEnumerable<T> getAllWithCategory<T>(this Document d, BuiltInCategory cat) where T : Element
    {
      // Unlike getAll, no template filter is applied here, so templates of the category are
      // included.
      return new FilteredElementCollector(d).OfCategory(cat)
        .Map(x => x as T);
    }

    public static void setOrientationToTopPerspective(this View3D self)
    {
      var viewVector = new XYZ(0, 0, -1);
      // The direction (0,0,-1) points straight down, giving a view from above.
      self.OrientTo(viewVector);
    }

    public static void setDefaultCameraAspectRatioAndFov(this View3D self)
    {
      const float view360_eye_cvLenDefault = 0.1f; // = cfClip_glVolume_default => ARMOB-4211
      // Both half-extents are 0.1, so the crop box becomes a 0.2 by 0.2 square and the aspect
      // ratio is 1.
      setCropBoxV2(self, view360_eye_cvLenDefault, view360_eye_cvLenDefault);
    }

    public static void setCropBoxV2(this View3D self, float newWidth, float newHeight)
    {
      // The existing Z range of the crop box is kept; only X and Y are rewritten.
      var minZ = self.CropBox.Min.Z;
      // The values are half-extents centred on the crop box origin: newWidth 0.1 gives X from -0.1
      // to 0.1, a total width of 0.2.
      var newMin = new XYZ(-newWidth, -newHeight, minZ);
      var maxZ = self.CropBox.Max.Z;
      var newMax = new XYZ(newWidth, newHeight, maxZ);

      self.setCropBoxV2(newMin, newMax);
    }


    public static void setCropBoxV2(this View self, XYZ newMin, XYZ newMax)
    {
      // The current crop box transform is copied into the new box, so Min and Max stay in the
      // view's own crop coordinates and the camera placement is unchanged.
      var newCropBox = new BoundingBoxXYZ()
      {
        Transform = self.CropBox.Transform,
        Min = newMin,
        Max = newMax
      };
      // The whole box is assigned back because the CropBox property takes a complete
      // BoundingBoxXYZ.
      self.CropBox = newCropBox;
    }


    /// <summary>
    /// Rounds to two decimals in both branches; any display unit system other than IMPERIAL is
    /// treated as metric.
    /// </summary>
    public static double convertToUsersUnitSystem(this Document self, double valueInFeet)
    {
      if (self.DisplayUnitSystem == DisplayUnit.IMPERIAL)
      {
        return Math.Round(valueInFeet, 2);
      }
      else
      {
        // For example 10 feet gives 10 / 3.28084 = 3.048, which rounds to 3.05 meters.
        return Math.Round(valueInFeet / METER_TO_FOOT, 2);
      }
    }

    public static double convertToInternalFeetSystem(this Document self, double valueInUsersUnitSystem)
    {
      if (self.DisplayUnitSystem == DisplayUnit.IMPERIAL)
      {
        return Math.Round(valueInUsersUnitSystem, 2);
      }
      else
      {
        // For example 3.05 meters gives 10.0066 feet, which rounds to 10.01; a round trip can
        // drift by the two-decimal rounding.
        return Math.Round(valueInUsersUnitSystem * METER_TO_FOOT, 2);
      }
    }

    public static string getCurrentUnitSystem(this Document self)
    {
      // Only METRIC maps to "meters"; every other display unit system reports "feet".
      if (self.DisplayUnitSystem == DisplayUnit.METRIC)
      {
        return "meters";
      }
      else
      {
        return "feet";
      }
    }

    public static bool IsScopeBoxActive(this View3D self)
    {
      // Active means a volume-of-interest element is visible in this view, as found by
      // getScopeBox.
      return self.getScopeBox() != null;
    }

    public static Element getScopeBox(this View3D self)
    {
      // Collecting with the view id limits the search to elements visible in this view;
      // FirstElement gives null when there is none.
      return new FilteredElementCollector(self.Document, self.Id)
        .OfCategory(BuiltInCategory.OST_VolumeOfInterest)
        .WhereElementIsNotElementType()
        .FirstElement();
    }

    /// <summary>
    /// Exports six images from the camera's current eye position, one per cube face, and returns
    /// their paths in face order 1 to 6. A null imgPrefix joins as an empty string.
    /// </summary>
    public static List<string> createCubemapImages(this View3D self, DirectoryInfo expFolder, String imgPrefix = null,
      int pixelSize = 2048,
      ImageFileType fileType = ImageFileType.PNG)
    {
      var eyePosition = self.getCamPosition();
      var vecRight = new XYZ(1, 0, 0);
      var vecUp = new XYZ(0, 1, 0);
      var vecViewDir = new XYZ(0, 0, 1);
      var imagePaths = new List<String>();
      // Up is +Z and the horizontal reference direction is +Y; each face below is set as eye, up
      // direction, forward direction.
      var up = vecViewDir;
      var viewDir = vecUp;
      // Right face: up (0,0,1), forward (0,-1,0).
      self.SetOrientation(new ViewOrientation3D(eyePosition, up, -viewDir));
      imagePaths.Add(saveAsImage(self, expFolder.getChild(imgPrefix + "1-right-"), pixelSize, fileType));
      // Left face: up (0,0,1), forward (0,1,0).
      self.SetOrientation(new ViewOrientation3D(eyePosition, up, viewDir));
      imagePaths.Add(saveAsImage(self, expFolder.getChild(imgPrefix + "2-left-"), pixelSize, fileType));
      // Top face: up (-1,0,0), forward (0,0,1).
      self.SetOrientation(new ViewOrientation3D(eyePosition, -vecRight, vecViewDir));
      imagePaths.Add(saveAsImage(self, expFolder.getChild(imgPrefix + "3-top-"), pixelSize, fileType));
      // Bottom face: up (1,0,0), forward (0,0,-1).
      self.SetOrientation(new ViewOrientation3D(eyePosition, vecRight, -vecViewDir));
      imagePaths.Add(saveAsImage(self, expFolder.getChild(imgPrefix + "4-bottom-"), pixelSize, fileType));
      // Front face: up (0,0,1), forward (1,0,0); the back face below uses forward (-1,0,0).
      self.SetOrientation(new ViewOrientation3D(eyePosition, up, vecRight));
      imagePaths.Add(saveAsImage(self, expFolder.getChild(imgPrefix + "5-front-"), pixelSize, fileType));
      self.SetOrientation(new ViewOrientation3D(eyePosition, up, -vecRight));
      imagePaths.Add(saveAsImage(self, expFolder.getChild(imgPrefix + "6-back-"), pixelSize, fileType));

      // The view keeps the last, back-facing orientation after the call.
      return imagePaths;
    }

    public static string saveAsImage(this View self, FileInfo filePath, int pixelSize = 2048,
      ImageFileType fileType = ImageFileType.PNG)
    {
      // Works out the path the exporter is expected to write and, through ref, replaces filePath
      // with the same path carrying a png or jpg extension.
      var outPath = CreateOutPathForImage(self, ref filePath, fileType);

      // The target folder is created first so that the export has a place to write.
      filePath.parent().Create();
      ImageExportOptions IEO = new ImageExportOptions
      {
        FilePath = filePath.fullPath(),
        FitDirection = FitDirectionType.Horizontal,
        HLRandWFViewsFileType = fileType,
        ShadowViewsFileType = fileType,
        ImageResolution = ImageResolution.DPI_300,
        ShouldCreateWebSite = false
      };

      IEO.PixelSize = pixelSize;
      // SetOfViews together with the single id below limits the export to this view alone.
      IEO.ExportRange = ExportRange.SetOfViews;

      var idlist = new List<ElementId>();
      idlist.Add(self.Id);
      IEO.SetViewsAndSheets(idlist);
      IEO.ZoomType = ZoomFitType.FitToPage;

      // Exceptions from the export are swallowed; success is judged only by whether a file exists
      // afterwards, and when none does an exception naming the path is thrown.
      try
      {
        self.Document.ExportImage(IEO); // crashes if activeView is a sheet view for example
      }
      catch
      {
      }

      // If the file is not found at the composed path, the path handed to the exporter is returned
      // instead; when neither holds the image, the export failed.
      if (!pathExists(outPath))
      {
        outPath = IEO.FilePath;
      }

      if (!pathExists(outPath))
      {
        throw new Exception("Image export failed for " + outPath);
      }

      return outPath;
    }

    /// <summary>
    /// This function tries to save the currently active 'timeline' => ignores all kinds of settings, as the items in the timeline are rendered with the settings they were shot => therefore images need square dimensions
    /// </summary>
    /// <param name="self"></param>
    /// <param name="filePath"></param>
    /// <param name="pixelSizeHorizontal"></param>
    /// <param name="fileType"></param>
    /// <returns></returns>
    public static string SaveImageOfCurrentView(this View self, FileInfo filePath, int pixelSizeHorizontal = 2048,
      ImageFileType fileType = ImageFileType.PNG)
    {
      // Same path setup, folder creation and existence checks as saveAsImage; only the export
      // range differs.
      var outPath = CreateOutPathForImage(self, ref filePath, fileType);

      filePath.parent().Create();
      ImageExportOptions IEO = new ImageExportOptions
      {
        FilePath = filePath.fullPath(),
        FitDirection = FitDirectionType.Horizontal,
        HLRandWFViewsFileType = fileType,
        ShadowViewsFileType = fileType,
        ImageResolution = ImageResolution.DPI_300,
        ShouldCreateWebSite = false
      };

      IEO.PixelSize = pixelSizeHorizontal;
      // VisibleRegionOfCurrentView exports the visible region of the document's active view, so
      // the image follows whichever view is active; no view list is set on these options.
      IEO.ExportRange = ExportRange.VisibleRegionOfCurrentView;

      var idlist = new List<ElementId>();
      idlist.Add(self.Id);

      try
      {
        self.Document.ExportImage(IEO); // crashes if activeView is a sheet view for example
      }
      catch
      {
      }

      if (!pathExists(outPath))
      {
        outPath = IEO.FilePath;
      }

      if (!pathExists(outPath))
      {
        throw new Exception("Image export failed for " + outPath);
      }

      return outPath;
    }

    private static string CreateOutPathForImage(this View self, ref FileInfo filePath, ImageFileType fileType)
    {
      // The exporter appends its own generated name to the given path, so the expected file is
      // parent folder + given name + that generated name + extension. Example: folder C:\out, name
      // "1-right-" and generated name G give C:\out\1-right-G.png.
      var outPath = (filePath.parent()?.ToString() + @"\" + filePath.Name +
                     ImageExportOptions.GetFileName(self.Document, self.Id)) +
                    ((fileType == ImageFileType.PNG) ? ".png" : ".jpg"); // Generated MyView.png / MyView.jpg... 
      // filePath.Name was read above before this line, so the expected path uses the name without
      // the new extension. Any file type other than PNG maps to jpg.
      filePath = filePath.setExtension((fileType == ImageFileType.PNG) ? "png" : "jpg");

      // An invalid name throws before any folder is created or export is tried.
      if (!ImageExportOptions.IsValidFileName(filePath.fullPath()))
      {
        throw new Exception("Invalid path " + filePath);
      }

      return outPath;
    }

    private static bool pathExists(string path)
    {
      try
      {
        return new FileInfo(path).Exists;
      }
      catch (Exception e)
      {
        // Exceptions from FileInfo, such as those for a malformed path, are rethrown wrapped with
        // the path for context.
        throw new Exception("path=" + path, e);
      }
    }

    public static void setDefaultRenderingQuality(this View3D view3D)
    {
      // The display style is set first; the display model and shadow intensity are then applied on
      // top of that style.
      view3D.SetDisplayStyleV2(DisplayStyle.Realistic);


      ViewDisplayModel vdm = view3D.GetViewDisplayModel(); // e.g. Draft rendering quality
      vdm.SmoothEdges = true;
      vdm.EnableSilhouettes = true;
      // The display model is read, changed and written back as a whole, because changing the
      // returned copy alone is not applied to the view.
      view3D.SetViewDisplayModel(vdm);
      view3D.ShadowIntensity = 100;
    }

    public static void SetDisplayStyleV2(this View self, DisplayStyle newStyle)
    {
      try
      {
        // Assigning the current style is skipped; any exception while setting it is ignored and
        // leaves the style as it was.
        if (self.DisplayStyle == newStyle)
        {
          return;
        }

        self.DisplayStyle = newStyle;
      }
      catch (Exception)
      {
      }
    }
  


    public static void addButton<T>(this RibbonPanel panel, String buttonText, String iconFileName,
      string tooltipText = null) where T : IExternalCommand
    {
      // The full type name of T serves both as the button's internal name and as the command class
      // the platform loads from this DLL, so T must be declared in the executing assembly.
      string uniqueId = typeof(T).FullName;
      var buttonData = new PushButtonData(uniqueId, buttonText, IO.getDllPath(Assembly.GetExecutingAssembly()), uniqueId);
      var pb = panel.AddItem(buttonData) as PushButton;
      // The icon file is looked up next to the DLL of the executing assembly.
      pb.LargeImage = IO.loadImageInDllFolder(iconFileName, Assembly.GetExecutingAssembly());
      if (tooltipText != null)
      {
        pb.ToolTip = tooltipText;
      }
    }

    public static Element GetProjectInformation(this Document self)
    {
      // Gives the first element of the project information category, or null when the collector
      // finds none.
      return new FilteredElementCollector(self).OfCategory(BuiltInCategory.OST_ProjectInformation).FirstElement();
    }


    /// <summary>
    /// Every face counts as inside, and the test uses Min and Max directly, ignoring the box
    /// transform. Example: Min (0,0,0), Max (1,1,1) and point (1,0.5,0) give true.
    /// </summary>
    public static bool isPointInside(this BoundingBoxXYZ box, XYZ p, bool assertPointShouldBeInside = false)
    {
      var boxMin = box.Min;
      var boxMax = box.Max;

      var isInsideMin = boxMin.X <= p.X && boxMin.Y <= p.Y && boxMin.Z <= p.Z;
      var isInsideMax = p.X <= boxMax.X && p.Y <= boxMax.Y && p.Z <= boxMax.Z;

      return isInsideMin && isInsideMax;
    }




    /// <summary>
    /// Returns the crop box even when cropping is off. For a plan view, Z is replaced by the view's
    /// level elevation at the bottom and the next level's elevation, or else the cut plane
    /// elevation, at the top; for example levels at 0 and 10 give Z from 0 to 10.
    /// </summary>
    public static BoundingBoxXYZ CropBoxV2(this View self)
    {
      var
        ourCropBoxTemp = self
          .getEnabledCropbox(); // ViewPlan && ViewSchedule need to be enabled first see https://forums.autodesk.com/t5/revit-api-forum/cannot-find-view-elevation-for-the-3d-scheduling-view/td-p/4540518

      if (self is ViewPlan vPlan)
      {
        var levelOfView = vPlan.getLevel();
        var levelAboveOfView = levelOfView.getLevelAbove();
        ourCropBoxTemp.Min = new XYZ(ourCropBoxTemp.Min.X, ourCropBoxTemp.Min.Y, levelOfView.ProjectElevation);
        // When there is no level at least MIN_FLOOR_HEIGHT_IN_FEET higher, the cut plane elevation
        // closes the box instead.
        var newBoundsMaxZ = levelAboveOfView != null
          ? levelAboveOfView.ProjectElevation
          : vPlan.getLevelElevationV2(PlanViewPlane.CutPlane);
        ourCropBoxTemp.Max = new XYZ(ourCropBoxTemp.Max.X, ourCropBoxTemp.Max.Y, newBoundsMaxZ);
      }

      return ourCropBoxTemp;
    }

    /// <summary>
    /// Reads the crop box as it would be when active. A non-template view with cropping off has it
    /// switched on inside a transaction, read, switched back off and then rolled back.
    /// </summary>
    private static BoundingBoxXYZ getEnabledCropbox(this View self)
    {
      var temp = self.CropBox;
      // Template views and views already cropping return the stored crop box unchanged.
      if (!self.IsTemplate && !self.CropBoxActive)
      {
        using (var tr = new Transaction(self.Document))
        {
          // Start gives false, for example when a transaction is already open; the toggles then
          // run in the caller's transaction and are undone by hand through the reset to false.
          var startWasSuccessful = tr.StartV2();
          self.CropBoxActive = true;
          temp = self.CropBox;
          self.CropBoxActive = false;
          // The rollback runs only when this method started the transaction itself.
          if (startWasSuccessful)
          {
            tr.RollBackV2();
          }
        }
      }


      return temp;
    }

    /// <summary>
    /// Returns the lowest level more than MIN_FLOOR_HEIGHT_IN_FEET above this one, or null when
    /// none is. Example: self at 10 with levels at 10, 14 and 20 gives the threshold 16.6 and
    /// returns 20. Find gives the lowest match because getAllLevels sorts by elevation.
    /// </summary>
    public static Level getLevelAbove(this Level self)
    {
      var estimatedHeightOfNextLevel = self.Elevation + MIN_FLOOR_HEIGHT_IN_FEET; 
      return
        self.Document.getAllLevels().Find(l =>
          l.Elevation > estimatedHeightOfNextLevel);
    }

    /// <summary>
    /// Matches levels by the name stored in the plan view's level parameter; with several equal
    /// names the lowest one wins, and with no match the result is null.
    /// </summary>
    public static Level getLevel(this ViewPlan self)
    {
      var allLevels = self.Document.getAllLevels();
      var level = self.getLevelName(); // e.g. Level1

      return allLevels.Find(x => x.Name == level); // x.Elevation = -10 (should ARMOB ignore negative elevation???? )
    }

    public static String getLevelName(this ViewPlan self)
    {
      var level = self
        .get_Parameter(BuiltInParameter.PLAN_VIEW_LEVEL);
      // Views lacking the parameter give null, which matches no level in getLevel.
      if (level == null)
      {
        return null;
      }

      return level.AsString();
    }

    /// <summary>
    /// Collects every Level element, sorted by ascending elevation, which getLevelAbove and
    /// getLevel depend on.
    /// </summary>
    public static List<Level> getAllLevels(this Document document)
    {
      var list = new List<Level>();

      var collector = new FilteredElementCollector(document);
      foreach (var el in collector.OfClass(typeof(Level)).ToElements())
      {
        if (el is Level level)
        {
          list.Add(level);
        }
      }

      list = list.OrderBy(x => x.Elevation).ToList();
      return list;
    }

    /// <summary>
    /// Turns a failed start, or an exception while starting, into false so that getEnabledCropbox
    /// can go on.
    /// </summary>
    private static bool StartV2(this Transaction tr)
    {
      try
      {
        return tr.Start("TempCropboxEnabled") ==
               TransactionStatus.Started; // tr.HasStarted()='Fonction non valide pour un élément transitoire'
      }
      catch (Exception e)
      {
        return false;
      }
    }

    /// <summary>
    /// Returns false instead of throwing when the rollback fails.
    /// </summary>
    private static bool RollBackV2(this Transaction tr)
    {
      try
      {
        return tr.RollBack() == TransactionStatus.RolledBack;
      }
      catch (Exception e)
      {
        return false;
      }
    }

    /// <summary>
    /// Blocks until the user clicks a point in the active view. In a plan view the Z of the point
    /// is replaced by the elevation of the level behind the bottom clip plane, or by 0 with a
    /// warning when that level is missing.
    /// </summary>
    public static XYZ PickPointV2(this UIDocument self)
    {
      var pickedPoint =
        self.Selection.PickPoint(
          "Click where the new 360 view point should be placed (Press ESC to exit)"); // similar to result == Result.Succeeded)

      // Outside plan views the picked point is returned with its Z unchanged.
      var viewPlanOfLevel = self.Document.ActiveView as ViewPlan;
      if (viewPlanOfLevel != null)
      {
        var levelOfView = viewPlanOfLevel.getLevel(PlanViewPlane.BottomClipPlane);
        pickedPoint = Point.Create(new XYZ(pickedPoint.X, pickedPoint.Y, levelOfView?.ProjectElevation ?? 0))
          .Coord;

        if (levelOfView == null)
        {
          TaskDialog.Show("Warning",
            "No bottom clip plane found. Elevation for 360 Viewpoint will be set to 0."); // Tell user or might be wrong!
        }

        var topElevation = viewPlanOfLevel.getLevelElevationV2(PlanViewPlane.TopClipPlane);
        var cutPlaneElevation = viewPlanOfLevel.getLevelElevationV2(PlanViewPlane.CutPlane);
        var level = viewPlanOfLevel.getLevel(PlanViewPlane.CutPlane);
        var levelCutPlaneElevation = level.Elevation;
        var bottomClipOffset = viewPlanOfLevel.GetViewRange().GetOffset(PlanViewPlane.BottomClipPlane);
      }

      return pickedPoint;
    }

    // ARMOB-4343 ViewRange elevation does NOT exist for 3D Views=> on the dev machine this is set to zero but is generally WRONG (does not take the ARMOB level into account)
    public static Double getLevelElevationV2(this ViewPlan self, PlanViewPlane planeId)
    {
      // Adds the view-range offset of the plane to the elevation of that plane's level: a level at
      // 10 with a cut plane offset of 4 gives 14.
      var level = self.getLevel(planeId); // e.g. Level 3
      var viewRange = self.GetViewRange();
      var offset = viewRange.GetOffset(planeId);
      // A plane with no associated level, for example an unlimited view range, has no elevation:
      // NaN.
      return (level?.Elevation ?? double.NaN) + offset;
    }

    // Is the ArmOrb level 0  (will change for each ViewPlan!)
    public static Level getLevel(this ViewPlan self, PlanViewPlane planeId)
    {
      // Resolves the level id the view range stores for the given plane; the cast gives null when
      // the element found is not a Level.
      var viewRange = self.GetViewRange();

      var levelId = viewRange.GetLevelId(planeId);
      var document = self.Document;
      return document.GetElement(levelId) as
        Level; // e.g. This would return the lower 'full HV' level => Level 3 for ViewDepthPlane
    }

    /// <summary>
    /// Rounds each coordinate to d decimals, two by default, using Math.Round's default to-even
    /// rounding at exact halves.
    /// </summary>
    public static XYZ Rounded(this XYZ v, int d = 2)
    {
      return new XYZ(Math.Round(v.X, d), Math.Round(v.Y, d), Math.Round(v.Z, d));
    }

    public static String ToStringV2(this XYZ v)
    {
      // For example (3.14159, 0, -2.5) prints as "(3.14, 0, -2.5)".
      var xyz = v.Rounded();
      return "(" + xyz.X + ", " + xyz.Y + ", " + xyz.Z + ")";
    }

    public static String ToStringV2(this BoundingBoxXYZ b)
    {
      // Size is printed as Max minus Min, each vector rounded to two decimals.
      return "\n min=" + b.Min.ToStringV2() + "\n max=" + b.Max.ToStringV2() + "\n size=" + b.Size().ToStringV2();
    }

    public static XYZ Size(this BoundingBoxXYZ b)
    {
      // For example Min (1,2,3) and Max (4,6,3) give (3,4,0).
      return b.Max - b.Min;
    }

    /// <summary>
    /// Marked obsolete as an error, so any call site fails to compile.
    /// </summary>
    [Obsolete("Do not use! Calculated cropbox is not correctly applied, see ARMOB-4953", true)]
    public static bool setCropBoxToMinNeededSize(this View self, float additionalBorderSpacingFactor = 1.1f)
    {
      // Without rooms there is no extent to fit, so the crop box is left as it is.
      if (self.Document.getAllRooms().Count() == 0)
      {
        return false; // Cannot calculate cropBox
      }

      // WARNING DO NEVER CHANGE THIS TO CalcMinSizeCropBoxInWorldSpace() as this uses active view to calculate all rooms (see ARMOB-5295)
      var minSizeCropBoxInViewSp = self.calcMinSizeCropBoxInViewSpace(true);
      // Scaling multiplies the coordinates around the view-space origin: Min -10 becomes -11 and
      // Max 10 becomes 11, while a Min of 2 becomes 2.2; Z is scaled too.
      self.setCropBoxV2(
        minSizeCropBoxInViewSp.Min * additionalBorderSpacingFactor,
        minSizeCropBoxInViewSp.Max * additionalBorderSpacingFactor
      );
      self.CropBoxActive = true;
      self.CropBoxVisible = true;
      return true;
    }

    /// <summary>
    /// The inverse of the crop box transform maps world points into the crop box's own coordinates
    /// before the bounds are taken.
    /// </summary>
    private static BoundingBoxXYZ calcMinSizeCropBoxInViewSpace(this View self, bool keepOldBboxZ = false)
    {
      // CropBoxV2 is used so that the transform is read even while cropping is off.
      var inverse = self.CropBoxV2().Transform.Inverse;
      return calcMinSizeCropBox(self, keepOldBboxZ, inverse);
    }

    [Obsolete("Currently only works for documents that have rooms!")]
    public static BoundingBoxXYZ calcMinSizeCropBoxInWorldSpace(this View self)
    {
      return calcMinSizeCropBox(self, false, Transform.Identity);
    }

    /// <summary>
    /// Returns the axis-aligned bounds of all room edge points in the space given by
    /// transformToUse, keeping the crop box Z when keepOldBboxZ is set; with no rooms the crop box
    /// itself is returned.
    /// </summary>
    private static BoundingBoxXYZ calcMinSizeCropBox(View self, bool keepOldBboxZ, Transform transformToUse)
    {
      BoundingBoxXYZ ourCropBox = self.CropBoxV2();

      BoundingBoxXYZ resultBb = null;
      // Rooms are taken from the whole document, not from this view.
      var allRooms = self.Document.getAllRooms();
      if (allRooms.Count() == 0)
      {
        return ourCropBox;
      }

      // The first vertex seeds all six bounds, so the starting zeros never leak into the result;
      // if no vertex is found at all, a zero-size box at the origin is returned.
      bool boundsAreSeeded = false;
      double max_x = 0;
      double max_y = 0;
      double max_z = 0;
      double min_x = 0;
      double min_y = 0;
      double min_z = 0;
      foreach (var r in allRooms)
      {
        var roomPoints = new List<XYZ>();
        // Only Solid objects of the room's closed shell are walked; other geometry objects are
        // skipped.
        var closedShell = r.ClosedShell;
        foreach (GeometryObject geomObj in closedShell)
        {
          Solid geomSolid = geomObj as Solid;
          if (null != geomSolid)
          {
            EdgeArray edgeArray = geomSolid.Edges;
            foreach (Edge edge in edgeArray)
            {
              // Tessellating each edge adds points along curved edges too, not only at the end
              // vertices.
              var vecEdge = edge.Tessellate();
              roomPoints.AddRange(vecEdge);
            }
          }
        }

        // Points are moved into the target space before the bounds are compared, so the bounds are
        // axis-aligned in that space.
        var roomPointsInViewSpace = roomPoints.Map(x => transformToUse.OfPoint(x));
        foreach (var vertex in roomPointsInViewSpace)
        {
          if (!boundsAreSeeded)
          {
            boundsAreSeeded = true;
            max_x = vertex.X;
            max_y = vertex.Y;
            max_z = vertex.Z;
            min_x = vertex.X;
            min_y = vertex.Y;
            min_z = vertex.Z;
          }
          else
          {
            if (max_x < vertex.X)
            {
              max_x = vertex.X;
            }

            if (max_y < vertex.Y)
            {
              max_y = vertex.Y;
            }

            if (max_z < vertex.Z)
            {
              max_z = vertex.Z;
            }

            if (min_x > vertex.X)
            {
              min_x = vertex.X;
            }

            if (min_y > vertex.Y)
            {
              min_y = vertex.Y;
            }

            if (min_z > vertex.Z)
            {
              min_z = vertex.Z;
            }
          }
        }
      }

      resultBb = new BoundingBoxXYZ
      {
        Max = new XYZ(max_x, max_y, (keepOldBboxZ ? ourCropBox.Max.Z : max_z)),
        Min = new XYZ(min_x, min_y, (keepOldBboxZ ? ourCropBox.Min.Z : min_z))
      };
      return resultBb;
    }


    /// <summary>
    /// With generateFromActiveViewOnly the rooms come from the active view, and null is returned
    /// when that view is not a plan view; otherwise every room in the document is returned.
    /// </summary>
    public static IEnumerable<Room> getAllRooms(this Document self, bool generateFromActiveViewOnly = false)
    {
      if (generateFromActiveViewOnly) //This generates the rooms, but ALL rooms of this view are loaded
      {
        var view = self.ActiveView;
        if (view is ViewPlan)
        {
          // Sequences from the collector run lazily, so each enumeration by a caller runs the
          // query again.
          var rooms = new FilteredElementCollector(self, view.Id)
            .OfClass(typeof(SpatialElement))
            .Map(x => x as SpatialElement)
            .Filter(filterOutViewTemplates<SpatialElement>()) // => If you LAUNCH ARMOB From a Template view previously to generate, rooms were cached as not instantiated (but partially invalid)
            .Filter(x => x is Room)
            .Map(x => x as Room);
          return rooms;
        }

        return null; // view not containing rooms!
      }

      // This one loads all elements
      var roomList = self.getAll<SpatialElement>()
        .Filter(x => x is Room)
        .Map(x => x as Room);
      // Rooms are selected from all spatial elements, which also brings in non-room kinds that the
      // filter then drops.
      return roomList;
    }

    public static IEnumerable<SpatialElement> getAllMySpatialElements(this View self)
    {
      // Only spatial elements visible in this view are collected.
      return new FilteredElementCollector(self.Document, self.Id)
        .OfClass(typeof(SpatialElement))
        .Map(x => x as SpatialElement);
    }
  


    /// <summary>
    /// Bounds are taken from each spatial element's bounding box in this view instead of from
    /// tessellated room geometry, and Z is not kept from the crop box.
    /// </summary>
    private static BoundingBoxXYZ calcMinSizeCropBoxV2(View self, Transform transformToUse)
    {
      bool boundsAreSeeded = false;
      double max_x = 0;
      double max_y = 0;
      double max_z = 0;
      double min_x = 0;
      double min_y = 0;
      double min_z = 0;
      foreach (var aSpatialElement in self.getAllMySpatialElements())
      {
        // Elements without a bounding box in this view are skipped; if none has one, the result is
        // a zero-size box at the origin.
        var aBoundingBoxXyz = aSpatialElement.get_BoundingBox(self);
        if (aBoundingBoxXyz != null)
        {
          if (!boundsAreSeeded)
          {
            boundsAreSeeded = true;
            max_x = aBoundingBoxXyz.Max.X;
            max_y = aBoundingBoxXyz.Max.Y;
            max_z = aBoundingBoxXyz.Max.Z;
            min_x = aBoundingBoxXyz.Min.X;
            min_y = aBoundingBoxXyz.Min.Y;
            min_z = aBoundingBoxXyz.Min.Z;
          }
          else
          {
            if (max_x < aBoundingBoxXyz.Max.X)
            {
              max_x = aBoundingBoxXyz.Max.X;
            }

            if (max_y < aBoundingBoxXyz.Max.Y)
            {
              max_y = aBoundingBoxXyz.Max.Y;
            }

            if (max_z < aBoundingBoxXyz.Max.Z)
            {
              max_z = aBoundingBoxXyz.Max.Z;
            }

            if (min_x > aBoundingBoxXyz.Min.X)
            {
              min_x = aBoundingBoxXyz.Min.X;
            }

            if (min_y > aBoundingBoxXyz.Min.Y)
            {
              min_y = aBoundingBoxXyz.Min.Y;
            }

            if (min_z > aBoundingBoxXyz.Min.Z)
            {
              min_z = aBoundingBoxXyz.Min.Z;
            }
          }
        }
      }


      var resultBb = new BoundingBoxXYZ
      {
        Max = new XYZ(max_x, max_y, max_z),
        Min = new XYZ(min_x, min_y, min_z)
      };
      return resultBb;
    }


    public static XYZ getCenter(this BoundingBoxXYZ self)
    {
      // For example Min (0,0,0) and Max (4,2,6) give the centre (2,1,3).
      return self.Min + (self.Max - self.Min) / 2.0f;
    }

    public static XYZ setX(this XYZ p, double x)
    {
      // Returns a new point with one coordinate replaced; the input point is unchanged, which also
      // holds for setY and setZ.
      return new XYZ(x, p.Y, p.Z);
    }

    public static XYZ setY(this XYZ p, double y)
    {
      return new XYZ(p.X, y, p.Z);
    }

    public static XYZ setZ(this XYZ p, double z)
    {
      return new XYZ(p.X, p.Y, z);
    }


    public static View3D newPerspective3dView(this Document self)
    {
      // Picks every view family type of the three-dimensional family; First then throws
      // InvalidOperationException when the document has none.
      var threeDViewTypes = new FilteredElementCollector(self).OfClass(typeof(ViewFamilyType))
        .Map(elem =>
          new
          {
            elem, type = elem as ViewFamilyType
          })
        .Where(a => a.type.ViewFamily == ViewFamily.ThreeDimensional)
        .Select(a => a.type);
      // Get Perspective Viewtype:
      var perspectiveType = threeDViewTypes.First();

      // The new view uses the first such type, and which one comes first follows the collector's
      // order.
      return View3D.CreatePerspective(self,
        perspectiveType
          .Id); // Excpetion System.ArgumentException: One or more views are instances of view family of type ViewFamily.Invalid. All new views can be created only from valid view family types.
    }

    /// <summary>
    /// Scans the loaded applications in order and returns the first instance of T, or default(T),
    /// meaning null, when none is loaded.
    /// </summary>
    public static T getExternalApp<T>(this UIApplication self) where T : IExternalApplication
    {
      var loadedApps = self.LoadedApplications;
      for (int i = 0; i < loadedApps.Size; i++)
      {
        var extApp = loadedApps[i];
        if (extApp is T app)
        {
          return app;
        }
      }

      return default(T);
    }

    [Obsolete(
      "This uses the LoadedApplications.Append which seems to not be allowed by Revit")]
    public static T addExternalApp<T>(this UIApplication self, T externalApp) where T : IExternalApplication
    {
      try
      {
        // Failures are logged, and the instance passed in is returned whether or not it was added.
        self.LoadedApplications.Append(externalApp);
      }
      catch (Exception e)
      {
        Log.printStacktrace(e, "Could not add external application");
      }

      return externalApp;
    }


    public static ElementId GetCropBoxIdEfficiently(this View self)
    {
      // Matches elements whose parameter with this built-in id holds this view's id.
      var parameterFilter =
        new ElementParameterFilter(new FilterElementIdRule(new ParameterValueProvider(new ElementId(-1002100)),
          new FilterNumericEquals(), self.Id));
      // The view itself is excluded from the matches; FirstOrDefault gives null when no other
      // element matches.
      return new FilteredElementCollector(self.Document).WherePasses(parameterFilter)
        .ToElementIds()
        .Where(a => !(a.IntegerValue == self.Id.IntegerValue))
        .FirstOrDefault(); // Weird Revit stuff in order to get the ElementId => the above one is -1
    }
  }
}

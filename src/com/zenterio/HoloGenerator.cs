/*
 * Builds the slide list of one export and hands it to the uploader. The dialog methods pick the
 * plan views, and orthographic 3D views when that option is set, to render as floorplans, and the
 * perspective 3D views to render or mark. As images are made, the on… callbacks record each sheet
 * or view together with its slide. onImagesForAllViewsGenerated reads those two lists, so it must
 * come after every other callback. It pairs every view with every sheet through positionOnSheet to
 * place hotspots, then writes project.json.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using com.zenterio.datamodel;
using com.zenterio.ui;

namespace com.zenterio
{
	/// <summary>
	/// Collects the slides of one export: a floorplan slide per sheet and a 360 or location-marker slide per 3D view;
	/// the views that lie on a sheet become its hotspots.
	/// </summary>
	public class HoloGenerator : IHoloGenerator
	{
		private readonly string projectName;
		private readonly HbExporterSettings userSettings;
		/// <summary>
		/// Pairs of source view and slide, in the order recorded. The views are needed later to
		/// place hotspots, and the order becomes the slide order in project.json.
		/// </summary>
		private readonly List<KeyValuePair<View, Slide>> sheetSlides = new List<KeyValuePair<View, Slide>>();
		private readonly List<KeyValuePair<View3D, Slide>> viewSlides = new List<KeyValuePair<View3D, Slide>>();

		public HoloGenerator(string projectName, HbExporterSettings userSettings)
		{
			this.projectName = projectName;
			this.userSettings = userSettings;
		}

		/// <summary>
		/// A folder named after the project inside a fixed subfolder of the temp folder. It is
		/// rebuilt on each access, and the slide folders and project.json go inside it.
		/// </summary>
		private DirectoryInfo exportFolder => new DirectoryInfo(Path.GetTempPath()).getChildDir("ValsaVan").getChildDir(projectName);

		public IEnumerable<View> showUiToGetSheetsToRender(UIDocument uiDoc)
		{
			// With this setting no dialog is shown, and the active view becomes the only sheet,
			// whatever its type.
			if (userSettings.useOnlyActiveViewAsSheet)
				return new List<View> { uiDoc.ActiveView };

			var sheets = new List<View>(uiDoc.Document.getAll<ViewPlan>());
			// Orthographic 3D views are offered as sheets too; perspective views never are.
			if (userSettings.includeNonPerspective3dViewsAsSheets)
				sheets.AddRange(uiDoc.Document.getAll<View3D>().Filter(v => !v.IsPerspective));
			return new ViewSelectionUi().showUi("Select Sheets", "Select the sheets to export as floorplans", sheets, userSettings, true).ToList();
		}

		public IEnumerable<View3D> showUiToGetViewsToRender(UIDocument uiDoc)
		{
			var views = uiDoc.Document.getAll<View3D>().Filter(v => v.IsPerspective);
			return new ViewSelectionUi().showUi("Select 360 Views", "Select the 3D views to export as 360 slides", views, userSettings).ToList();
		}

		public IEnumerable<View3D> getViewsFromSheets(IEnumerable<View> sheets, UIDocument uiDoc)
		{
			// A perspective view qualifies when its camera lies on at least one sheet. ToList
			// evaluates this once, because Filter is lazy and would otherwise rerun
			// positionOnSheet on every enumeration.
			return uiDoc.Document.getAll<View3D>().Filter(v => v.IsPerspective && sheets.Any(s => positionOnSheet(v, s) != null)).ToList();
		}

		public IEnumerable<View3D> showUiToGetViewsFromSheets(IEnumerable<View> sheets, UIDocument uiDoc)
		{
			return new ViewSelectionUi().showUi("Select 360 Views", "Select the 3D views to export as location markers",
				getViewsFromSheets(sheets, uiDoc), userSettings).ToList();
		}

		/// <summary>
		/// The camera's relative position on the sheet, or null when it lies beside the sheet or, for a plan, below its
		/// level or at or above the level above it.
		/// </summary>
		private static XYZ positionOnSheet(View3D v, View sheet)
		{
			var pos = sheet.calcRelativePosOfChild(v);
			// pos is read as fractions of the sheet, with 0 to 1 inclusive counting as on it; an X
			// of 1.2, for example, gives null.
			if (pos.X < 0 || pos.X > 1 || pos.Y < 0 || pos.Y > 1)
				return null;
			var plan = sheet as ViewPlan;
			if (plan != null)
			{
				var z = v.getCamPosition().Z;
				var level = plan.getLevel();
				var levelAbove = level.getLevelAbove();
				// The camera height must lie in the range from this level up to, but not
				// including, the level above. With levels at 0 and 3, a camera at 3 belongs to the
				// upper plan. With no level above, every height from this level up counts. Sheets
				// that are not plans get only the X/Y test.
				if (z < level.ProjectElevation || (levelAbove != null && z >= levelAbove.ProjectElevation))
					return null;
			}
			return pos;
		}

		public FileInfo getFileForSheet(View v, string slideId)
		{
			return exportFolder.getChildDir(slideId).getChild("floorplan");
		}

		public DirectoryInfo getFolderForSlices(View3D v, string slideId)
		{
			return exportFolder.getChildDir(slideId);
		}

		public void onSheetForViewPlanCreated(View v, long slideId, string sheetPath)
		{
			var slide = v.newFloorplanSlide(sheetPath);
			// The id from the caller replaces whatever id the new slide came with.
			slide.sId = slideId;
			sheetSlides.Add(new KeyValuePair<View, Slide>(v, slide));
		}

		public void onSlicesForView3dGenerated(View3D v, long slideId, List<string> highResSlices, List<string> lowResSlices)
		{
			var slide = v.new360Slide(highResSlices, lowResSlices);
			slide.sId = slideId;
			viewSlides.Add(new KeyValuePair<View3D, Slide>(v, slide));
		}

		public void createLocationMarkerSlide(View3D v)
		{
			var slide = v.newLocationMarkerSlide();
			// A view already in the shared view-to-slide dictionary keeps its earlier slide id.
			// Views are matched by element Id, not by object identity, and with several matches
			// the first one found wins. Otherwise a fresh positive id is made.
			var mapped = HbRevitAppManager.instance().GetViewToSlideIdMappingDictionary().Filter(kvp => kvp.Key.Id == v.Id);
			slide.sId = mapped.isNullOrEmpty() ? HbExtensions.generateGuid() : mapped.First().Value;
			viewSlides.Add(new KeyValuePair<View3D, Slide>(v, slide));
		}

		/// <summary>
		/// Links each view slide to the floorplans it lies on, writes the project file and hands it to the uploader.
		/// </summary>
		public void onImagesForAllViewsGenerated(UIDocument uiDoc)
		{
			// Slides placed on at least one sheet. They are reached through that sheet's
			// linkedSlides and are left out of the top-level list.
			var linked = new HashSet<Slide>();
			foreach (var sheet in sheetSlides)
			{
				// Every view is tested against every sheet, so a view that lies on two sheets
				// becomes a hotspot and a linked slide on both.
				foreach (var view in viewSlides)
				{
					var pos = positionOnSheet(view.Key, sheet.Key);
					if (pos == null)
						continue;
					sheet.Value.floorplanDetails.hotspotsV2.Add(new FloorplanItem { x = pos.X, y = pos.Y, sId = view.Value.sId });
					sheet.Value.linkedSlides.Add(view.Value);
					linked.Add(view.Value);
				}
			}

			// The top level holds every sheet slide and then the view slides no sheet holds. For
			// example, sheets A and B with view v1 on A and view v2 on none give [A, B, v2], with
			// v1 inside A.linkedSlides.
			var slides = sheetSlides.Map(s => s.Value).Concat(viewSlides.Map(v => v.Value).Filter(s => !linked.Contains(s))).ToList();
			var projectFile = exportFolder.getChild("project.json");
			IO.saveJson(projectFile, slides);
			// getPluginWebserver() with its default argument starts the local webserver if it is
			// not running before the message goes out.
			HbRevitAppManager.instance().getPluginWebserver().SendPostMessageAsyncV2(
				new PluginServerResponse { mode = PluginServerResponse.MODE_EXPORT, pluginJsonPath = projectFile.fullPath() });
		}
	}
}

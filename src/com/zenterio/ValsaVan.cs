/*
 * Revit's entry point for the add-in. OnStartup loads the saved settings once, creates the error
 * reporter with Revit's version number, and adds one ribbon panel with a button per command class.
 * Commands reach the shared settings and reporter through getHbApp.
 */
using Autodesk.Revit.UI;
using rollbar;

namespace com.zenterio
{
	/// <summary>
	/// The application class that Revit loads (see ValsaVan.addin): adds a ribbon button per command and holds the
	/// services that the commands share.
	/// </summary>
	public class ValsaVan : IExternalApplication
	{
		private HbExporterSettings userSettings;
		private Rollbar rollbar;

		public Result OnStartup(UIControlledApplication application)
		{
			userSettings = HbExporterSettings.loadFromFile();
			rollbar = new Rollbar(null, application.ControlledApplication.VersionNumber);

			var panel = application.CreateRibbonPanel("ZenteRio");
			panel.addButton<CmdGenerateHoloV2>("Export", "IconExport.png", "Export sheets and 360 views to the uploader");
			panel.addButton<CmdAdd3dViews>("Add 3D Views", "IconAdd3dViews.png", "Add 360 views in rooms or by clicking");
			panel.addButton<CmdImportHBHotspots>("Import Hotspots", "IconImportHotspots.png", "Place the hotspots of an aligned floorplan");
			panel.addButton<CmdAboutPlugin>("About", "IconAbout.png");
			// The test button exists only in debug builds, because isDebugBuild is fixed at
			// compile time.
			if (DebugBuild.isDebugBuild)
				panel.addButton<CmdRunRestTests>("REST Tests", "IconRestTests.png");
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}

		public static ValsaVan getHbApp(UIApplication uiapp)
		{
			return uiapp.getExternalApp<ValsaVan>();
		}

		public HbExporterSettings GetUserSettings()
		{
			// This is the object loaded in OnStartup, so it is null until OnStartup has run.
			return userSettings;
		}

		public Rollbar GetRollbar()
		{
			return rollbar;
		}
	}
}

/*
 * Revit command that prepares a sheet for alignment. The user chooses a plan view, or a
 * non-perspective 3D view when enabled, and an image of it is saved. The image path and the view
 * are stored on the HbRevitAppManager singleton. A mode-1 request then goes to the plugin
 * webserver. When the alignment reply arrives, an external event is raised so Revit3dViewGenerator
 * runs back in Revit's API context. Testing mode loads a reply from a local JSON file and runs the
 * handler directly.
 */
#region Namespaces
using System;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Exceptions = Autodesk.Revit.Exceptions;
using com.zenterio.ui;
using System.Windows.Forms;
using com.zenterio.datamodel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using View = Autodesk.Revit.DB.View;

#endregion

namespace com.zenterio
{
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	public class CmdImportHBHotspots : IExternalCommand
	{
		/// <summary>
		/// When true, startAlignment reads testFile instead of contacting the webserver.
		/// </summary>
		private bool testingMode = false;
		private HbExporterSettings userSettings;
		private ValsaVan hbPlugin;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			if (!DebugBuild.isDebugBuild)
				HbExtensions.startUploaderAppIfNeeded(IO.getDllFolder(), () => HbExtensions.BringProcessToFront(System.Diagnostics.Process.GetCurrentProcess()), "HoloUploader.exe", "-minimize");
			UIApplication uiapp = commandData.Application;
			hbPlugin = ValsaVan.getHbApp(uiapp);

			try
			{
				UIDocument uiDoc = uiapp.ActiveUIDocument;

				userSettings = hbPlugin.GetUserSettings();

				List<View> listOfSheet = new List<View>();
				// The candidate sheets are all plan views, plus non-perspective 3D views when the
				// setting allows them.
				listOfSheet.AddRange(uiDoc.Document.getAll<ViewPlan>());
				if (userSettings.includeNonPerspective3dViewsAsSheets)
				{
					listOfSheet.AddRange(uiDoc.Document.getAll<View3D>()
						.Filter(v => v.IsPerspective == false));
				}
				// The current view can be used when it is one of the candidate sheets.
				var currentSheet = listOfSheet.Find(v => v.Id == uiDoc.ActiveView?.Id);
				// When the info box is enabled, dismissing it with anything but OK ends the
				// command without alignment.
				if (userSettings.showInfoBoxAlignment)
				{
					System.Windows.Forms.Form infoScreenAlignment = new InfoScreenAlignment(userSettings);
					if (infoScreenAlignment.ShowDialog() == DialogResult.OK)
					{
						showSheetAlignmentUI(uiapp, listOfSheet, currentSheet);
					}
				}
				else
				{
					showSheetAlignmentUI(uiapp, listOfSheet, currentSheet);
				}
				return Result.Succeeded;
			}
			catch (Exception e)
			{
				hbPlugin.GetRollbar().TrackException(e);
				return Result.Failed;
			}
		}

		void showSheetAlignmentUI(UIApplication app, List<View> listOfSheet, View activeView)
		{
			SheetAlignmentTreeUI ui = new SheetAlignmentTreeUI(listOfSheet);
			if (ui.ShowDialog() == DialogResult.OK)
			{
				// currentSheet is null when the active view is not a candidate; startAlignment
				// then does nothing, because null is neither a View3D nor a ViewPlan.
				if(ui.useCurrentView)
					startAlignment(app, activeView);
				else
					startAlignment(app, ui.selectedView);
			}
		}
		private void startAlignment(UIApplication app, View selectedSheet)
		{
			var hg = new HoloGenerator(System.IO.Path.GetFileNameWithoutExtension(app.ActiveUIDocument.Document.PathName), userSettings);

			if (selectedSheet is View3D || selectedSheet is ViewPlan)
			{
				using (Transaction trans = new Transaction(selectedSheet.Document, "generateImageForView"))
				{
					try
					{
						trans.Start();
						selectedSheet.CropBoxActive = true;
						selectedSheet.CropBoxVisible = true;

						// The commit keeps the crop box active and visible in the model.
						trans.Commit();

						app.ActiveUIDocument.setActiveViewV2(selectedSheet);

						selectedSheet.CropBoxV2();
						var pngUrl = selectedSheet.SaveImageOfCurrentView(hg.getFileForSheet(selectedSheet, "sheetForAlignment"));
						// These two values are read later by CmdGenerateHoloV2, which matches this
						// view to reuse the floor plan slide id.
						HbRevitAppManager.instance().alignmentSheetPath = pngUrl;
						HbRevitAppManager.instance().alignmentSheetView = selectedSheet;
						IExternalEventHandler ee = new Revit3dViewGenerator(userSettings);
						// The external event is created here, in Revit's context, so the webserver
						// callback can raise it later.
						ExternalEvent exEvent = ExternalEvent.Create(ee);

						if (testingMode)
						{
							Log.e("testing mode!");
							var alignmentMessage = IO.loadJson<AlignmentResponseMessage>(new FileInfo(testFile));
							HbRevitAppManager.instance().getPluginWebserver(true).alignmentMessage = alignmentMessage;
							// The mapping is reset after a new alignment message is set, so later
							// exports do not use the old one.
							HbRevitAppManager.instance().ResetGetViewToSlideIdMappingDictionary();
							ee.Execute(app);
						}
						else
						{
							var pwsm = new PluginServerResponse();
							pwsm.mode = 1;
							pwsm.pluginJsonPath = pngUrl;
							var pws = HbRevitAppManager.instance().getPluginWebserver();
							// Without a running webserver the user is told and nothing is sent.
							if(pws == null || !pws.isServerRunning())
							{
								System.Windows.Forms.MessageBox.Show("Can't start uploader, please try again later...", "Linking Failed");
								return;
							}
							// The reply callback is registered before the request is sent, and it
							// raises the event only once an alignment message exists.
							pws.setOnAlignmentAction(() =>
							{
								if (HbRevitAppManager.instance().getPluginWebserver()?.alignmentMessage != null)
								{
									HbRevitAppManager.instance().ResetGetViewToSlideIdMappingDictionary();
									// Calling ExEvent.Raised gets back to running within the
									// Revit application environment - so we can call Revit code here
									exEvent.Raise();
								}
							});
							// The request is sent asynchronously, so startAlignment returns before
							// any reply arrives.
							pws.SendPostMessageAsyncV2(pwsm);
						}
					}
					catch (System.Exception e)
					{
						// Failures are shown to the user and also reported to Rollbar.
						Log.showUserErrorMessage("Failed importing sheet");
						hbPlugin.GetRollbar().TrackException(e);
					}
				}
			}
		}

		/// <summary>
		/// The reply file that testing mode loads.
		/// </summary>
		private string testFile = @"C:/devel/workspaces/revit-plugin/ValsaVan/ValsaVan/bin/Debug/align-revit2-level1-com-cropped.json";
		private const string TEST_FILE_1 = @"C:/devel/workspaces/revit-plugin/ValsaVan/ValsaVan/bin/Debug/alignmentTempfile-level1.json";
		private const string TEST_FILE_2 = @"C:/devel/workspaces/revit-plugin/ValsaVan/ValsaVan/bin/Debug/align-revit2-level1-eu.json";
		private const string TEST_FILE_3 = @"C:/devel/workspaces/revit-plugin/ValsaVan/ValsaVan/bin/Debug/align-revit2-level1-com-90-cropped.json";
		private const string TEST_FILE_4 = @"C:/devel/workspaces/revit-plugin/ValsaVan/ValsaVan/bin/Debug/align-revit2-level1-com-cropped.json";
		private const string debugFolder = @"C:/devel/workspaces/revit-plugin/ValsaVan/ValsaVan/bin/Debug/";
	}
}

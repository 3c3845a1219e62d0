/*
 * Revit command that renders the chosen sheets and 3D views into images and hands them to a
 * HoloGenerator. Release builds first start the uploader process. After the settings dialog
 * returns OK, startHoloGeneration saves each chosen sheet as a PNG. It then picks 3D views in one
 * of three modes. Each view gets cubemap images or only a location marker slide, and
 * onImagesForAllViewsGenerated ends the run. Changes made to 3D views for rendering are rolled
 * back, while sheet crop and annotation changes are committed.
 */
#region Namespaces
using System;
using System.Diagnostics;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Exceptions = Autodesk.Revit.Exceptions;
using System.Windows.Forms;
using com.zenterio.ui;
using System.Collections.Generic;
using System.IO;
using com.zenterio.datamodel;
using System.Linq;
using View = Autodesk.Revit.DB.View;


#endregion

namespace com.zenterio
{
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	public class CmdGenerateHoloV2 : IExternalCommand
	{
		/// <summary>
		/// Both fields are set in Execute and read by the helpers below.
		/// </summary>
		private HbExporterSettings userSettings;
		private ValsaVan hbPlugin;

		public Result Execute(ExternalCommandData cmdData, ref string message, ElementSet elements)
		{
			// Only release builds start the uploader; the callback passed to it brings the current
			// Revit process to the front.
			if (!DebugBuild.isDebugBuild)
				HbExtensions.startUploaderAppIfNeeded(IO.getDllFolder(), () => HbExtensions.BringProcessToFront(System.Diagnostics.Process.GetCurrentProcess()), "HoloUploader.exe", "-minimize");


			DebugBuild.checkThatDllWasJustBuilt(Assembly.GetExecutingAssembly());

			if (!this.RunAllTestsFoundInClassV2<CmdGenerateHoloV2>())
				return Result.Failed;

			var uiapp = cmdData.Application;
			hbPlugin = ValsaVan.getHbApp(uiapp);

			try
			{
				userSettings = hbPlugin.GetUserSettings();

				ZenterioUploadSettings ui = new ZenterioUploadSettings(userSettings);
				var dialogResult = ui.ShowDialog();

				if (dialogResult == DialogResult.OK)
					startHoloGeneration(uiapp);

				return Result.Succeeded;
			}
			catch (OperationCanceledException)
			{
				return Result.Cancelled;
			}
			catch (Exception e)
			{
				hbPlugin.GetRollbar().TrackException(e);
				return Result.Failed;
			}
		}

		private Autodesk.Revit.UI.Result startHoloGeneration(UIApplication app)
		{
			UIDocument uiDoc = app.ActiveUIDocument;

			var g = new HoloGenerator(System.IO.Path.GetFileNameWithoutExtension(uiDoc.Document.PathName), userSettings);

			IEnumerable<View> sheetsToExport = g.showUiToGetSheetsToRender(uiDoc);

			// Sheets are exported before the view checks below, so a failing check still leaves
			// the sheet images written.
			foreach(var v in sheetsToExport)
			{
				createImagesForSheets(g, uiDoc, v);
			}

			IEnumerable<View3D> viewsToExport;
			// Views come from every chosen sheet, from a sheet-based picker when only markers are
			// wanted, or from a free picker; the first mode needs at least one sheet.
			if (userSettings.exportAll360ViewsCheckbox)
			{
				if(sheetsToExport.isNullOrEmpty())
				{
					Log.e("Please choose at least 1 sheet to export all the 360 views from.");
					return Autodesk.Revit.UI.Result.Failed;
				}
				viewsToExport = g.getViewsFromSheets(sheetsToExport, uiDoc);
			}
			else
			{
				if (userSettings.exportLocationMarkerOnly)
					viewsToExport = g.showUiToGetViewsFromSheets(sheetsToExport, uiDoc);
				else 
					viewsToExport = g.showUiToGetViewsToRender(uiDoc);
			}

			// Marker-only export needs at least one view, and the next check needs at least one
			// sheet or view overall.
			if (viewsToExport.isNullOrEmpty() && userSettings.exportLocationMarkerOnly)
			{
				Log.e("Please choose at least 1 view to export location markers only.");
				return Autodesk.Revit.UI.Result.Failed;
			}

			if(sheetsToExport.isNullOrEmpty() && viewsToExport.isNullOrEmpty())
			{
				Log.e("Please choose at least 1 sheet or 1 view to export.");
				return Autodesk.Revit.UI.Result.Failed;
			}
				
			foreach (var v in viewsToExport)
			{
				if (userSettings.exportLocationMarkerOnly)
					g.createLocationMarkerSlide(v);
				else
					createImagesForView3D(g, uiDoc, v);
			}

			g.onImagesForAllViewsGenerated(uiDoc);

			return Autodesk.Revit.UI.Result.Succeeded;
		}

		private void createImagesForView3D(IHoloGenerator g, UIDocument uiDoc, View3D v)
		{
			// Locked views are skipped with a message, and the rest of the loop continues.
			if (v.IsLocked)
			{
				Log.showUserErrorMessage("Skipping export of " +v.Name+". The view is locked.");
				return;
			}
			uiDoc.setActiveViewV2(v);

			using (Transaction trans = new Transaction(v.Document, "generateImageForView"))
			{
				// The view-to-slide mapping is read before the transaction starts and may be null.
				var viewToGuids = HbRevitAppManager.instance().GetViewToSlideIdMappingDictionary();

				trans.Start();

				try
				{

					v.setDefaultCameraAspectRatioAndFov();

					if (userSettings.alwaysUseFlatColorsForView3Ds || !v.DisplayStyle.canBeUsedForCubemapGeneration())
						v.SetDisplayStyleV2(DisplayStyle.FlatColors);

					v.setFarClipPlaneEnabled(false);

					// A fresh id is used unless the mapping already holds this view by element Id;
					// in that case its slide id is reused so a re-export keeps the same slide.
					Int64 curGuid = HbExtensions.generateGuid();
					if(viewToGuids != null)
					{
						foreach (var kvp in viewToGuids)
						{
							if(v.Id == kvp.Key.Id)
							{
								curGuid = kvp.Value;
								break;
							}
						}
					}

					// Two cubemap sets go into the same folder and are told apart by prefix: high-
					// at 2048 and low- at 512.
					var highUrls = v.createCubemapImages(g.getFolderForSlices(v, curGuid.ToString()), "high-", 2048);
					var lowUrls = v.createCubemapImages(g.getFolderForSlices(v, curGuid.ToString()), "low-", 512);

					g.onSlicesForView3dGenerated(v, curGuid, highUrls, lowUrls);
				}
				catch (System.Exception e)
				{
					Log.showUserErrorMessage("Skipping export of " + v.Name);
					hbPlugin.GetRollbar().TrackException(e);
				}

				// Rolling back undoes the camera, display style and far clip changes whether the
				// export worked or failed, so the model is left unchanged.
				trans.RollBack();
			}

			uiDoc.closeAllUIExceptActiveView();
		}

		private void createImagesForSheets(IHoloGenerator g, UIDocument uiDoc, View v)
		{
			// Only 3D and plan views are rendered; any other view type is passed over without a
			// message.
			if (v is View3D || v is ViewPlan)
			{
				using (Transaction trans = new Transaction(v.Document, "generateImageForView"))
				{
					try
					{
						trans.Start();
						v.CropBoxActive = true;
						v.CropBoxVisible = true;

						AnnotationFamilyHelper.hideAnnotationSymbol(uiDoc.Document, v, true);

						// This commit keeps the crop box and hidden annotation symbols in the
						// model, unlike the rollback used for 3D views.
						trans.Commit();

						uiDoc.setActiveViewV2(v);

						Int64 curGuid = HbExtensions.generateGuid();

						// The sheet chosen earlier for alignment reuses the floor plan slide id
						// from the webserver's alignment message instead of a new id.
						if (HbRevitAppManager.instance().alignmentSheetView != null
							&& HbRevitAppManager.instance().alignmentSheetView.Id == v.Id)
						{
							curGuid = HbRevitAppManager.instance().getPluginWebserver(false).alignmentMessage.floorplanSlide.sId;
						}
						// The sheet is saved as a 4096-pixel PNG, and the returned path is passed
						// on to the generator.
						var pngUrl = v.saveAsImage(g.getFileForSheet(v, curGuid.ToString()), 4096, ImageFileType.PNG);
						g.onSheetForViewPlanCreated(v, curGuid, pngUrl);
					}
					catch (System.Exception e)
					{
						Log.e(e.Message);
					}
				}
			}
		}

		/// <summary>
		/// Saves a Slide as JSON into the unitTests folder next to the DLL and then deletes the
		/// file.
		/// </summary>
		private void testJsonSaveAndLoad()
		{
			var f = IO.getDllFolder().getChildDir("unitTests").getChild("jsonTest1.txt");

			var slide = new Slide("Abc");

			IO.saveJson(f, slide);
			f.Delete();
		}

		/// <summary>
		/// Creates a file whose name has spaces and '!' and sends its path through
		/// encodeToSaveFilePath and back through UnescapeDataString.
		/// </summary>
		private void testPathEncoding()
		{
			var f = IO.getDllFolder().getChildDir("unitTests").getChild("test file ! abc.txt");
			f.Create().Dispose();

			var f2 = new FileInfo(Uri.UnescapeDataString(IO.encodeToSaveFilePath(f)));
		}
	}
}

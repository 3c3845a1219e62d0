/*
 * Revit command for placing 3D views. Settings are loaded once into a field that both helpers
 * read, so Execute must set it before calling them. In the dialog, Yes creates one view per room,
 * Cancel does nothing, and any other answer starts interactive placement. In that mode the user
 * picks points one after another until they cancel. Exceptions are sent to the Rollbar tracker and
 * the command fails.
 */
#region Namespaces
using System;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Exceptions = Autodesk.Revit.Exceptions;
using System.Windows.Forms;
using System.Linq;
using com.zenterio.ui;

#endregion

namespace com.zenterio
{
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	public class CmdAdd3dViews : IExternalCommand
	{
		private const bool ALWAYS_CREATE_SKETCH_PLANE = false;
		/// <summary>
		/// Set at the start of Execute and read by addNew3dView and autoAdd3dViewsForAllRooms; it
		/// is null until Execute has run.
		/// </summary>
		private HbExporterSettings userSettings;

		public Result Execute(ExternalCommandData cmdData, ref string message, ElementSet elements)
		{
			DebugBuild.checkThatDllWasJustBuilt(Assembly.GetExecutingAssembly());

			if (!this.RunAllTestsFoundInClassV2<CmdAdd3dViews>())
				return Result.Failed;

			var uiapp = cmdData.Application;
			var hbApp = ValsaVan.getHbApp(uiapp);
			
			try
			{
				userSettings = hbApp.GetUserSettings();

				Add3dViewsUI ui = new Add3dViewsUI(userSettings);
				var dialogResult = ui.ShowDialog();

				if (dialogResult == DialogResult.Yes)
				{	
					// The settings decide whether rooms come only from the active view or from the
					// whole document.
					autoAdd3dViewsForAllRooms(uiapp, userSettings.generateRoomsFromActiveView);
				}
				else if (dialogResult == DialogResult.Cancel)
					return Result.Succeeded;
				else
					addNew3dView(uiapp);

				return Result.Succeeded;
			}
			catch (Exception e)
			{
				hbApp.GetRollbar().TrackException(e);
				return Result.Failed;
			}
		}

		private Result addNew3dView(UIApplication app)
		{
			UIDocument uiDoc = app.ActiveUIDocument;
			Document doc = uiDoc.Document;
			XYZ pos;

			// This setup transaction is committed before the pick, so the sketch plane, display
			// style and crop box changes are already in place while the user picks.
			using (Transaction transUI_Setup = new Transaction(doc, "Select place on sheet"))
			{
				transUI_Setup.Start();

				var activeView = doc.ActiveView;
				// Picking a point needs a work plane on the view, so one is created when the view
				// has none.
				if (activeView.SketchPlane == null)
					doc.createSketchPlaneIfPossible(activeView);

				if (userSettings.switchActiveSheetToHiddenLineRendering)
					activeView.SetDisplayStyleV2(DisplayStyle.HLR);

				AnnotationFamilyHelper.hideAnnotationSymbol(uiDoc.Document, activeView, false);

				if(!activeView.CropBoxVisible)
					activeView.CropBoxVisible = true;

				uiDoc.RefreshActiveView();
				transUI_Setup.Commit();
				try
				{
					pos = uiDoc.PickPointV2();
				}
				catch (Exceptions.OperationCanceledException)
				{
					// Cancelling the pick is the normal way out of the repeated placement and ends
					// it with success.
					return Result.Succeeded;
				}
				
				// The picked point is raised by the configured height: a pick at Z 0 with a height
				// of 5 gives a view at Z 5.
				pos = pos.setZ(pos.Z + userSettings.heightOfNew3dViewsInFeet);

				var viewPlan = activeView as ViewPlan;
				if (viewPlan != null)
					viewPlan.CropBoxV2();
			}

			using (Transaction trans = new Transaction(doc, "Created 3D View"))
			{
				trans.Start();
				doc.new3dView(pos, userSettings);
				trans.Commit();
			}

			// The generator handler is run right away on this thread with the picked position, not
			// through the created event.
			IExternalEventHandler externalEventHandler = new Revit3dViewGenerator(pos);
			ExternalEvent.Create(externalEventHandler);
			externalEventHandler.Execute(app);

			// Calling itself again makes the user place one view after another; each placement
			// adds a stack frame until a cancel returns Succeeded up the chain.
			return addNew3dView(app);
		}

		private void autoAdd3dViewsForAllRooms(UIApplication app, bool generateFromActiveViewOnly = false)
		{
			var doc = app.ActiveUIDocument.Document;
			var rooms = doc.getAllRooms(generateFromActiveViewOnly);

			// A null result means the rooms could not be read, while an empty one means the
			// project has no rooms; each case shows its own message.
			if (rooms == null)
			{
				Log.showUserErrorMessage("Selection mode was not active.\n\nTo activate the selection mode you can:\n\n- Doubleclick on the floor plan entry in the project browser\n- Click into the opened floor plan window\n- Go to 'Add-Ins' -> 'Select' and click on the 'Modify' button");
				return;
			}

			if (rooms.Count() == 0)
			{
				Autodesk.Revit.UI.TaskDialog.Show("Can't place views automatically", "Inserting 3D views automatically is only possible if boundaries for rooms have been previously established. \nIn this project there are no rooms defined yet.");
				return;
			}

			// All room views are created in a single transaction whose name includes the room
			// count.
			using (Transaction trans = new Transaction(doc, "Added 3D-views for all " + rooms.Count().ToString() + " rooms"))
			{
				trans.Start();
				foreach (var r in rooms)
				{
					var bb = r.ClosedShell.GetBoundingBox();
					var pos = bb.getCenter();
					// Each view sits at the centre of the room's shell bounding box, at the given
					// height above its bottom: a bottom at 3 with a height of 5.2 gives Z 8.2.
					pos = pos.setZ(bb.Min.Z + userSettings.heightOfNew3dViewsInFeet);

					if (userSettings.useRoomNamesByDefault)
					{
						// With room names on, rooms that already have a view of that name are
						// skipped so a rerun makes no duplicates; otherwise a view is always added
						// with a computed name.
						if (app.ActiveUIDocument.getViewByName(r.Name) == null)
							doc.new3dView(pos, New3dRoomExtensions.ROOM_PREFIX, userSettings, true).setNameV2(r.Name);
					}
					else
						doc.new3dView(pos, New3dRoomExtensions.ROOM_PREFIX, userSettings, true).calcViewName(New3dRoomExtensions.ROOM_PREFIX);
				}
				trans.Commit();
			}
		}
	}
}

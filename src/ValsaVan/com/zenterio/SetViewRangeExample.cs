/*
 * Sets the active plan view's view range from the section box of a 3D view that has the same name
 * as the plan. The box's bottom and top are turned into model elevations. All four view range
 * planes are tied to the plan's own level, and each gets an offset from that level's elevation.
 * The edited range is written back in one transaction. A non-plan active view stops with a dialog,
 * and a missing 3D view throws.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using com.zenterio;

namespace ValsaVan.com.zenterio
{
	class SetViewRangeExample
	{
		public void SetViewRange(Document doc)
		{
			var viewPlan = doc.ActiveView as ViewPlan;
			if (viewPlan == null)
			{
				Autodesk.Revit.UI.TaskDialog.Show("Error", "Active view must be a plan view.");
				return;
			}

			var view3d = get3dViewWithSameNameAsPlanView(doc, viewPlan);
			
			var sectionBox = view3d.GetSectionBox();
			
			// Min and Max are in the box's own coordinates, so the transform origin's Z is added
			// to get elevations: with origin Z 10 and Min.Z -2, the bottom is 8.
			var sectionBoxOffset = sectionBox.Transform.Origin.Z; 
			var sectionBoxMinZ = sectionBox.Min.Z + sectionBoxOffset;
			var sectionBoxMaxZ = sectionBox.Max.Z + sectionBoxOffset;

			var viewRange = viewPlan.GetViewRange();

			var level = viewPlan.GenLevel;

			// put all planes in place exactly at the selected level
			viewRange.SetLevelId(PlanViewPlane.TopClipPlane, level.Id);
			// Tying every plane to one level lets each offset below be a plain difference from
			// that level's elevation.
			viewRange.SetLevelId(PlanViewPlane.CutPlane, level.Id);
			viewRange.SetLevelId(PlanViewPlane.BottomClipPlane, level.Id);
			viewRange.SetLevelId(PlanViewPlane.ViewDepthPlane, level.Id);

			// View depth goes to the box bottom and the other three planes to the box top; a level
			// at 3 and a box bottom at 8 give an offset of 5.
			viewRange.SetOffset(PlanViewPlane.ViewDepthPlane, sectionBoxMinZ - level.Elevation);
			viewRange.SetOffset(PlanViewPlane.TopClipPlane, sectionBoxMaxZ - level.Elevation);
			viewRange.SetOffset(PlanViewPlane.CutPlane, sectionBoxMaxZ - level.Elevation);
			viewRange.SetOffset(PlanViewPlane.BottomClipPlane, sectionBoxMaxZ - level.Elevation);

			using(Transaction t = new Transaction(doc, "Set View Range"))
			{
				t.Start();
				// The range from GetViewRange is edited outside the transaction; only applying it
				// to the view changes the document.
				viewPlan.SetViewRange(viewRange);
				t.Commit();
			}
		}

		// presence of a 3d view with the same name is used to deduce the plane's view range
		private static View3D get3dViewWithSameNameAsPlanView(Document doc, ViewPlan viewPlan)
		{
			View3D matching3dView = null;
			try
			{
				// First throws when no 3D view matches, and the catch turns that into a readable
				// message; when several 3D views share the name, the first one collected is used.
				matching3dView = (from v in new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>()
					where v.Name == viewPlan.Name
					select v).First();
			}
			catch
			{
				throw new Exception("There is no 3D view named '"+viewPlan.Name+"'");
			}

			return matching3dView;
		}
	}
}

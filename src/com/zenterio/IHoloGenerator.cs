/*
 * Declares the hooks a rendering run can call to pick Revit 3D views and sheets through the UI,
 * choose where sheet images and slice folders go, and hear about finished output.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace com.zenterio {
	public interface IHoloGenerator {
		IEnumerable<View3D> showUiToGetViewsToRender(UIDocument uiDoc);
		IEnumerable<View> showUiToGetSheetsToRender(UIDocument uiDoc);
		FileInfo getFileForSheet(View v, string slideId);
		DirectoryInfo getFolderForSlices(View3D v, string slideId);
		void onSheetForViewPlanCreated(View v, long slideId, string sheetPath);
		/// <summary>
		/// Receives one 3D view's generated slice paths, in separate high- and low-resolution
		/// lists.
		/// </summary>
		void onSlicesForView3dGenerated(View3D v, long slideId, List<string> highResSlices, List<string> lowResSlices);
		void onImagesForAllViewsGenerated(UIDocument uiDoc);
	}
}

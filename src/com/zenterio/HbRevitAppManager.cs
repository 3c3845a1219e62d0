using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace com.zenterio
{
	/// <summary>
	/// State that the commands share while Revit runs.
	/// </summary>
	public class HbRevitAppManager
	{
		private static HbRevitAppManager theInstance;

		private readonly Dictionary<View3D, long> viewToSlideId = new Dictionary<View3D, long>();
		private PluginWebserver pluginWebserver;
		public View alignmentSheetView;
		public string alignmentSheetPath;

		public static HbRevitAppManager instance()
		{
			return theInstance ?? (theInstance = new HbRevitAppManager());
		}

		public Dictionary<View3D, long> GetViewToSlideIdMappingDictionary()
		{
			return viewToSlideId;
		}

		public void AddElementToViewToSlideIdMappingDictionary(View3D view, long slideId)
		{
			viewToSlideId[view] = slideId;
		}

		public void ResetGetViewToSlideIdMappingDictionary()
		{
			viewToSlideId.Clear();
		}

		/// <summary>
		/// With create, the webserver is made and started on first use (and started again if it is not running);
		/// without, null until then.
		/// </summary>
		public PluginWebserver getPluginWebserver(bool create = true)
		{
			if (create)
			{
				if (pluginWebserver == null)
					pluginWebserver = new PluginWebserver();
				if (!pluginWebserver.isServerRunning())
					pluginWebserver.start();
			}
			return pluginWebserver;
		}
	}
}

/*
 * Keeps the user's options as public fields, which the JSON writer and reader carry as they are.
 * loadFromFile returns the saved values when the file exists. When the file is missing or cannot
 * be read, it returns an object holding the defaults below. saveToFile writes the whole object
 * back to the same path.
 */
using System;
using System.IO;

namespace com.zenterio
{
	/// <summary>
	/// The user's settings, kept as JSON in the user's application-data folder.
	/// </summary>
	public class HbExporterSettings
	{
		public bool useOnlyActiveViewAsSheet = false;
		public bool alwaysUseFlatColorsForView3Ds = false;
		public bool includeNonPerspective3dViewsAsSheets = false;
		public bool exportAll360ViewsCheckbox = false;
		public bool exportLocationMarkerOnly = false;
		public bool showInfoBoxAlignment = true;
		public double heightOfNew3dViewsInFeet = 5.5;
		public bool useRoomNamesByDefault = true;
		public bool generateRoomsFromActiveView = false;
		public bool switchActiveSheetToHiddenLineRendering = true;
		public bool isFarClipOffsetValueCheckboxChecked = false;
		public double farClipOffsetValue = 100;

		/// <summary>
		/// A new FileInfo is made on each access, so Exists is checked anew each time and is never
		/// a value cached from an earlier check.
		/// </summary>
		private static FileInfo settingsFile => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
			.getChildDir("ValsaVan").getChild("settings.json");

		public static HbExporterSettings loadFromFile()
		{
			try
			{
				if (settingsFile.Exists)
					return IO.loadJson<HbExporterSettings>(settingsFile);
			}
			catch (Exception e)
			{
				// A damaged file is only logged, and the caller still gets defaults; the next
				// saveToFile overwrites it.
				Log.printStacktrace(e, "Could not read " + settingsFile);
			}
			return new HbExporterSettings();
		}

		public void saveToFile()
		{
			IO.saveJson(settingsFile, this);
		}
	}
}

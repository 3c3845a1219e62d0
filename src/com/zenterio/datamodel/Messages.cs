namespace com.zenterio.datamodel
{
	/// <summary>
	/// What the plug-in posts to the uploader: mode 1 asks to align the sheet image at pluginJsonPath, MODE_EXPORT hands
	/// over the project file at pluginJsonPath.
	/// </summary>
	public class PluginServerResponse
	{
		public const int MODE_EXPORT = 2;

		public int mode;
		public string pluginJsonPath;
	}

	/// <summary>
	/// The uploader's answer to an alignment: the aligned floorplan slide with its hotspots and the slides they point to.
	/// </summary>
	public class AlignmentResponseMessage
	{
		public Slide floorplanSlide;
	}
}

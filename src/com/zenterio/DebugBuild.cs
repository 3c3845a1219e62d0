using System;
using System.IO;
using System.Reflection;

namespace com.zenterio
{
	public static class DebugBuild
	{
#if DEBUG
		public static readonly bool isDebugBuild = true;
#else
		public static readonly bool isDebugBuild = false;
#endif

		/// <summary>
		/// Warns in the log when a debug build's DLL is over an hour old, a sign that Revit loaded a stale copy.
		/// </summary>
		public static void checkThatDllWasJustBuilt(Assembly assembly = null)
		{
			if (!isDebugBuild)
				return;
			var dll = new FileInfo(IO.getDllPath(assembly ?? Assembly.GetExecutingAssembly()));
			if (DateTime.Now - dll.LastWriteTime > TimeSpan.FromHours(1))
				Log.e("Warning: " + dll.Name + " was built at " + dll.LastWriteTime + ", over an hour ago");
		}
	}
}

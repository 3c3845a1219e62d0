/*
 * Revit command that shows the About box, but only after the freshly-built DLL check and after
 * RunAllTestsFoundInClassV2 returns true; a false result makes the command fail without showing
 * anything.
 */
#region Namespaces
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Exceptions = Autodesk.Revit.Exceptions;
using com.zenterio.ui;
#endregion

namespace com.zenterio
{
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	public class CmdAboutPlugin : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			DebugBuild.checkThatDllWasJustBuilt(Assembly.GetExecutingAssembly());

			if (!this.RunAllTestsFoundInClassV2<CmdAboutPlugin>())
				return Result.Failed;

			new AboutBox().Show();
			return Result.Succeeded;
		}
	}
}

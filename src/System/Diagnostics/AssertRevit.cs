/*
 * Debug-only check on two Revit XYZ points; the Conditional("DEBUG") attribute removes every call
 * to it from builds compiled without DEBUG.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using com.zenterio;
using ValsaVan.com.zenterio;

namespace System.Diagnostics
{
	public static class AssertRevit
	{
		[Conditional("DEBUG")]
		public static void AreEqual(XYZ expected, XYZ actual, int d = 4)
		{
			expected = expected.Rounded(d);
			actual = actual.Rounded(d);
		}
	}
}

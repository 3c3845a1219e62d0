/*
 * Writes log lines with a fixed prefix to standard error. printStacktrace appends the exception's
 * ToString, which includes the stack trace. showUserErrorMessage also shows a message box.
 */
using System;
using System.Windows.Forms;

namespace com.zenterio
{
	public static class Log
	{
		public static void e(string message)
		{
			Console.Error.WriteLine("[ValsaVan] " + message);
		}

		public static void printStacktrace(Exception exception, string message = null)
		{
			e((message == null ? "" : message + ": ") + exception);
		}

		public static void showUserErrorMessage(string message)
		{
			e(message);
			MessageBox.Show(message, "ZenteRio Add-In");
		}
	}
}

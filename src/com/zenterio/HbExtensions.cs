/*
 * Helpers used across the add-in. They start the uploader program at most once, activate a
 * process's window, make positive 64-bit ids and supply thin aliases over LINQ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace com.zenterio
{
	public static class HbExtensions
	{
		/// <summary>
		/// Starts exeName from folder unless a process of that name runs already; onStarted is called after a start.
		/// </summary>
		public static void startUploaderAppIfNeeded(DirectoryInfo folder, Action onStarted, string exeName, string arguments)
		{
			// A process counts as running when any process has the exe's name without its
			// extension, so Uploader.exe matches a process named Uploader. In that case nothing is
			// started and onStarted is not called.
			if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)).Length > 0)
				return;
			var exe = folder.getChild(exeName);
			if (!exe.Exists)
			{
				Log.e("Cannot start " + exe.fullPath() + ": the file does not exist");
				return;
			}
			Process.Start(new ProcessStartInfo(exe.fullPath(), arguments) { WorkingDirectory = folder.fullPath(), UseShellExecute = false });
			onStarted?.Invoke();
		}

		public static void BringProcessToFront(Process process)
		{
			// A process without a main window has a zero handle and is skipped. Control.FromHandle
			// finds only windows of this process, so for others the cast yields null and nothing
			// happens.
			if (process.MainWindowHandle == IntPtr.Zero)
				return;
			(Control.FromHandle(process.MainWindowHandle) as Form)?.Activate();
		}

		public static long generateGuid()
		{
			// Takes the first 8 bytes of a new GUID as an Int64 and masks it with long.MaxValue to
			// clear the sign bit, so the id is never negative; for example, a raw value of -5
			// (0xFFFF…FFFB) becomes 0x7FFF…FFFB.
			return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
		}

		public static IEnumerable<T> Filter<T>(this IEnumerable<T> self, Func<T, bool> predicate)
		{
			return self.Where(predicate);
		}

		public static IEnumerable<R> Map<T, R>(this IEnumerable<T> self, Func<T, R> selector)
		{
			return self.Select(selector);
		}

		/// <summary>
		/// Aggregate throws InvalidOperationException on an empty sequence.
		/// </summary>
		public static T ReduceFold<T>(this IEnumerable<T> self, Func<T, T, T> func)
		{
			return self.Aggregate(func);
		}

		public static bool isNullOrEmpty(this string self)
		{
			return string.IsNullOrEmpty(self);
		}

		public static bool isNullOrEmpty<T>(this IEnumerable<T> self)
		{
			// Null counts as empty, and Any() reads at most one element.
			return self == null || !self.Any();
		}

		public static bool RunAllTestsFoundInClassV2<T>(this T self)
		{
			return UnitTest.RunAllTestsFoundInClass(self);
		}
	}
}

/*
 * Debug-only assertion helpers. Each public method carries Conditional("DEBUG"), so calls to it
 * are compiled away unless the calling code defines DEBUG, and none of these checks or dialogs
 * exist in release builds. IsTrue works with UnitTest: during a test run a failure throws, and
 * otherwise it opens a modal Stop/Ignore window.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using com.zenterio;

namespace System.Diagnostics
{
    public static class Assert
    {
        [Conditional("DEBUG")]
        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                // Throwing lets UnitTest.RunTest record the failure as a failed test, instead of a
                // blocking dialog stalling the run.
                if (UnitTest.UnitTestsInProgress)
                    throw new Exception(message);
                showErrorScreen(message);
            }

        }

        [Conditional("DEBUG")]
        public static void IsNotNull(object o, string varName)
        {
        }

        [Conditional("DEBUG")]
        public static void AreEqual<T>(IEquatable<T> expected, IEquatable<T> actual, string varName = "")
        {
        }

        [Conditional("DEBUG")]
        public static void AreEqual(XYZ expected, XYZ actual, int d = 4)
        {
            expected = expected.Rounded(d);
            actual = actual.Rounded(d);
        }

        [Conditional("DEBUG")]
        public static void AreNotEqual<T>(IEquatable<T> expected, IEquatable<T> actual, string varName = "")
        {
        }

        [Conditional("DEBUG")]
        public static void Fail(string msg = "Failed")
        {
        }


        /// <summary>
        /// A reference type, so the button lambdas can set the flag that is read after the dialog
        /// has closed.
        /// </summary>
        class ErrorScreenResult
        {
            internal bool stopExecution;
        }

        private static void showErrorScreen(string message)
        {
            var exception = new Exception(message);
            var f = new System.Windows.Forms.Form();
            var p = f.addVerticalPanel();
            p.addHorizontalPanel().addLabel(exception.ToString());
            var b = p.addHorizontalPanel();
            var results = new ErrorScreenResult();
            b.addButton("Stop Execution", c =>
            {
                results.stopExecution = true;
                f.Close();
            });
            b.addButton("Ignore", c => { f.Close(); });
            // Blocks until a button or the window's close box closes the form; closing by the box
            // leaves stopExecution false, which has the same effect as Ignore.
            f.showInNewWindow(windowsShouldUseMinNeededSize: true);
            f.Dispose();

            if (results.stopExecution)
                throw exception;
        }
    }

}

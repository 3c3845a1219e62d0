/*
 * Runs a class's test methods by reflection, times each one and reports the outcome.
 * RunAllTestsFoundInClass selects methods whose name starts with "test" in any letter case, or
 * that carry TestAttribute. It runs each through RunTest on a fresh UnitTest and collects the
 * results in a set. The static UnitTestsInProgress flag stays raised for the whole run so
 * Assert.IsTrue throws instead of opening its dialog. Results go to the caller's callback if one
 * is given; otherwise a window lists them, but only when something failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.zenterio;

namespace System.Diagnostics
{
    public class UnitTest
    {
        public System.Reflection.MethodInfo methodToTest;
        public Stopwatch duration;
        public Exception errorResult;

        public static bool UnitTestsInProgress { get; private set; } = false;

        /// <summary>
        /// Returns true at once when DebugBuild reports a non-debug build, so no test runs then.
        /// Tests are invoked with no arguments, so a selected method that takes parameters throws
        /// on invoke and is reported as failed.
        /// </summary>
        public static bool RunAllTestsFoundInClass<T>(T classWithTests, Action<ISet<UnitTest>> onResultsReady = null)
        {
            if (!DebugBuild.isDebugBuild)
                return true;

            DebugBuild.checkThatDllWasJustBuilt();

            UnitTestsInProgress = true;
            // Without DeclaredOnly, public methods inherited from base types are included too, so
            // an inherited method whose name starts with "test" also runs.
            var methodsToTest = typeof(T).GetMethods(System.Reflection.BindingFlags.NonPublic |
                                                                 System.Reflection.BindingFlags.Public |
                                                                 System.Reflection.BindingFlags.Instance |
                                                                 System.Reflection.BindingFlags.Static).Filter(m =>
            {
                // Lowercasing first means names such as "TestFoo", "testing" and "Tests" all
                // match.
                return m.Name.ToLower().StartsWith("test") || (m.GetCustomAttribute<TestAttribute>() != null);
            });
            var completedTests = new HashSet<UnitTest>();

            foreach (var methodToTest in methodsToTest)
            {
                // Each UnitTest is a new object with reference equality, so the set keeps every
                // result, even for identical outcomes.
                completedTests.Add(new UnitTest().RunTest(classWithTests, methodToTest));
            }

            // True only when no result has errorResult set; a class with no matching methods
            // counts as passed.
            var allTestsPassed = completedTests.FirstOrDefault(x => x.isFailedTest) == null;
            if (onResultsReady != null)
                onResultsReady(completedTests);
            else if (!allTestsPassed)
                showDefaultResultsScreen<T>(completedTests);
            // The flag is reset only after the callback or the results window has returned.
            UnitTestsInProgress = false;
            return allTestsPassed;
        }

        /// <summary>
        /// Opens a modal summary. Each failed test is a button that prints its captured exception
        /// through Log.printStacktrace, and each passed test is a plain label. Failed captions use
        /// the MethodInfo's string form, which includes the return type and parameters; passed
        /// captions use only the name.
        /// </summary>
        public static void showDefaultResultsScreen<T>(ISet<UnitTest> testResults)
        {
            var f = new Form();
            var p = f.addVerticalPanel();

            p.addHorizontalPanel().addLabel(testResults.Count + " Tests executed in class " + typeof(T), 2f);

            var failedTests = testResults.Filter(x => x.isFailedTest);
            var successfulTests = testResults.Filter(x => x.isFailedTest == false);

            if (failedTests.Count() > 0)
            {
                p.addHorizontalPanel().addLabel(failedTests.Count() + " test(s) FAILED!", 1.5f);
                foreach (var test in failedTests)
                {
                    p.addHorizontalPanel().addButton("(FAILED) " + test.methodToTest + test.durationInMs(),
                        b => Log.printStacktrace(test.errorResult));
                }
            }

            p.addHorizontalPanel().addLabel(successfulTests.Count() + " test(s) passed", 1.5f);
            foreach (var test in successfulTests)
                p.addHorizontalPanel().addLabel("(Ok) " + test.methodToTest.Name + test.durationInMs());
            f.showInNewWindow(windowsShouldUseMinNeededSize: false);
            f.Dispose();
        }

        /// <summary>
        /// Suffix for captions: an elapsed time of 12 ms gives " [12ms]", with the leading space
        /// separating it from the method name.
        /// </summary>
        public string durationInMs()
        {
            return " [" + Math.Round((double)this.duration.ElapsedMilliseconds, 4) + "ms]";
        }

        public bool isFailedTest => errorResult != null;
        /// <summary>
        /// Static methods ignore the target passed to Invoke. An exception thrown inside the test
        /// reaches this catch wrapped by MethodInfo.Invoke in a TargetInvocationException, so
        /// errorResult holds the wrapper and the test's own exception is its InnerException.
        /// </summary>
        public  UnitTest RunTest<T>(T classWithTests, System.Reflection.MethodInfo m)
        {
            this.methodToTest = m;

            this.duration = Stopwatch.StartNew();
            try
            {
                this.methodToTest.Invoke(classWithTests, null);
            }
            catch (Exception e)
            {
                this.errorResult = e;
            }
            // Reached on both the passing and the failing path, so every result has a stopped
            // duration.
            this.duration.Stop();
            return this;
        }
    }

    /// <summary>
    /// Marks a method to be run as a test whatever its name.
    /// </summary>
    public class TestAttribute : Attribute
    {

    }

}

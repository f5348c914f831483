/*
 * Decides once, from the current process name, whether the code runs under a known test runner, so
 * that Log can switch its output.
 */
using System.Diagnostics;
using System.Linq;

namespace UnityFramework.Utilities
{
    public static class UnitTestDetector
    {
        static UnitTestDetector()
        {
            string process = Process.GetCurrentProcess().ProcessName;
            // Exact, case-sensitive match; the array is already filled because static field
            // initializers run before the static constructor body.
            IsInUnitTest = KnownTestRunners.Contains(process);
        }

        public static bool IsInUnitTest { get; private set; }

        private static readonly string[] KnownTestRunners =
        {
            "VSTestHost", // MSTest
            "vstest.executionengine", // MSTest
            "vstest.executionengine.x86", // MSTest
            "QTAgent", // Gallio
            "QTAgent32", // Gallio
            "vstest.console", // req. VS2012
            "TE.ProcessHost.Managed", // Unit Test Explorer
            "TE.ProcessHost.Managed.Clr20", // Unit Test Explorer
            "LanlaZa.PerformanceSuite",
            "LanlaZa.PerformanceSuite.vshost",
            "JetBrains.ReSharper.TaskRunner.CLR45", // JetBrains ReShart test runner
        };
    }
}

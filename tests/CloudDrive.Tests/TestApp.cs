using System;
using System.IO;
using Avalonia;
using Avalonia.Headless;
using CloudDrive.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// The client keeps its session, customer and settings in process-wide singletons: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// One application for all tests: a fresh one for each test leaves a moment in which a pool thread that a test left
// running, such as a page's load that posts its result, takes the UI thread from the application being built.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace CloudDrive.Tests
{
    /// <summary>The program's own App on Avalonia's headless platform, with settings in a folder of its own.</summary>
    public static class TestApp
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "clouddrive-tests-" + Guid.NewGuid().ToString("N"));

        public static AppBuilder BuildAvaloniaApp()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            return AppBuilder.Configure<MainUI.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }
}

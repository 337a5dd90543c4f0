using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Headless;
using CloudApi;
using Microsoft.AspNetCore.Builder;
using TeamAnywhere.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace TeamAnywhere.Tests
{
    /// <summary>
    /// The program's own App on Avalonia's headless platform, with its settings in a folder of its
    /// own and its "host" setting (WELLANO_HOST) pointing at the cloud API stand-in on 127.0.0.1.
    /// </summary>
    public static class TestApp
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "teamanywhere-tests-" + Guid.NewGuid().ToString("N"));
        public static WebApplication CloudApi;

        public static AppBuilder BuildAvaloniaApp()
        {
            string configHome = Path.Combine(Root, "config");
            // ApplicationData is only reported when the folder exists.
            Directory.CreateDirectory(configHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            CloudApi = CloudApiServer.Start("http://127.0.0.1:0", Path.Combine(Root, "api"), "demo:demo123", "tfa:secret2:2fa");
            Environment.SetEnvironmentVariable("WELLANO_HOST", CloudApi.Urls.First());
            return AppBuilder.Configure<OBTARIO.SharedUI.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }
}

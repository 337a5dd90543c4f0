using System;
using Avalonia;

namespace TALROROTeamAnywhere
{
    internal static class Program
    {
        // Don't use any Avalonia, third-party APIs or any SynchronizationContext-reliant code before
        // AppMain is called: things aren't initialized yet and stuff might break.
        [STAThread]
        private static void Main(string[] args)
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<OBTARIO.SharedUI.App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
    }
}

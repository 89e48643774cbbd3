using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(RenraTor.Desktop.Tests.AvaloniaTestApp))]
// NetworkStatus is process-wide: a class that takes the Portal offline must not race the others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenraTor.Desktop.Tests;

/// <summary>The program's own App (brand resources and styles) on the headless platform, for [AvaloniaFact] tests.</summary>
public static class AvaloniaTestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

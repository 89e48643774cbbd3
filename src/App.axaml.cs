/*
 * Starts the desktop app: it builds the service container, adds brand resources, styles and the
 * view locator, and then, under the classic desktop lifetime, creates the database, tries to
 * restore a saved session and shows the main window or the login window. Windows swap only through
 * ShowWindow. The login view model's SignedIn opens a new main window, and the main view model's
 * SignedOut opens a new login window. The app stays alive until the window that is current when it
 * closes calls Shutdown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CompiledAvaloniaXaml;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Data;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Views;

namespace RenraTor.Desktop;

public partial class App : Application
{
    /// <summary>
    /// Null until OnFrameworkInitializationCompleted builds it. The window factories use Services!
    /// because they only run after that.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override async void OnFrameworkInitializationCompleted()
    {
        // The provider is built before any style work because every style loader below takes it as
        // an argument.
        Services = ConfigureServices(new ServiceCollection()).BuildServiceProvider();

        // Brand resources first: the common and button styles look their brushes up at once.
        Resources.MergedDictionaries.Add(AppStyleLoader.CreateBrandResources(Services));
        Styles.Add(AppStyleLoader.CreateCommonStyles(Services));
        // Button styles go into the same Styles collection after the common styles, so they come
        // later in the collection.
        XamlStyles.PopulateButtons(Services, Styles);
        DataTemplates.Add(new ViewLocator());

        // Only the classic desktop lifetime gets the database, the session restore and a first
        // window; under any other lifetime all three are skipped.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // With explicit shutdown, closing the replaced window during a swap does not end the
            // app. Only the Closed handlers below call Shutdown, and only for the window that is
            // still MainWindow.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // The SQLite database must exist before any view model that uses RenraTorDbContext is
            // created.
            await DbInitializer.EnsureCreatedAsync(Services);
            // True means AuthState already holds a user, either confirmed by the Portal or taken
            // from the saved session while offline.
            var restored = await Services.GetRequiredService<IAuthService>().TryRestoreSessionAsync();
            ShowWindow(desktop, restored ? CreateMainWindow(desktop) : CreateLoginWindow(desktop));
        }

        base.OnFrameworkInitializationCompleted();
    }

    public static IServiceCollection ConfigureServices(IServiceCollection services)
    {
        services.AddLogging(b => b.AddConsole().SetMinimumLevel(LogLevel.Warning));
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<AppSettings>();
        // TrimEnd plus "/" leaves exactly one trailing slash, so relative paths such as
        // "api/portal/auth/login" are appended to the base path. For example, a base ending in
        // "/portal" or "/portal/" becomes ".../portal/", and the call goes to
        // ".../portal/api/portal/auth/login".
        services.AddSingleton(sp => new PortalApiClient(new HttpClient
        {
            BaseAddress = new Uri(sp.GetRequiredService<AppSettings>().PortalBaseUrl.TrimEnd('/') + "/")
        }));
        // The interface resolves to the same singleton, so the session token that AuthService sets
        // on PortalApiClient is seen by every user of IPortalApi.
        services.AddSingleton<IPortalApi>(sp => sp.GetRequiredService<PortalApiClient>());
        services.AddSingleton<ITokenStore, TokenStore>();
        services.AddSingleton<AuthState>();
        services.AddSingleton<IAuthService, AuthService>();
        services.AddSingleton<ResponseCache>();
        services.AddSingleton<HybridDataService>();
        services.AddSingleton<NotificationBadgeService>();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddDbContext<RenraTorDbContext>(o => o.UseSqlite($"Data Source={DbInitializer.DatabasePath()}"));

        // Transient view models are new on each resolve, so each swap to a new window starts from
        // fresh state, while the singletons above carry over.
        services.AddTransient<LoginViewModel>();
        services.AddTransient<MainWindowViewModel>();
        services.AddTransient<EditTaskViewModel>();
        services.AddTransient<AddCustomerDialogViewModel>();
        services.AddTransient<EditCustomerDialogViewModel>();
        services.AddTransient<AddClientDialogViewModel>();
        // The time clock follows AuthState itself (polling while signed in), so one serves every shell.
        services.AddSingleton<TimeClockWidgetViewModel>();

        // Pages, in the navigation's order.
        services.AddTransient<PageViewModel, DashboardPageViewModel>();
        // Resolving IEnumerable<PageViewModel> yields these in registration order, while a single
        // PageViewModel resolve returns the last one registered.
        services.AddTransient<PageViewModel, TasksPageViewModel>();
        services.AddTransient<PageViewModel, TicketsPageViewModel>();
        services.AddTransient<PageViewModel, ProjectsPageViewModel>();
        services.AddTransient<PageViewModel, TeamPageViewModel>();
        services.AddTransient<PageViewModel, CustomersPageViewModel>();
        services.AddTransient<PageViewModel, NotesPageViewModel>();
        services.AddTransient<PageViewModel, ChatPageViewModel>();
        services.AddTransient<PageViewModel, AiStudioPageViewModel>();
        services.AddTransient<PageViewModel, NotificationsPageViewModel>();
        services.AddTransient<PageViewModel, LogsPageViewModel>();
        services.AddTransient<PageViewModel, SettingsPageViewModel>();
        services.AddTransient<PageViewModel, AdminPageViewModel>();
        return services;
    }

    private static void ShowWindow(IClassicDesktopStyleApplicationLifetime desktop, Window window)
    {
        // The new window becomes MainWindow before the old one closes. When the old window's
        // Closed handler runs, it is no longer MainWindow and does not shut the app down.
        var previous = desktop.MainWindow;
        desktop.MainWindow = window;
        window.Show();
        previous?.Close();
    }

    private static Window CreateLoginWindow(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var vm = Services!.GetRequiredService<LoginViewModel>();
        var window = new LoginView(vm);
        // Each sign-in builds a new main window and a new MainWindowViewModel.
        vm.SignedIn += (_, _) => ShowWindow(desktop, CreateMainWindow(desktop));
        // Only a close of the window that is still current, such as the user closing it, ends the
        // app.
        window.Closed += (_, _) => { if (desktop.MainWindow == window) desktop.Shutdown(); };
        return window;
    }

    private static Window CreateMainWindow(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var vm = Services!.GetRequiredService<MainWindowViewModel>();
        var window = new MainWindow { DataContext = vm };
        // Signing out returns to a fresh login window with a new LoginViewModel.
        vm.SignedOut += (_, _) => ShowWindow(desktop, CreateLoginWindow(desktop));
        window.Closed += (_, _) => { if (desktop.MainWindow == window) desktop.Shutdown(); };
        return window;
    }
}

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PortalServer;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;

namespace RenraTor.Desktop.Tests;

/// <summary>
/// The Portal stand-in, started once per test class on a free loopback port, with helpers that
/// join the program's own client classes to it the way App does.
/// </summary>
public sealed class PortalFixture : IAsyncLifetime
{
    public const string AdminEmail = "admin@renrator.local";
    public const string Password = "Renrator#2026";

    private WebApplication _app = null!;

    public string BaseUrl { get; private set; } = "";

    public PortalSessions Sessions => _app.Services.GetRequiredService<PortalSessions>();

    public PortalStore Store => _app.Services.GetRequiredService<PortalStore>();

    public async Task InitializeAsync()
    {
        _app = PortalServerApp.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        BaseUrl = _app.Urls.First().TrimEnd('/') + "/";
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    public PortalApiClient NewClient() => new(new HttpClient { BaseAddress = new Uri(BaseUrl) });

    /// <summary>A client signed in as the seeded admin, through both sign-in steps.</summary>
    public async Task<(PortalApiClient Api, AuthState State)> SignInAsync(string? sessionFile = null)
    {
        var api = NewClient();
        var state = new AuthState();
        var auth = new AuthService(api, new TokenStore(sessionFile ?? Path.GetTempFileName()), state);
        var first = await auth.LoginAsync(AdminEmail, Password);
        var outcome = await auth.VerifyMfaAsync(first.UserId, Sessions.PeekCode(first.UserId)!, remember: true);
        Assert.True(outcome.Success, outcome.Error);
        return (api, state);
    }
}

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

    /// <summary>
    /// A client on <paramref name="signedIn"/>'s session that runs <paramref name="before"/> ahead of each
    /// request: a test holds an answer back there, or throws as a broken connection would.
    /// </summary>
    public PortalApiClient HookedClient(PortalApiClient signedIn, Func<HttpRequestMessage, Task> before) =>
        new(new HttpClient(new Hook(before)) { BaseAddress = new Uri(BaseUrl) }) { SessionToken = signedIn.SessionToken };

    /// <summary>Throws what HttpClient throws when the Portal cannot be reached.</summary>
    public static Task Unreachable() => throw new HttpRequestException("Connection refused");

    private sealed class Hook(Func<HttpRequestMessage, Task> before) : DelegatingHandler(new HttpClientHandler())
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            await before(request);
            return await base.SendAsync(request, ct);
        }
    }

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

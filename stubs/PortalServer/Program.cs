// Stand-in for the RenraTor Portal WebAPI (an outside server), for running and testing RenraTor Desktop
// without the real portal. It is not the real server: an ASP.NET Core minimal API with in-memory state
// loaded from seed.json (beside the built assembly), real sign-in (password, then a one-time MFA code it
// prints to this console) and create/read/update/delete behaviour for the routes the client calls.
//
//   dotnet run --project stubs/PortalServer                       listens on http://127.0.0.1:5080
//   dotnet run --project stubs/PortalServer -- --urls http://127.0.0.1:5099
//   ASPNETCORE_URLS=http://127.0.0.1:5099 dotnet run --project stubs/PortalServer
//   dotnet run --project stubs/PortalServer -- --seed /path/other-seed.json   (or env RENRATOR_PORTAL_SEED)
//
// Adding routes: put a class implementing IPortalRoutes in Routes/ (see Routes/IPortalRoutes.cs); it is
// found by reflection, so this file needs no edit. Everything under /api/portal needs a signed-in
// Bearer token unless the endpoint is marked .AllowAnonymous(); read the caller with ctx.CurrentUser().

using PortalServer;
using PortalServer.Routes;

var app = PortalServerApp.Build(args);
app.Run();

/// <summary>The entry point, public so that tests can name it (e.g. <c>WebApplicationFactory&lt;Program&gt;</c>).</summary>
public partial class Program { }

namespace PortalServer
{
    /// <summary>
    /// Builds the stand-in server; tests call <see cref="Build"/> and start the app themselves. A class
    /// (not static) so that it can also name this assembly as <c>WebApplicationFactory&lt;PortalServerApp&gt;</c>,
    /// which avoids the clash between the global <c>Program</c> and <c>RenraTor.Desktop.Program</c>.
    /// </summary>
    public sealed class PortalServerApp
    {
        private PortalServerApp() { }

        /// <summary>The address used when neither <c>--urls</c> nor <c>ASPNETCORE_URLS</c> is given.</summary>
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>Environment variable naming another seed file (the <c>--seed</c> argument wins over it).</summary>
        public const string SeedEnvironmentVariable = "RENRATOR_PORTAL_SEED";

        /// <summary>Prefix of every portal route; all of them except anonymous endpoints need a Bearer token.</summary>
        public const string ApiPrefix = "/api/portal";

        /// <summary>
        /// Builds (does not start) the server. <paramref name="args"/> are ordinary ASP.NET Core arguments,
        /// e.g. <c>["--urls", "http://127.0.0.1:0"]</c> for a free loopback port (read the bound address from
        /// <c>app.Urls</c> after <c>StartAsync</c>). <paramref name="seedPath"/> overrides the seed file.
        /// </summary>
        public static WebApplication Build(string[] args, string? seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);

            if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);

            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var seed = ResolveSeedPath(seedPath, builder.Configuration["seed"], builder.Environment.ContentRootPath);
            builder.Services.AddSingleton(_ => PortalStore.Load(seed));
            builder.Services.AddSingleton<PortalSessions>();

            var app = builder.Build();

            // Load the seed now, so a broken seed file fails at start rather than on the first request.
            var store = app.Services.GetRequiredService<PortalStore>();
            app.Logger.LogInformation("Portal stand-in seeded from {Seed} ({Collections}).",
                store.SeedPath, string.Join(", ", store.CollectionNames.Select(n => $"{n}: {store[n].Count}")));

            app.UsePortalSessions();

            app.MapGet("/", () => Results.Text("RenraTor Portal WebAPI stand-in\n")).AllowAnonymous();

            var api = app.MapGroup(ApiPrefix);
            foreach (var area in DiscoverRouteAreas())
                area.Map(api);

            // Unknown portal routes answer 404 with a hint, and say so on the console, so a missing
            // stand-in route is easy to spot while running the client.
            app.MapFallback(ApiPrefix + "/{**path}", (HttpContext ctx) =>
            {
                Console.WriteLine($"No stand-in route for {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
                Console.Out.Flush();
                return ApiResults.Error(StatusCodes.Status404NotFound,
                    $"The Portal stand-in has no route for {ctx.Request.Method} {ctx.Request.Path}.");
            });

            return app;
        }

        /// <summary>Every non-abstract <see cref="IPortalRoutes"/> in this assembly, in type-name order.</summary>
        private static IEnumerable<IPortalRoutes> DiscoverRouteAreas() =>
            typeof(PortalServerApp).Assembly.GetTypes()
                .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(IPortalRoutes).IsAssignableFrom(t))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .Select(t => (IPortalRoutes)Activator.CreateInstance(t)!);

        private static string ResolveSeedPath(string? explicitPath, string? argumentPath, string contentRoot)
        {
            foreach (var candidate in new[] { explicitPath, argumentPath, Environment.GetEnvironmentVariable(SeedEnvironmentVariable) })
            {
                if (string.IsNullOrWhiteSpace(candidate)) continue;
                if (!File.Exists(candidate)) throw new FileNotFoundException($"Seed file not found: {candidate}", candidate);
                return candidate;
            }

            foreach (var dir in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(PortalServerApp).Assembly.Location), contentRoot })
            {
                if (string.IsNullOrEmpty(dir)) continue;
                var path = Path.Combine(dir, "seed.json");
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException("seed.json was not found beside the Portal stand-in.");
        }
    }
}

/*
 * Brings the local SQLite database to a usable schema at startup and supplies its file path.
 * EnsureCreatedAsync gets the context from a new scope. It applies pending migrations if there are
 * any. Otherwise it creates the schema from the model, but only when no connection can be made.
 * DatabasePath is also used by the design-time factory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RenraTor.Desktop.Data;

public static class DbInitializer
{
    /// <summary>
    /// Ensures the SQLite file and schema exist. Runs EF Core migrations when shipped;
    /// otherwise falls back to the model once so the shell can run without a migrations folder yet.
    /// </summary>
    public static async Task EnsureCreatedAsync(IServiceProvider services, CancellationToken ct = default)
    {
        // The async scope disposes the scoped context and logger when the method exits, including
        // on the early return after migrating.
        await using var scope = services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<RenraTorDbContext>();
        var log = scope.ServiceProvider.GetRequiredService<ILogger<RenraTorDbContext>>();
        try
        {
            var pending = await db.Database.GetPendingMigrationsAsync(ct);
            // When any migration is pending, MigrateAsync applies it and the method returns, so
            // the EnsureCreated branch never runs in the same call.
            if (pending.Any())
            {
                log.LogInformation("Applying pending EF Core migrations...");
                await db.Database.MigrateAsync(ct);
                return;
            }

            bool canConnect = await db.Database.CanConnectAsync(ct);
            if (!canConnect)
            {
                log.LogInformation("No migrations present yet; creating schema via EnsureCreated.");
                await db.Database.EnsureCreatedAsync(ct);
            }
        }
        catch (Exception ex)
        {
            // The error is logged, then rethrown with throw so the stack trace is kept and the
            // caller still fails.
            log.LogError(ex, "Database initialization failed.");
            throw;
        }
    }

    public static string DatabasePath()
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "RenraTor",
            "Desktop");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, "renrator-desktop.db");
    }
}

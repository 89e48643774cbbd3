// Stand-in for the RenraTor Portal WebAPI: the desktop release feed and the release file.
//
//   GET /api/portal/desktop/release/latest             -> 200 {"version","downloadUrl"} (highest version in "releases"); 404 when none
//   GET /api/portal/desktop/release/file/{fileName}    -> 200 the file from releases/ beside the assembly; 404
//
// Both are anonymous. The release file is a small text file standing in for the installer.

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The release feed read by the desktop's update check.</summary>
public sealed class ReleaseRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/desktop/release/latest", (PortalStore store) =>
        {
            var latest = store["releases"].All()
                .Where(r => Version.TryParse(r.GetString("version"), out _))
                .MaxBy(r => Version.Parse(r.GetString("version")!));
            if (latest is null) return ApiResults.NotFound("No release published.");
            return Results.Json(new JsonObject
            {
                ["version"] = latest.GetString("version"),
                ["downloadUrl"] = "api/portal/desktop/release/file/" + Uri.EscapeDataString(latest.GetString("fileName") ?? ""),
            });
        }).AllowAnonymous();

        api.MapGet("/desktop/release/file/{fileName}", (string fileName) =>
        {
            var path = Path.Combine(AppContext.BaseDirectory, "releases", Path.GetFileName(fileName));
            return File.Exists(path)
                ? Results.File(path, "application/octet-stream", Path.GetFileName(path))
                : ApiResults.NotFound("No such release file.");
        }).AllowAnonymous();
    }
}

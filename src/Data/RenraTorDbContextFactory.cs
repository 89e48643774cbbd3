/*
 * Lets EF Core design-time tools build a context without the app host. It points SQLite at the
 * file from DatabasePath, which also creates that file's folder; command-line args are ignored.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace RenraTor.Desktop.Data;

public sealed class RenraTorDbContextFactory : IDesignTimeDbContextFactory<RenraTorDbContext>
{
    public RenraTorDbContext CreateDbContext(string[] args)
    {
        var path = DbInitializer.DatabasePath();
        var options = new DbContextOptionsBuilder<RenraTorDbContext>()
            .UseSqlite($"Data Source={path}")
            .Options;
        return new RenraTorDbContext(options);
    }
}

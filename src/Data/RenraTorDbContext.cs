/*
 * Defines the EF Core model for the local database: eight entity sets, each with a primary key
 * and, for several, secondary indexes declared in OnModelCreating.
 */
using Microsoft.EntityFrameworkCore;
using RenraTor.Desktop.Data.Entities;

namespace RenraTor.Desktop.Data;

public sealed class RenraTorDbContext : DbContext
{
    public RenraTorDbContext(DbContextOptions<RenraTorDbContext> options) : base(options) { }

    public DbSet<UserEntity> Users => Set<UserEntity>();
    public DbSet<PlatformAccountEntity> PlatformAccounts => Set<PlatformAccountEntity>();
    public DbSet<TaskEntity> Tasks => Set<TaskEntity>();
    public DbSet<ProjectEntity> Projects => Set<ProjectEntity>();
    public DbSet<ClientEntity> Clients => Set<ClientEntity>();
    public DbSet<CompanyEntity> Companies => Set<CompanyEntity>();
    public DbSet<CommentEntity> Comments => Set<CommentEntity>();
    public DbSet<MutationQueueItem> MutationQueue => Set<MutationQueueItem>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        b.Entity<UserEntity>().HasKey(x => x.IntUserID);

        b.Entity<PlatformAccountEntity>().HasKey(x => x.AccountId);

        b.Entity<TaskEntity>().HasKey(x => x.TaskId);
        // These non-unique indexes speed lookups of tasks by GroupId and by Status without
        // constraining duplicates.
        b.Entity<TaskEntity>().HasIndex(x => x.GroupId);
        b.Entity<TaskEntity>().HasIndex(x => x.Status);

        b.Entity<ProjectEntity>().HasKey(x => x.IntGroupId);
        b.Entity<ProjectEntity>().HasIndex(x => x.PlatformAccountId);

        // Clients use a composite key, so the same IntClientID may repeat under different
        // IntCompanyID values, but each pair is unique.
        b.Entity<ClientEntity>().HasKey(x => new { x.IntCompanyID, x.IntClientID });

        b.Entity<CompanyEntity>().HasKey(x => x.IntCompanyID);
        b.Entity<CompanyEntity>().HasIndex(x => x.PlatformAccountId);

        b.Entity<CommentEntity>().HasKey(x => x.CommentId);
        b.Entity<CommentEntity>().HasIndex(x => x.TaskId);

        b.Entity<MutationQueueItem>().HasKey(x => x.Id);
        // Indexing CreatedAt lets queued mutations be read in creation order without a full table
        // scan.
        b.Entity<MutationQueueItem>().HasIndex(x => x.CreatedAt);

        base.OnModelCreating(b);
    }
}

/*
 * Records, for Entity Framework Core, the model the database schema currently matches: eight
 * entity types mapped to tables, with each column's store type, keys and indexes. EF Core compares
 * this recorded model with the live model of RenraTorDbContext when a new migration is added, so
 * edits here change what later migrations contain rather than the database itself. Bools, ints and
 * longs map to INTEGER; strings, Guids and all date types map to TEXT. No relationships or foreign
 * keys are declared, so id columns such as TaskId or PlatformAccountId link tables only by value
 * and the store checks none of them.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace RenraTor.Desktop.Data.Migrations
{
    /// <summary>
    /// Binds this snapshot to RenraTorDbContext; EF Core finds the snapshot for a context through
    /// this attribute, so it must keep naming that context type.
    /// </summary>
    [DbContext(typeof(RenraTorDbContext))]
    internal class RenraTorDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities and properties are named here by strings, so they must stay in step with the
        /// entity classes' names and namespace for the model comparison to line up.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Stores the EF Core version the snapshot was written with as a model annotation; it
            // adds no table or column.
            modelBuilder.HasAnnotation("ProductVersion", "9.0.0");

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.ClientEntity", b =>
            {
                // IntCompanyID comes first because it is the leading part of the composite key
                // declared below.
                b.Property<int>("IntCompanyID").HasColumnType("INTEGER");
                b.Property<int>("IntClientID").HasColumnType("INTEGER");
                // Bools are held as INTEGER 0 or 1.
                b.Property<bool>("BitMobileOptIn").HasColumnType("INTEGER");
                b.Property<int>("IntCountryID").HasColumnType("INTEGER");
                b.Property<int>("IntGender").HasColumnType("INTEGER");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                // String columns without IsRequired are nullable; with nullable annotations
                // disabled, the string type alone says nothing about nullability here.
                b.Property<string>("StrAddress").HasColumnType("TEXT");
                b.Property<string>("StrCity").HasColumnType("TEXT");
                b.Property<string>("StrEmail").HasColumnType("TEXT");
                b.Property<string>("StrFirstName").HasColumnType("TEXT");
                b.Property<string>("StrLastName").HasColumnType("TEXT");
                b.Property<string>("StrState").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");

                // Composite key: a client row is identified by company and client id together, so
                // one IntClientID may appear under several companies. Neither part has
                // ValueGeneratedOnAdd, so both must be set before saving. The [Key] attribute on
                // ClientEntity names only IntClientID; this composite key is what the table uses.
                b.HasKey("IntCompanyID", "IntClientID");

                b.ToTable("Clients");
            });

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.CommentEntity", b =>
            {
                // With ValueGeneratedOnAdd on a Guid key, EF Core assigns a new Guid when
                // CommentId is left at Guid.Empty and keeps any value the caller set.
                b.Property<Guid>("CommentId").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<string>("AttachmentFile").HasColumnType("TEXT");
                b.Property<string>("AttachmentUrl").HasColumnType("TEXT");
                b.Property<string>("Comment").HasColumnType("TEXT");
                b.Property<DateTimeOffset>("CommentDate").HasColumnType("TEXT");
                b.Property<string>("Creator").HasColumnType("TEXT");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");
                b.Property<long>("TaskId").HasColumnType("INTEGER");
                b.Property<int>("UserId").HasColumnType("INTEGER");

                b.HasKey("CommentId");

                // Non-unique index, so one task can have many comments and reading a task's
                // comments need not scan the table.
                b.HasIndex("TaskId");

                b.ToTable("Comments");
            });

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.CompanyEntity", b =>
            {
                // Generated on add: an IntCompanyID left at 0 lets the store assign the next
                // integer, while a nonzero value is inserted as given.
                b.Property<int>("IntCompanyID").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<DateTime>("DtmLastUpdated").HasColumnType("TEXT");
                b.Property<int>("IntClients").HasColumnType("INTEGER");
                b.Property<int>("IntUserID").HasColumnType("INTEGER");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                b.Property<long>("PlatformAccountId").HasColumnType("INTEGER");
                b.Property<string>("StrCompanyName").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");

                b.HasKey("IntCompanyID");

                // Non-unique index for finding the companies of one account id.
                b.HasIndex("PlatformAccountId");

                b.ToTable("Companies");
            });

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.MutationQueueItem", b =>
            {
                b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<int>("AttemptCount").HasColumnType("INTEGER");
                // Body, EntityIdKey, EntityType and Operation are the only NOT NULL string columns
                // in this model, matching the required members of MutationQueueItem; saving an
                // item with any of them null fails.
                b.Property<string>("Body").IsRequired().HasColumnType("TEXT");
                b.Property<DateTimeOffset>("CreatedAt").HasColumnType("TEXT");
                b.Property<string>("EntityIdKey").IsRequired().HasColumnType("TEXT");
                b.Property<string>("EntityType").IsRequired().HasColumnType("TEXT");
                // Nullable; NULL means no attempt time has been set yet, and LastError is likewise
                // nullable.
                b.Property<DateTimeOffset?>("LastAttemptAt").HasColumnType("TEXT");
                b.Property<string>("LastError").HasColumnType("TEXT");
                b.Property<string>("Operation").IsRequired().HasColumnType("TEXT");

                b.HasKey("Id");

                // Index on CreatedAt lets the queue be read in creation order without a full table
                // scan.
                b.HasIndex("CreatedAt");

                b.ToTable("MutationQueue");
            });

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.PlatformAccountEntity", b =>
            {
                // Generated on add, so an AccountId left at 0 is assigned by the store.
                b.Property<long>("AccountId").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("CreateDate").HasColumnType("TEXT");
                b.Property<int>("CreatorId").HasColumnType("INTEGER");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                b.Property<string>("Name").HasColumnType("TEXT");
                b.Property<int>("OwnerId").HasColumnType("INTEGER");
                b.Property<string>("PlanType").HasColumnType("TEXT");
                b.Property<int>("Seats").HasColumnType("INTEGER");
                b.Property<string>("Status").HasColumnType("TEXT");
                b.Property<string>("StripeCustomerId").HasColumnType("TEXT");
                b.Property<string>("StripeSubscriptionId").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");

                b.HasKey("AccountId");

                // Only the key is indexed for PlatformAccounts.
                b.ToTable("PlatformAccounts");
            });

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.ProjectEntity", b =>
            {
                // Generated on add like the other single integer keys; a nonzero IntGroupId is
                // inserted as given.
                b.Property<int>("IntGroupId").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<int>("AccountId").HasColumnType("INTEGER");
                // CompleteDate and TargetDate are nullable DateTime columns while CreateDate is a
                // non-null DateTimeOffset, so one project row mixes offset-aware and plain times.
                b.Property<DateTime?>("CompleteDate").HasColumnType("TEXT");
                b.Property<DateTimeOffset>("CreateDate").HasColumnType("TEXT");
                b.Property<int>("IntCompanyId").HasColumnType("INTEGER");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                b.Property<int>("Percentage").HasColumnType("INTEGER");
                b.Property<long>("PlatformAccountId").HasColumnType("INTEGER");
                b.Property<string>("Status").HasColumnType("TEXT");
                b.Property<string>("StrGroupDescription").HasColumnType("TEXT");
                b.Property<string>("StrGroupName").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");
                b.Property<DateTime?>("TargetDate").HasColumnType("TEXT");
                b.Property<int>("TotalTasks").HasColumnType("INTEGER");
                b.Property<int>("TotalTasksCompleted").HasColumnType("INTEGER");
                b.Property<int>("TotalTasksOpen").HasColumnType("INTEGER");

                b.HasKey("IntGroupId");

                // Non-unique index for finding the projects of one account id.
                b.HasIndex("PlatformAccountId");

                b.ToTable("Projects");
            });

            // The Tasks table's long TaskId key has the same type as the TaskId column on
            // Comments.
            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.TaskEntity", b =>
            {
                b.Property<long>("TaskId").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                // CompleteDate is a nullable DateTimeOffset, CreationDate a plain DateTime, and
                // Start and End non-null DateTimeOffset values, so a task always stores both a
                // start and an end.
                b.Property<DateTimeOffset?>("CompleteDate").HasColumnType("TEXT");
                b.Property<DateTime>("CreationDate").HasColumnType("TEXT");
                b.Property<string>("Creator").HasColumnType("TEXT");
                b.Property<int>("CreatorId").HasColumnType("INTEGER");
                b.Property<string>("Description").HasColumnType("TEXT");
                b.Property<DateTimeOffset>("End").HasColumnType("TEXT");
                // GroupId has no foreign key, so the store checks no value written to it.
                b.Property<int>("GroupId").HasColumnType("INTEGER");
                b.Property<bool>("IsBillable").HasColumnType("INTEGER");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                // MilestoneId is the only nullable integer column in the model; a task without one
                // stores NULL.
                b.Property<long?>("MilestoneId").HasColumnType("INTEGER");
                b.Property<int>("Percentage").HasColumnType("INTEGER");
                b.Property<bool>("Pinned").HasColumnType("INTEGER");
                b.Property<string>("Priority").HasColumnType("TEXT");
                b.Property<DateTimeOffset>("Start").HasColumnType("TEXT");
                b.Property<string>("Status").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");
                b.Property<string>("Task").HasColumnType("TEXT");

                b.HasKey("TaskId");

                // GroupId and Status get two separate single-column indexes rather than one
                // combined index, supporting lookups by group and filtering by status.
                b.HasIndex("GroupId");

                b.HasIndex("Status");

                b.ToTable("Tasks");
            });

            modelBuilder.Entity("RenraTor.Desktop.Data.Entities.UserEntity", b =>
            {
                // Generated on add, so an IntUserID left at 0 is assigned by the store.
                b.Property<int>("IntUserID").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<bool>("BellezaPro").HasColumnType("INTEGER");
                b.Property<int>("IntCompanyID").HasColumnType("INTEGER");
                b.Property<int>("IntRole").HasColumnType("INTEGER");
                b.Property<int>("IntUserType").HasColumnType("INTEGER");
                b.Property<bool>("IsDeletedLocally").HasColumnType("INTEGER");
                b.Property<bool>("IsPendingSync").HasColumnType("INTEGER");
                b.Property<DateTimeOffset>("LocalUpdatedAtUtc").HasColumnType("TEXT");
                b.Property<string>("PlanType").HasColumnType("TEXT");
                b.Property<long>("PlatformAccountId").HasColumnType("INTEGER");
                b.Property<string>("Role").HasColumnType("TEXT");
                b.Property<string>("StrAddress").HasColumnType("TEXT");
                b.Property<string>("StrCity").HasColumnType("TEXT");
                b.Property<string>("StrEmail").HasColumnType("TEXT");
                b.Property<string>("StrFirstName").HasColumnType("TEXT");
                b.Property<string>("StrLastName").HasColumnType("TEXT");
                b.Property<string>("StrMobilePhone").HasColumnType("TEXT");
                b.Property<string>("StrState").HasColumnType("TEXT");
                b.Property<string>("StrZip").HasColumnType("TEXT");
                b.Property<long>("SyncVersion").HasColumnType("INTEGER");

                b.HasKey("IntUserID");

                // Users has no index on PlatformAccountId or IntCompanyID, so lookups by either
                // column scan the table.
                b.ToTable("Users");
            });
        }
    }
}

/*
 * Defines an Entity Framework Core migration whose Up step creates the Clients table, declaring
 * each column's storage type, its nullability and a composite primary key.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenraTor.Desktop.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialClients : Migration
    {
        /// <summary>
        /// Runs when the migration is applied; it creates the table only and inserts no rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // BlnActive is a bool stored as INTEGER. It, IntBillingMethod and IntServiceRuleType
            // are not nullable and have no default, so each row must supply them, while the name,
            // contact and billing text columns accept null.
            migrationBuilder.CreateTable(
                name: "Clients",
                columns: table => new
                {
                    IntCompanyID = table.Column<int>(type: "INTEGER", nullable: false),
                    IntClientID = table.Column<int>(type: "INTEGER", nullable: false),
                    StrName = table.Column<string>(type: "TEXT", nullable: true),
                    IntBaseRateHourly = table.Column<int>(type: "INTEGER", nullable: true),
                    StrContactName = table.Column<string>(type: "TEXT", nullable: true),
                    StrContactEmail = table.Column<string>(type: "TEXT", nullable: true),
                    StrContactPhone = table.Column<string>(type: "TEXT", nullable: true),
                    StrBillingAddress = table.Column<string>(type: "TEXT", nullable: true),
                    StrTaxID = table.Column<string>(type: "TEXT", nullable: true),
                    BlnActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IntClientType = table.Column<int>(type: "INTEGER", nullable: true),
                    InternalClientId = table.Column<int>(type: "INTEGER", nullable: true),
                    IntBillingMethod = table.Column<int>(type: "INTEGER", nullable: false),
                    IntServiceRuleType = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key spans company and client IDs, so one IntClientID may repeat under
                    // different companies but each pair must be unique.
                    table.PrimaryKey("PK_Clients", x => new { x.IntCompanyID, x.IntClientID });
                });
        }
    }
}

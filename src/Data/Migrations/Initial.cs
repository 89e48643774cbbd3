/*
 * Adds nine single-column indexes to tables that must already exist, since this migration creates
 * no tables. Up creates each index by name, table and column. Down drops the same nine by name and
 * table, so rolling back leaves the tables without these indexes. Each index is independent of the
 * others, so the order of the calls within Up or Down carries no dependency.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenraTor.Desktop.Data.Migrations
{
    /// <inheritdoc />
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::RenraTor.Desktop.Data.RenraTorDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20260513141647_Initial")]
    public partial class Initial : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // No unique flag is passed, so every index here allows duplicate values. A missing
            // table or column makes the statement fail when the migration is applied.
            migrationBuilder.CreateIndex(
                name: "idx_conversations_updated",
                table: "conversations",
                column: "updated_at");

            migrationBuilder.CreateIndex(
                name: "idx_timeblocks_date",
                table: "timeblocks",
                column: "date");

            migrationBuilder.CreateIndex(
                name: "idx_notes_updated",
                table: "notes",
                column: "updated_at");

            migrationBuilder.CreateIndex(
                name: "idx_chatsessions_updated",
                table: "chat_sessions",
                column: "updated_at");

            // This table gets two separate indexes, one on each of its two columns. A filter on
            // either column alone can then use its own index.
            migrationBuilder.CreateIndex(
                name: "idx_attachments_message",
                table: "voice_memo_attachments",
                column: "message_id");

            migrationBuilder.CreateIndex(
                name: "idx_attachments_voicememo",
                table: "voice_memo_attachments",
                column: "voice_memo_id");

            migrationBuilder.CreateIndex(
                name: "idx_voicememos_created",
                table: "voice_memos",
                column: "created_at");

            migrationBuilder.CreateIndex(
                name: "idx_notebases_agent",
                table: "notebases",
                column: "agent_id");

            migrationBuilder.CreateIndex(
                name: "idx_notebooks_notebase",
                table: "notebooks",
                column: "notebase_id");
        }

        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Each drop names the index and its table exactly as Up created them. A name that
            // differs from the one in Up makes the drop fail on rollback.
            migrationBuilder.DropIndex(
                name: "idx_conversations_updated",
                table: "conversations");

            migrationBuilder.DropIndex(
                name: "idx_timeblocks_date",
                table: "timeblocks");

            migrationBuilder.DropIndex(
                name: "idx_notes_updated",
                table: "notes");

            migrationBuilder.DropIndex(
                name: "idx_chatsessions_updated",
                table: "chat_sessions");

            migrationBuilder.DropIndex(
                name: "idx_attachments_message",
                table: "voice_memo_attachments");

            migrationBuilder.DropIndex(
                name: "idx_attachments_voicememo",
                table: "voice_memo_attachments");

            migrationBuilder.DropIndex(
                name: "idx_voicememos_created",
                table: "voice_memos");

            migrationBuilder.DropIndex(
                name: "idx_notebases_agent",
                table: "notebases");

            // This last drop pairs with the last create in Up. An index added to Up needs a
            // matching drop here, or it stays after rollback.
            migrationBuilder.DropIndex(
                name: "idx_notebooks_notebase",
                table: "notebooks");
        }
    }
}

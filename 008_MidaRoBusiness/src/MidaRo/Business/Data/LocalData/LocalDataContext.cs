/*
 * Opens an Entity Framework Core context on a SQLite file in the storage folder and creates the
 * file and schema when needed. The constructor sets the path and then, under a lock shared by all
 * instances, calls EnsureCreated only when that path differs from the last one created or the file
 * is gone.
 */
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Common;

namespace MidaRo.Business.Data.LocalData
{
    /// <summary>
    /// The local SQLite database, LocalData.db in the data folder; the file and its tables are
    /// created on first use.
    /// </summary>
    public partial class LocalDataContext : DbContext
    {
        private const string FileName = "LocalData.db";

        private static readonly object createLock = new object();
        /// <summary>
        /// Last path whose schema was created; shared by all contexts so later ones skip
        /// EnsureCreated.
        /// </summary>
        private static string createdPath;

        private readonly string databasePath;

        public LocalDataContext()
        {
            // Must be set before Database is touched, since OnConfiguring reads it.
            this.databasePath = Path.Combine(StorageManager.BaseStoragePath, FileName);
            lock (createLock)
            {
                if (createdPath != this.databasePath || !File.Exists(this.databasePath))
                {
                    this.Database.EnsureCreated();
                    // Set only after EnsureCreated succeeds, so a failure makes the next context
                    // try again.
                    createdPath = this.databasePath;
                }
            }
        }

        public DbSet<DataLog> DataLogs { get; set; }

        public DbSet<DataLogEntry> DataLogEntries { get; set; }

        public DbSet<LocalTune> LocalTunes { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var connection = new SqliteConnectionStringBuilder { DataSource = this.databasePath };
            optionsBuilder.UseSqlite(connection.ToString());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A log's entries go with it.
            modelBuilder.Entity<DataLogEntry>()
                .HasOne<DataLog>()
                .WithMany()
                .HasForeignKey(e => e.DataLogID)
                .OnDelete(DeleteBehavior.Cascade);
            // Serves reads of one log's entries ordered by Time.
            modelBuilder.Entity<DataLogEntry>().HasIndex(e => new { e.DataLogID, e.Time });
        }
    }
}

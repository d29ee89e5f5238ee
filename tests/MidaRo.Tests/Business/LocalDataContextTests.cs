using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Data.LocalData;
using Xunit;

namespace MidaRo.Tests.Business
{
    // Shares the test data folder's database with the vehicle tests, so never runs beside them.
    [Collection("Device environment")]
    public class LocalDataContextTests
    {
        [Fact]
        public void TheDatabaseFileIsCreatedOnFirstUseAndKeepsLogs()
        {
            string databasePath = Path.Combine(TestDataFolder.Use(), "LocalData.db");
            File.Delete(databasePath);

            int logId;
            using (var context = new LocalDataContext())
            {
                Assert.True(File.Exists(databasePath));
                var log = new DataLog { Name = "Pull", CreatedOn = DateTime.Now, Platform = "MR1", VIN = "1HGCM82633A004352" };
                log.DataLogPIDs.Add(new DataLogPID { Offset = 0x0C });
                context.DataLogs.Add(log);
                context.SaveChanges();
                logId = log.ID;
                context.DataLogEntries.Add(new DataLogEntry { DataLogID = logId, Time = 0.5, Offset = 0x0C, Value = 3000 });
                context.DataLogEntries.Add(new DataLogEntry { DataLogID = logId, Time = 0.0, Offset = 0x0C, Value = 2500 });
                context.SaveChanges();
            }

            DataLog stored;
            using (var context = new LocalDataContext())
            {
                stored = context.DataLogs.Include(d => d.DataLogPIDs).AsNoTracking().Single(d => d.ID == logId);
                Assert.Equal(new[] { 0x0C }, stored.DataLogPIDs.Select(p => p.Offset));
                Assert.Equal(new[] { 2500.0, 3000.0 }, context.DataLogEntries.Where(e => e.DataLogID == logId).OrderBy(e => e.Time).Select(e => e.Value));
            }

            // Deleting a detached log, as the log viewer does, takes its entries with it.
            using (var context = new LocalDataContext())
            {
                context.DataLogs.RemoveRange(new[] { stored });
                context.SaveChanges();
                Assert.Empty(context.DataLogEntries.Where(e => e.DataLogID == logId));
            }
        }
    }
}

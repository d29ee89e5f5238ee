using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MidaRo.Business.Common;
using Xunit;

namespace MidaRo.Tests.Business
{
    public class StorageManagerTests
    {
        [Fact]
        public void InvalidFileNameCharactersBecomeUnderscores()
        {
            Assert.Equal("a_b_c_d_e_f_g_h_i_j_k", StorageManager.MakeValidFilename("a<b>c:d/e\\f|g?h*i\"j\tk"));
            Assert.Equal("Log 2026-12-14 08.15", StorageManager.MakeValidFilename("Log 2026-12-14 08.15"));
        }

        [Fact]
        public void ExportHelpersMakeUniqueNamesAndArchives()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            StorageManager.EnsureDirectoryExists(directory);
            string first = Path.Combine(directory, "log.xml");
            Assert.Equal(first, StorageManager.MakeUnique(first));
            File.WriteAllText(first, "<log />");
            string second = StorageManager.MakeUnique(first);
            Assert.Equal(Path.Combine(directory, "log (1).xml"), second);
            File.WriteAllText(second, "<log2 />");

            string archive = Path.Combine(directory, "logs.zip");
            File.WriteAllText(archive, "an older file");
            StorageManager.CreateArchive(new[] { first, second }, archive);

            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                Assert.Equal(new[] { "log (1).xml", "log.xml" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            }

            Assert.True(StorageManager.TryDeleteDirectory(directory));
            Assert.False(Directory.Exists(directory));
            Assert.False(StorageManager.TryDeleteDirectory(directory));
        }
    }
}

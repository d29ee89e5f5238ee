using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MidaRo.Business.Common;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.TuneDB;
using MidaRo.Business.Data.Updates;
using MidaRo.Business.Translation;
using MidaRo.Tests.Business;
using Xunit;

namespace MidaRo.Tests.OnlineServices
{
    // Uses the local database of the test data folder and the services' one address, so never
    // runs beside the other database tests.
    [Collection("Device environment")]
    public class OnlineServicesTests
    {
        /// <summary>
        /// Writes a tune file with the values inserted unescaped, so they must be plain text
        /// without XML markup characters.
        /// </summary>
        private static void WriteTune(OnlineServicesStandIn standIn, string file, string name, string description, string platform, string version)
        {
            File.WriteAllText(Path.Combine(standIn.TunesFolder, file),
                "<Tune><Name>" + name + "</Name><Description>" + description + "</Description><Author>Tester</Author><Platform>" + platform + "</Platform><Version>" + version + "</Version></Tune>");
        }

        [Fact]
        public async Task ASearchListsTheMatchingTunesAndADownloadIsStoredInTheLocalDatabase()
        {
            TestDataFolder.Use();
            using (var standIn = new OnlineServicesStandIn())
            {
                WriteTune(standIn, "1.xml", "Stage 1 boost", "More boost, E85 safe", "MR1", "1.5");
                WriteTune(standIn, "2.xml", "Economy", "Lean cruise", "MR1", "2");
                WriteTune(standIn, "3.xml", "Stage 2", "Boost for the stage 2 turbo", "MR2", "1");
                WriteTune(standIn, "4.xml", "Hillclimb", "Stage boost, no speed limiter", "MR1", "3");

                // Every keyword must be found (in the name or the description), on that platform only.
                var found = (await TuneDBManager.FindTunesAsync("MR1", "stage BOOST")).ToArray();
                // "stage BOOST" matches regardless of case. "Economy" lacks both words, "Stage 2"
                // is on MR2, and "Hillclimb" matches through its description. Results keep file
                // order, and the Version text parses as a decimal.
                Assert.Equal(new[] { "Stage 1 boost", "Hillclimb" }, found.Select(t => t.Name));
                Assert.Equal(new[] { 1.5m, 3m }, found.Select(t => t.Version));
                Assert.All(found, t => Assert.Equal("MR1", t.Platform));
                // A null search text lists every MR1 tune; an unknown platform gives an empty
                // result.
                Assert.Equal(new[] { "Stage 1 boost", "Economy", "Hillclimb" }, (await TuneDBManager.FindTunesAsync("MR1", null)).Select(t => t.Name));
                Assert.Empty(await TuneDBManager.FindTunesAsync("MR3", ""));

                // As EasyFlashTuneViewModel.Download stores it.
                byte[] data = await TuneDBManager.DownloadTuneAsync(found[1].Id);
                Assert.Equal(File.ReadAllBytes(Path.Combine(standIn.TunesFolder, "4.xml")), data);
                int id;
                using (var context = new LocalDataContext())
                {
                    // LocalTune takes its name, description and platform from the tune's XML; a
                    // second context then checks that they were stored with the raw bytes.
                    var tune = new LocalTune(data);
                    context.LocalTunes.Add(tune);
                    context.SaveChanges();
                    id = tune.ID;
                }
                using (var context = new LocalDataContext())
                {
                    LocalTune stored = context.LocalTunes.Single(t => t.ID == id);
                    Assert.Equal(new[] { "Hillclimb", "Stage boost, no speed limiter", "MR1" }, new[] { stored.Name, stored.Description, stored.Platform });
                    Assert.Equal(data, stored.TuneData);
                }
            }
        }

        [Fact]
        public async Task AnUpdateNewerThanTheRunningVersionIsOfferedAndDownloadsWithProgressTo100Percent()
        {
            Version running = UpdateManager.RunningVersion;
            using (var standIn = new OnlineServicesStandIn())
            {
                // Raising the revision by one gives the smallest newer version; 300000 bytes are
                // enough for several progress reports.
                byte[] data = standIn.PublishUpdate(new Version(running.Major, running.Minor, running.Build, running.Revision + 1), 300000);
                Update update = await UpdateManager.CheckAsync();
                Assert.NotNull(update);
                Assert.Equal(new DateTime(2026, 11, 30), update.ReleaseDate);
                Assert.Equal("MidaRoSetup.exe", update.FileName);
                Assert.Equal(300000, update.FileSize);
                Assert.True(update.IsCritical);
                Assert.Equal("Faster flashing", update.ReleaseNotes);

                string path = Path.Combine(standIn.Folder, "download.tmp");
                var reports = new List<Tuple<long?, long>>();
                // Each report carries the total size and the bytes done so far, and the last one
                // must reach 300000.
                await UpdateManager.DownloadAsync((size, done) => reports.Add(Tuple.Create(size, done)), path, CancellationToken.None);
                Assert.Equal(data, File.ReadAllBytes(path));
                Assert.All(reports, r => Assert.Equal(300000L, r.Item1));
                Assert.Equal(300000L, reports.Last().Item2);
                Assert.True(reports.Count > 2);

                // The same version as the running one is not offered.
                standIn.PublishUpdate(running, 1000);
                Assert.Null(await UpdateManager.CheckAsync());
            }
        }

        [Fact]
        public async Task ACancelledUpdateDownloadLeavesNoFile()
        {
            Version running = UpdateManager.RunningVersion;
            using (var standIn = new OnlineServicesStandIn())
            {
                // A major version ahead and 2000000 bytes, so the download is still running when
                // the first report cancels it.
                standIn.PublishUpdate(new Version(running.Major + 1, 0), 2000000);
                Assert.NotNull(await UpdateManager.CheckAsync());
                string path = Path.Combine(standIn.Folder, "download.tmp");
                using (var cancellation = new CancellationTokenSource())
                {
                    // ThrowsAnyAsync accepts TaskCanceledException as well as
                    // OperationCanceledException itself.
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => UpdateManager.DownloadAsync((size, done) =>
                    {
                        if (done > 0)
                            cancellation.Cancel();
                    }, path, cancellation.Token));
                }
                // The partial file must be gone after the cancellation.
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public async Task ATranslationReturnsTheServicesTextAndEnglishTheOriginal()
        {
            using (new OnlineServicesStandIn())
            {
                ITranslationService service = new TranslationService();
                var languages = (await service.GetSupportedLanguages()).ToArray();
                Assert.Contains(languages, l => l.Code == LanguageInfo.EnglishCode);
                Assert.Contains(languages, l => l.Code == "de");

                string[] texts = { "Ignition timing at full load", "Boost target" };
                Assert.Equal(new[] { "[de] IGNITION TIMING AT FULL LOAD", "[de] BOOST TARGET" }, await service.Translate(texts, "de"));
                Assert.Equal(texts, await service.Translate(texts, LanguageInfo.EnglishCode));
            }
        }

        [Fact]
        public async Task WithTheServicesStoppedEachCallEndsInTheMessageTheScreensShow()
        {
            string path;
            using (var standIn = new OnlineServicesStandIn())
            {
                standIn.PublishUpdate(new Version(UpdateManager.RunningVersion.Major + 1, 0), 1000);
                Assert.NotNull(await UpdateManager.CheckAsync());
                path = Path.Combine(standIn.Folder, "download.tmp");
                // Stop ends the process early; Dispose calls it again later, and that second call
                // does nothing.
                standIn.Stop();

                Assert.Equal(TuneDBManager.SearchFailedMessage, (await Assert.ThrowsAsync<MidaRorException>(() => TuneDBManager.FindTunesAsync("MR1", "boost"))).Message);
                Assert.Equal(TuneDBManager.DownloadFailedMessage, (await Assert.ThrowsAsync<MidaRorException>(() => TuneDBManager.DownloadTuneAsync(1))).Message);
                Assert.Equal(UpdateManager.CheckFailedMessage, (await Assert.ThrowsAsync<MidaRorException>(() => UpdateManager.CheckAsync())).Message);
                Assert.Equal(UpdateManager.DownloadFailedMessage, (await Assert.ThrowsAsync<MidaRorException>(() => UpdateManager.DownloadAsync((s, d) => { }, path, CancellationToken.None))).Message);
                // A failed download leaves no file behind.
                Assert.False(File.Exists(path));
                ITranslationService service = new TranslationService();
                Assert.Equal(TranslationService.FailedMessage, (await Assert.ThrowsAsync<MidaRorException>(() => service.GetSupportedLanguages())).Message);
                Assert.Equal(TranslationService.FailedMessage, (await Assert.ThrowsAsync<MidaRorException>(() => service.Translate(new[] { "Boost target" }, "de"))).Message);
            }
        }
    }
}

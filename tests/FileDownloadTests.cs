/*
 * Runs FileDownload against the local TestServer. It checks pausing and resuming with a Range
 * request, completion on an already full file, and recovery when the file on disk is longer than
 * the source. It also covers a server that ignores Range, and argument checks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace EldeTo.Tests
{
    public class FileDownloadTests
    {
        /// <summary>
        /// Reports run inline on the reporting thread, unlike Progress&lt;T&gt;, which posts them
        /// to a captured context; a Pause called here therefore acts at once.
        /// </summary>
        private class SyncProgress : IProgress<double>
        {
            public Action<double> OnReport;
            public void Report(double value) => OnReport(value);
        }

        [Fact]
        public async Task PausedDownloadResumesFromBytesWrittenAndIsThenDone()
        {
            using (var server = new TestServer())
            {
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                var progress = new SyncProgress();
                var download = new FileDownload(server.Url, path, 10000, progress);
                int actions = 0;
                double last = 0;
                download.ActionOnDone = () => actions++;
                // The first progress report pauses the download, so Start returns after a partial
                // write.
                progress.OnReport = p => { last = p; download.Pause(); };

                await download.Start();
                long written = download.BytesWritten;
                Assert.True(written > 0 && written < server.Bytes.Length);
                Assert.Equal(written, new FileInfo(path).Length);
                Assert.False(download.Done);
                Assert.Equal(0, actions);

                progress.OnReport = p => last = p;
                await download.Start();
                // The second GET must ask to resume at exactly the byte count already on disk.
                Assert.Equal("bytes=" + written + "-", server.Ranges[1]);
                Assert.Equal(server.Bytes, File.ReadAllBytes(path));
                Assert.Equal(1, last);
                Assert.Equal(1, actions);

                // A file that already matches the source counts as done, so Start completes at
                // once and still runs ActionOnDone.
                var again = new FileDownload(server.Url, path) { ActionOnDone = () => actions++ };
                Assert.True(again.Done);
                Assert.True(again.Start().IsCompleted);
                Assert.Equal(2, actions);

                // A file longer than the source must end up replaced by exactly the server's bytes
                // within the time limit.
                File.AppendAllText(path, "older version");
                Task larger = new FileDownload(server.Url, path).Start();
                Assert.Same(larger, await Task.WhenAny(larger, Task.Delay(20000)));
                Assert.Equal(server.Bytes, File.ReadAllBytes(path));

                // The server now answers a Range request with 200 and the full body, so the 30000
                // zero bytes must be overwritten rather than appended to.
                server.IgnoreRange = true;
                File.WriteAllBytes(path, new byte[30000]);
                Task whole = new FileDownload(server.Url, path).Start();
                Assert.Same(whole, await Task.WhenAny(whole, Task.Delay(20000)));
                Assert.Equal(server.Bytes, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void EmptySourceOrDestinationThrows()
        {
            // An empty source throws ArgumentNullException too, not only a null one.
            Assert.Throws<ArgumentNullException>(() => new FileDownload("", "file"));
            Assert.Throws<ArgumentNullException>(() => new FileDownload("http://localhost/file", null));
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// Windows Forms under Mono serves one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeTo.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainDownloadsTheFileAndReturns()
        {
            using (var server = new TestServer())
            {
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                // A domain of its own: Mono's Windows Forms posts to the thread that made the first control, as in the program.
                var main = Task.Run(() => AppDomain.CreateDomain("EldeTo").ExecuteAssembly(typeof(CustomProgressBar).Assembly.Location, new[] { server.Url, path }));
                // Main returns only after the download closes the form, so this waits for the
                // whole run.
                Assert.True(main.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(server.Bytes, File.ReadAllBytes(path));
            }
        }
    }
}

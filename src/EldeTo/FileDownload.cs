/*
 * Downloads a URL to a local file in chunks and resumes from whatever the file already holds. The
 * remote size comes from a HEAD request that runs once, on first use of ContentLength, and every
 * Done check compares against it. The public Start clears a leftover file that is too large, or
 * finishes at once when nothing is missing. Otherwise it hands off to a loop that sends range GET
 * requests, appends what it reads, reports the fraction done and retries after five seconds on any
 * exception. The loop runs until the file is complete or Pause clears the shared run flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EldeTo
{
    public class FileDownload
    {
        #region Private Members

        /// <summary>
        /// Volatile because Pause may clear it from another thread while the download loop reads it
        /// between chunks.
        /// </summary>
        private volatile bool _allowedToRun;
        private readonly string _sourceUrl;
        private readonly string _destination;
        private readonly int _chunkSize;
        private readonly IProgress<double> _progress;
        /// <summary>
        /// Lazy caches the first result, including the -1 returned on failure.
        /// </summary>
        private readonly Lazy<long> _contentLength;
        private Action actionOnDone;
        #endregion

        #region Public Properties

        public long BytesWritten { get; private set; }
        public long ContentLength => _contentLength.Value;
        /// <summary>
        /// The first read triggers the HEAD request.
        /// </summary>
        public bool Done => ContentLength == BytesWritten;
        public Action ActionOnDone { get => actionOnDone; set => actionOnDone = value; }

        #endregion

        #region Constructor

        /// <summary>
        /// Empty or null arguments throw. An existing destination file counts as already downloaded
        /// bytes. A missing or unreadable file counts as zero.
        /// </summary>
        public FileDownload(string source, string destination, int chunkSizeInBytes = 10000, IProgress<double> progress = null)
        {
            if (String.IsNullOrEmpty(source))
                throw new ArgumentNullException("source is empty");
            if (String.IsNullOrEmpty(destination))
                throw new ArgumentNullException("destination is empty");

            _allowedToRun = true;
            _sourceUrl = source;
            _destination = destination;
            _chunkSize = chunkSizeInBytes;
            _contentLength = new Lazy<long>(GetContentLength);
            _progress = progress;

            if (!File.Exists(destination))
            {
                BytesWritten = 0;
                return;
            }
            try
            {
                FileInfo fileInfo = new FileInfo(destination);
                BytesWritten = fileInfo.Length;
            }
            catch
            {
                BytesWritten = 0;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On any failure it shows a message box, calls Application.Exit after OK and returns -1.
        /// </summary>
        private long GetContentLength()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(_sourceUrl);
                request.Method = "HEAD";
                using (var response = request.GetResponse())
                    return response.ContentLength;
            }
            catch (WebException e)
            {
                DialogResult result = MessageBox.Show("서버에 연결할 수 없습니다.");
                if (result.Equals(DialogResult.OK))
                {
                    Application.Exit();
                }
                return -1;
            }
            catch (Exception e)
            {
                DialogResult result = MessageBox.Show("서버에 연결할 수 없습니다.");
                if (result.Equals(DialogResult.OK))
                {
                    Application.Exit();
                }
                return -1;
            }
        }

        /// <summary>
        /// The range is the byte offset asked of the server. It starts at BytesWritten and is reset
        /// to it before each retry.
        /// </summary>
        private async Task Start(long range)
        {
            if (!_allowedToRun)
                throw new InvalidOperationException();
            if (Done)
                return;

            var currentRetryDelay = TimeSpan.FromSeconds(5);

            // Each pass is one request. The loop stops on completion or Pause.
            while (_allowedToRun && !Done)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(_sourceUrl);
                    request.Method = "GET";
                    request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
                    request.AddRange(range);
                    using (var response = await request.GetResponseAsync())
                        using (Stream responseStream = response.GetResponseStream())
                            // A 200 answer ignores the range and holds the whole file: write it from the start.
                            using (Stream fs = new FileStream(_destination, ((HttpWebResponse)response).StatusCode == HttpStatusCode.OK ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            // Append mode opens at the end of the file and Create at zero, so this
                            // resyncs the count with the real file.
                            BytesWritten = fs.Position;
                            while (_allowedToRun)
                            {
                                byte[] buffer = new byte[_chunkSize];
                                int bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                                // A zero read means the server closed the stream. If the file is
                                // still short, throwing sends control to the retry path instead of
                                // ending quietly.
                                if (bytesRead == 0)
                                {
                                    if (BytesWritten < ContentLength)
                                        throw new WebException("파일 스트림이 에상치 못하게 종료되었습니다.");
                                    break;
                                }
                                await fs.WriteAsync(buffer, 0, bytesRead);
                                BytesWritten += bytesRead;
                                // The fraction done, for example 2500 of 10000 bytes reports 0.25.
                                _progress?.Report(BytesWritten / (double)ContentLength);
                                if (Done)
                                    break;
                            }
                            await fs.FlushAsync();
                            // The completion callback fires only when this pass reaches the full
                            // length, not after a Pause.
                            if (Done)
                                ActionOnDone?.Invoke();
                        }
                }
                catch (WebException e)
                {
                    // Resume from the bytes already written after a delay.
                    range = BytesWritten;
                    // The delay stays at five seconds on every retry.
                    await Task.Delay(currentRetryDelay).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Bugs or Connection Error: try again after 5s
                    range = BytesWritten;
                    await Task.Delay(currentRetryDelay).ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region Public Methods

        public Task Start()
        {
            // The check against zero keeps a failed size lookup (-1) from deleting the file.
            if (ContentLength >= 0 && BytesWritten > ContentLength)
            {
                // A leftover larger than the remote file, such as an older version: download it again.
                File.Delete(_destination);
                BytesWritten = 0;
            }
            // A file that is already complete still fires the callback, so callers get one signal
            // either way.
            if (Done)
            {
                ActionOnDone?.Invoke();
                return Task.CompletedTask;
            }

            // Setting the flag again lets a paused download resume from BytesWritten.
            _allowedToRun = true;
            return Start(BytesWritten);
        }

        public void Pause()
        {
            // Takes effect only between chunks or requests, so a read or retry delay already in
            // progress finishes first.
            _allowedToRun = false;
        }

        #endregion
    }
}

/*
 * A loopback HTTP server for download tests. The constructor picks a free port, starts
 * HttpListener and leaves Serve looping on the thread pool. Each GET's Range header is kept in
 * Ranges in arrival order, with null where there was none, so tests can check resume offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace EldeTo.Tests
{
    // Serves Bytes on 127.0.0.1: HEAD with the Content-Length, GET with the bytes, "Range: bytes=N-" with 206 and the rest unless IgnoreRange.
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Byte i is i*7 cut to a byte, so index 40 gives 280 → 24; a misplaced offset shows as a
        /// mismatch unless it is a multiple of 256.
        /// </summary>
        public byte[] Bytes { get; } = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
        public List<string> Ranges { get; } = new List<string>();
        public string Url { get; }
        public bool IgnoreRange { get; set; }

        public TestServer()
        {
            // Port 0 lets the system choose a free port; the TcpListener is stopped so that
            // HttpListener can take that port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            Url = prefix + "file";
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // IgnoreRange is read per request, so setting it mid-test affects only later
                // requests.
                string range = IgnoreRange ? null : context.Request.Headers["Range"];
                // Substring(6) drops "bytes=" and TrimEnd removes the dash, so "bytes=4096-" gives
                // 4096; only open-ended ranges are handled.
                int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                context.Response.StatusCode = range == null ? 200 : 206;
                // HEAD gets the same remaining length but no body.
                context.Response.ContentLength64 = Bytes.Length - from;
                if (context.Request.HttpMethod == "GET")
                {
                    // Serve runs off the test's thread, so additions to the list are made under a
                    // lock on it.
                    lock (Ranges)
                        Ranges.Add(range);
                    context.Response.OutputStream.Write(Bytes, from, Bytes.Length - from);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}

/*
 * Runs a small HTTP server on the loopback address for the feed tests. A background thread accepts
 * requests and hands each one to the thread pool. There Answer records the request, may hold it,
 * checks credentials and then serves a file from Root, compressed when the query asks for it.
 * Tests share Requests and the two events with the server threads, so Requests is only touched
 * under a lock on itself. The slow.xml hold needs SlowRelease reset before each use and set after
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FeedCore.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 (ephemeral port) serving the files tests write to Root, with the
    /// file's time as Last-Modified. "?gzip" / "?deflate" compress the answer when the request accepts
    /// it; files under private/ answer 401 until Basic credentials user:secret come; slow.xml is held
    /// until Release; anything else is 404. Each request is recorded as "path Authorization".
    /// </summary>
    public class TestHttpServer
    {
        /// <summary>
        /// A fresh folder per instance, so files served by one server never mix with another's.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "feedcore-http-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUrl;
        /// <summary>
        /// Each entry is the path, a space, then the Authorization header; with no header the entry
        /// ends in the space, e.g. "/a.xml ".
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly ManualResetEvent SlowRequested = new ManualResetEvent(false);
        public readonly ManualResetEvent SlowRelease = new ManualResetEvent(false);
        private readonly HttpListener m_Listener = new HttpListener();

        public TestHttpServer()
        {
            // Creating the private subfolder also creates Root, so tests can write private/...
            // files at once.
            Directory.CreateDirectory(Path.Combine(Root, "private"));
            BaseUrl = "http://127.0.0.1:" + FreePort() + "/";
            m_Listener.Prefixes.Add(BaseUrl);
            m_Listener.Start();
            // A background thread does not keep the test process alive after the tests finish.
            Thread t = new Thread(Listen);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>A url on a port nobody listens on.</summary>
        public static string ClosedPortUrl(string path)
        {
            return "http://127.0.0.1:" + FreePort() + "/" + path;
        }

        public string[] RequestsFor(string path)
        {
            // The trailing space in the prefix makes "one.mp3" match "/one.mp3 " and "/one.mp3
            // Basic ..." but not "/one.mp3x ".
            lock (Requests)
                return Requests.FindAll(r => r.StartsWith("/" + path + " ")).ToArray();
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // caller to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx = m_Listener.GetContext();
                // Answering on the thread pool lets other requests be served while slow.xml is
                // held.
                ThreadPool.QueueUserWorkItem(delegate { Answer(ctx); });
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            HttpListenerResponse resp = ctx.Response;
            try
            {
                // AbsolutePath leaves out the query, so "?gzip" affects neither the recorded path
                // nor the file looked up.
                string path = ctx.Request.Url.AbsolutePath;
                string auth = ctx.Request.Headers["Authorization"];
                // Recorded before the slow hold, so a test can see the request while it is still
                // held.
                lock (Requests)
                    Requests.Add(path + " " + auth);
                // The leading slash is trimmed because Path.Combine returns a rooted second part
                // as it stands, which would leave Root out.
                string file = Path.Combine(Root, path.TrimStart('/'));

                if (path == "/slow.xml")
                {
                    SlowRequested.Set();
                    // The hold ends after 10 seconds even if SlowRelease is never set.
                    SlowRelease.WaitOne(10000);
                }
                // Credentials are checked before the file's existence, so an unknown private path
                // without them answers 401, not 404.
                if (path.StartsWith("/private/") && auth != "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")))
                {
                    resp.StatusCode = 401;
                    resp.AddHeader("WWW-Authenticate", "Basic realm=\"feeds\"");
                }
                else if (!File.Exists(file))
                    resp.StatusCode = 404;
                else
                {
                    byte[] body = File.ReadAllBytes(file);
                    string encoding = ctx.Request.Url.Query.TrimStart('?');
                    // The query names the encoding, applied only if the Accept-Encoding header
                    // contains that text; otherwise the file goes out plain. Any name other than
                    // gzip takes the deflate path.
                    if (encoding.Length > 0 && (ctx.Request.Headers["Accept-Encoding"] ?? "").Contains(encoding))
                    {
                        body = Compress(body, encoding == "gzip");
                        resp.AddHeader("Content-Encoding", encoding);
                    }
                    // "R" gives the RFC 1123 date form used in HTTP headers.
                    resp.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
                    // Set after compression so the length matches the bytes sent.
                    resp.ContentLength64 = body.Length;
                    resp.OutputStream.Write(body, 0, body.Length);
                }
                resp.Close();
            }
            catch (Exception)
            {
                // the client went away (a canceled download)
            }
        }

        /// <summary>gzip, or HTTP "deflate": a zlib header before the deflate data.</summary>
        private static byte[] Compress(byte[] data, bool gzip)
        {
            MemoryStream ms = new MemoryStream();
            if (!gzip)
                ms.Write(new byte[] { 0x78, 0x9C }, 0, 2);
            // Disposing the compressor writes its last block into ms; leaveOpen keeps ms usable
            // for ToArray.
            using (Stream z = gzip ? (Stream)new GZipStream(ms, CompressionMode.Compress, true) : new DeflateStream(ms, CompressionMode.Compress, true))
                z.Write(data, 0, data.Length);
            return ms.ToArray();
        }
    }
}

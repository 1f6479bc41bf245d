/*
 * A fake HTTP server for tests that receives file uploads and serves stored files. The constructor
 * starts an HttpListener on localhost and a background thread that answers one request at a time.
 * A POST to /upload is parsed as multipart, queued in Uploads for the tests to take, and answered
 * with its byte count. Any other path is looked up in Files, with a 404 if nothing is found.
 * Dispose closes the listener, which ends that thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Stands in for the customer's web system: receives uploads at /upload (answering
    /// "recebido N bytes") and serves the files put in Files at /files/NAME.
    /// </summary>
    public class WebSystem : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public WebSystem(int port)
        {
            Url = "http://localhost:" + port;
            // HttpListener needs prefixes that end in a slash, and this one covers every path
            // under the root.
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            // A background thread does not keep the test process alive if Dispose is never called.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }
        /// <summary>
        /// Keys are file names without the "/files/" prefix. The dictionary is concurrent because
        /// tests write to it while the serve thread reads it.
        /// </summary>
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// The serve thread adds to this queue and tests take from it with a timeout.
        /// </summary>
        public readonly BlockingCollection<Upload> Uploads = new BlockingCollection<Upload>();

        public class Upload
        {
            public string Token;
            public string FileName;
            public byte[] Data;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning here ends the
                // loop.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                byte[] answer;
                string path = context.Request.Url.AbsolutePath;
                if (path == "/upload")
                {
                    Upload upload = ReadUpload(context.Request);
                    Uploads.Add(upload);
                    answer = Encoding.ASCII.GetBytes("recebido " + upload.Data.Length + " bytes");
                }
                else if (!Files.TryGetValue(path.Replace("/files/", ""), out answer))
                {
                    context.Response.StatusCode = 404;
                    answer = new byte[0];
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>The file of a multipart/form-data upload, as WebClient.UploadFile sends it.</summary>
        private static Upload ReadUpload(HttpListenerRequest request)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            // The body marks each part with "--" plus the boundary. Indexing [1] throws if the
            // Content-Type has no boundary.
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            // ISO-8859-1 maps each byte to exactly one char, so indexes in text are also byte
            // offsets into body.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            // Only the first part is read. Its headers end at the first blank line, and the 4
            // skips that CRLFCRLF.
            int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            // The CRLF before the next delimiter belongs to the delimiter, not the data. For
            // example, if headerEnd is 120 and end is 620, Data is 500 bytes.
            int end = text.IndexOf("\r\n" + boundary, headerEnd, StringComparison.Ordinal);
            string headers = text.Substring(0, headerEnd);
            return new Upload
            {
                Token = request.Headers["token"],
                FileName = headers.Split(new[] { "filename=\"" }, StringSplitOptions.None)[1].Split('"')[0],
                Data = body.Skip(headerEnd).Take(end - headerEnd).ToArray()
            };
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

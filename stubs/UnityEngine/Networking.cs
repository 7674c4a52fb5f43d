// Stand-in for the Unity engine's web access (UnityEngine.Networking.UnityWebRequest with
// DownloadHandlerFile, and the older UnityEngine.WWW). Requests really go over HTTP with
// System.Net.Http.HttpClient on background threads; the game sees the outcome on the main thread,
// when it next asks (isDone, or the coroutine that yields the request polls it between frames).
// A transfer to this machine is kept in step with the frames: the next frame waits until it has
// ended, so simulated time never runs past a local server's answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>What a finished transfer came to: status, body (unless a handler took it) or failure.</summary>
    internal sealed class WebResult
    {
        public long status;
        public string reason;
        public byte[] body = new byte[0];
        public string networkError;

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<Task> local = new List<Task>();

        /// <summary>Runs the transfer on a background thread; one to this machine is waited for by the next frame.</summary>
        internal static Task<WebResult> Start(string url, Func<Task<WebResult>> transfer)
        {
            var task = Task.Run(transfer);
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback) local.Add(task);
            return task;
        }

        /// <summary>Called by the frame loop before time advances: waits (up to 5 real seconds) for the transfers to this machine.</summary>
        internal static void AwaitLocal()
        {
            var pending = local.ToArray();
            local.Clear();
            if (pending.Length > 0) Task.WaitAny(Task.WhenAll(pending), Task.Delay(5000));
        }

        /// <summary>Sends the request; the body goes to sink when given, else into body.</summary>
        internal static async Task<WebResult> Fetch(string url, string method, int timeoutSeconds, Func<Stream, CancellationToken, Task> sink)
        {
            var result = new WebResult();
            using var cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource();
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);
                result.status = (long)response.StatusCode;
                result.reason = response.ReasonPhrase;
                using var stream = await response.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false);
                if (sink != null) await sink(stream, cts.Token).ConfigureAwait(false);
                else
                {
                    var ms = new MemoryStream();
                    await stream.CopyToAsync(ms, cts.Token).ConfigureAwait(false);
                    result.body = ms.ToArray();
                }
            }
            catch (OperationCanceledException) { result.networkError = "Request timeout"; }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound) { result.networkError = "Cannot resolve destination host"; }
            catch (HttpRequestException e) when (e.InnerException is SocketException) { result.networkError = "Cannot connect to destination host"; }
            catch (Exception e) { result.networkError = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
            return result;
        }
    }

    public abstract class DownloadHandler
    {
        /// <summary>Receives the response body on the transfer's thread.</summary>
        internal abstract Task Receive(Stream body, CancellationToken cancel);
        /// <summary>Told on the transfer's thread that the transfer failed.</summary>
        internal virtual void Failed() { }
    }

    /// <summary>Writes the body straight into a file; on failure the file is removed if removeFileOnAbort.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) { this.path = path; }

        internal override async Task Receive(Stream body, CancellationToken cancel)
        {
            using var file = new FileStream(path, FileMode.Create, FileAccess.Write);
            await body.CopyToAsync(file, cancel).ConfigureAwait(false);
        }

        internal override void Failed()
        {
            if (removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
    }

    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET";

        Task<WebResult> transfer;
        WebResult result;

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds before the transfer counts as a network error; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public void Dispose() { downloadHandler = null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            var handler = downloadHandler;
            transfer = WebResult.Start(url, async () =>
            {
                var r = await WebResult.Fetch(url, method, timeout, handler == null ? null : (Func<Stream, CancellationToken, Task>)handler.Receive).ConfigureAwait(false);
                if (handler != null && (r.networkError != null || r.status >= 400)) handler.Failed();
                return r;
            });
            return new UnityWebRequestAsyncOperation(this);
        }

        /// <summary>True once the transfer has ended; the outcome is taken over here, on the caller's (main) thread.</summary>
        public bool isDone
        {
            get
            {
                if (result == null && transfer != null && transfer.IsCompleted) result = transfer.Result;
                return result != null;
            }
        }

        public bool isNetworkError => isDone && result.networkError != null;
        public bool isHttpError => isDone && result.networkError == null && result.status >= 400;
        public long responseCode => isDone ? result.status : 0;

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (result.networkError != null) return result.networkError;
                return result.status >= 400 ? "HTTP/1.1 " + result.status + " " + result.reason : null;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.isDone;
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    /// <summary>The older download object: a GET started at construction, waited on by yielding it.</summary>
    public class WWW : CustomYieldInstruction
    {
        readonly Task<WebResult> transfer;
        WebResult result;

        public WWW(string url)
        {
            this.url = url;
            transfer = WebResult.Start(url, () => WebResult.Fetch(url, "GET", 0, null));
        }

        public string url { get; }

        public bool isDone
        {
            get
            {
                if (result == null && transfer.IsCompleted) result = transfer.Result;
                return result != null;
            }
        }

        public override bool keepWaiting => !isDone;

        /// <summary>Null on success; the failure, or the status line of an HTTP error.</summary>
        public string error => !isDone ? null : result.networkError ?? (result.status >= 400 ? result.status + " " + result.reason : null);
        public byte[] bytes => isDone ? result.body : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        /// <summary>A new texture holding the downloaded image.</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        /// <summary>
        /// Fills the texture with the image: its size is read from a PNG header; data that is not
        /// a PNG gives the 8x8 placeholder Unity shows for an unreadable image.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex)
        {
            byte[] b = bytes;
            tex.LoadImage(b);
            bool png = b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G' && b[12] == 'I' && b[13] == 'H' && b[14] == 'D' && b[15] == 'R';
            tex.width = png ? (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19] : 8;
            tex.height = png ? (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23] : 8;
        }
    }
}

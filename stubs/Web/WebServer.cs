// Stand-in for the game's own promo and image web servers (read by OwnAdController and
// RemoteImageDownloader): a minimal HTTP/1.1 server on a loopback port serving the files of a
// folder. GET sends the file, HEAD only its headers, with a correct Content-Length; a missing
// file is 404, another method 405. Each connection carries one request ("Connection: close").
// Every request is recorded; Engine.Reset stops all servers and clears the record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Web
{
    public static class WebServer
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, TcpListener> servers = new Dictionary<string, TcpListener>();
        static readonly Dictionary<string, string> roots = new Dictionary<string, string>();
        static readonly List<string> requests = new List<string>();

        static WebServer()
        {
            EngineLoop.resetHooks.Add(() => { Stop(); lock (gate) requests.Clear(); });
        }

        /// <summary>
        /// Serves the folder on 127.0.0.1 at a free port and returns the base URL, such as
        /// "http://127.0.0.1:41234/". A folder already being served returns its running server's URL.
        /// </summary>
        public static string Start(string folder)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            lock (gate)
            {
                foreach (var kv in roots) if (kv.Value == root) return kv.Key;
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                servers[url] = listener;
                roots[url] = root;
                Task.Run(() => Accept(listener, root));
                return url;
            }
        }

        /// <summary>Stops the server at that base URL, or every server when none is named.</summary>
        public static void Stop(string baseUrl = null)
        {
            lock (gate)
            {
                foreach (var url in servers.Keys.Where(u => baseUrl == null || u == baseUrl).ToList())
                {
                    servers[url].Stop();
                    servers.Remove(url);
                    roots.Remove(url);
                }
            }
        }

        /// <summary>Requests served, oldest first, as "GET /promo/archers_en.txt 200".</summary>
        public static IReadOnlyList<string> Requests { get { lock (gate) return requests.ToList(); } }

        public static int RequestCount { get { lock (gate) return requests.Count; } }

        static async Task Accept(TcpListener listener, string root)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync().ConfigureAwait(false); }
                catch (Exception) { return; } // stopped
                _ = Task.Run(() => Handle(client, root));
            }
        }

        static async Task Handle(TcpClient client, string root)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    string head = await ReadHead(stream).ConfigureAwait(false);
                    if (head == null) return;
                    string[] line = head.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                    if (line.Length < 3) { await Respond(stream, 400, "Bad Request", "text/plain", null, false).ConfigureAwait(false); return; }
                    string method = line[0], target = line[1];
                    string path = Uri.UnescapeDataString(target.Split('?', '#')[0]);
                    string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
                    int status;
                    if (method != "GET" && method != "HEAD") status = 405;
                    else status = file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file) ? 200 : 404;
                    lock (gate) requests.Add(method + " " + target + " " + status);
                    byte[] body = status == 200 ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(status == 404 ? "Not Found" : "Method Not Allowed");
                    string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Method Not Allowed";
                    string type = status != 200 ? "text/plain" : Path.GetExtension(file).ToLowerInvariant() switch
                    {
                        ".txt" => "text/plain; charset=utf-8",
                        ".png" => "image/png",
                        ".jpg" or ".jpeg" => "image/jpeg",
                        _ => "application/octet-stream",
                    };
                    await Respond(stream, status, reason, type, body, method != "HEAD").ConfigureAwait(false);
                }
                catch (Exception) { } // the client went away
            }
        }

        static async Task<string> ReadHead(NetworkStream stream)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (bytes.Count < 65536)
            {
                if (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 0) return null;
                bytes.Add(one[0]);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                    return Encoding.ASCII.GetString(bytes.ToArray());
            }
            return null;
        }

        static async Task Respond(NetworkStream stream, int status, string reason, string type, byte[] body, bool sendBody)
        {
            body = body ?? new byte[0];
            string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            var h = Encoding.ASCII.GetBytes(head);
            await stream.WriteAsync(h, 0, h.Length).ConfigureAwait(false);
            if (sendBody) await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }
    }
}

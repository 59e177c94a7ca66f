// Stand-in for the data download sites the personal edition calls (the stock index, the starter data,
// the daily quote files, the account check). It serves, on 127.0.0.1, the files of a folder it is given:
// a request for http://HOST/PATH?QUERY answers with the file FOLDER/HOST/PATH, or, when the query
// carries fp=FILE, with FOLDER/HOST/PATH/FILE. The program reaches it as its HTTP proxy
// (http_proxy=http://127.0.0.1:PORT). A file FOLDER/HOST/.accounts (lines "account:password") puts
// the host behind a login: the account comes as HTTP Basic authentication or as the query's id and pw;
// without a match the answer is 401. A missing file is 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataSites {
    public class DataSitesServer {
        private readonly string _root;
        private readonly TcpListener _listener;

        public DataSitesServer(string folder, int port) {
            _root = Path.GetFullPath(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start() {
            _listener.Start();
            new Thread(delegate() {
                try {
                    while (true) {
                        TcpClient client = _listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                    }
                }
                catch (SocketException) { } // stopped
            }) { IsBackground = true }.Start();
        }

        public void Stop() {
            _listener.Stop();
        }

        public static void Main(string[] args) {
            if (args.Length < 1) {
                Console.Error.WriteLine("usage: DataSites.exe FOLDER [PORT]");
                return;
            }
            DataSitesServer server = new DataSitesServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080);
            server.Start();
            Console.WriteLine("serving {0} on 127.0.0.1:{1}; set http_proxy=http://127.0.0.1:{1}", server._root, server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve(TcpClient client) {
            using (client) {
                try {
                    NetworkStream stream = client.GetStream();
                    string[] request = ReadLine(stream).Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string h = ReadLine(stream); h.Length > 0; h = ReadLine(stream)) {
                        int colon = h.IndexOf(':');
                        if (colon > 0)
                            headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                    }
                    // proxy requests carry the absolute URL; direct ones the path and a Host header
                    string host;
                    Uri uri = Uri.TryCreate(request[1], UriKind.Absolute, out uri) ? uri : new Uri("http://" + (headers.TryGetValue("Host", out host) ? host : "localhost") + request[1]);
                    Answer(stream, uri, headers);
                }
                catch (IOException) { } // the client went away
            }
        }

        private void Answer(Stream stream, Uri uri, Dictionary<string, string> headers) {
            string siteDir = Path.Combine(_root, uri.Host);
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string pair in uri.Query.TrimStart('?').Split('&')) {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            string fp;
            if (query.TryGetValue("fp", out fp))
                path = path.TrimEnd('/') + "/" + fp;
            string file = Path.GetFullPath(Path.Combine(siteDir, path.TrimStart('/')));

            if (!IsLoggedIn(siteDir, query, headers))
                Send(stream, "401 Unauthorized", "WWW-Authenticate: Basic realm=\"" + uri.Host + "\"\r\n", Encoding.ASCII.GetBytes("401 Unauthorized"));
            else if (!file.StartsWith(siteDir + Path.DirectorySeparatorChar) || !File.Exists(file))
                Send(stream, "404 Not Found", "", Encoding.ASCII.GetBytes("404 Not Found"));
            else
                Send(stream, "200 OK", "", File.ReadAllBytes(file));
        }

        private static bool IsLoggedIn(string siteDir, Dictionary<string, string> query, Dictionary<string, string> headers) {
            string accounts = Path.Combine(siteDir, ".accounts");
            if (!File.Exists(accounts))
                return true;
            string given = null, auth, id, pw;
            if (headers.TryGetValue("Authorization", out auth) && auth.StartsWith("Basic "))
                given = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
            else if (query.TryGetValue("id", out id) && query.TryGetValue("pw", out pw))
                given = id + ":" + pw;
            return given != null && Array.IndexOf(File.ReadAllLines(accounts), given) >= 0;
        }

        private static void Send(Stream stream, string status, string extraHeaders, byte[] body) {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + extraHeaders + "Content-Length: " + body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream) {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte()) {
                if (b < 0)
                    throw new IOException("connection closed");
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }
    }
}

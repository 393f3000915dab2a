using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZalnoLio;

namespace ZalnoLio.Tests
{
    // An HTTP server on 127.0.0.1 that answers every request with one status and body, and records the requests.
    class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public TestServer(int status, string body)
        {
            Url = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    lock (Requests) Requests.Add(context.Request.RawUrl);
                    context.Response.StatusCode = status;
                    byte[] bytes = Encoding.UTF8.GetBytes(context.Request.HttpMethod == "HEAD" ? "" : body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public static TestServer Versions(string version)
        {
            return new TestServer(200, "{ \"currnetVersion\": \"" + version + "\" }");
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    static class Harness
    {
        public static readonly string Version = FileVersionInfo.GetVersionInfo(typeof(Form1).Assembly.Location).FileVersion;

        // A new, empty working folder, made the current one; TEMP points into it too.
        public static string NewWorkingFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            Environment.SetEnvironmentVariable("TEMP", folder);
            return folder;
        }

        public static string Log(string folder)
        {
            string path = Path.Combine(folder, "ZalnoLio.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        // Starts the program's own window in this process, against a version server.
        public static Form1 StartForm(TestServer server)
        {
            Properties.Settings.Default["versionsURL"] = server.Url;
            Form1 form = new Form1(new string[0]);
            form.Show();
            return form;
        }
    }
}

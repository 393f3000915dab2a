using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using spaceNameMain;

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

        public static string Read(string folder, string file)
        {
            // Shared for writing, so that the program's Log, which may append meanwhile, isn't refused.
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
                return "";
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        // Starts the program's own window in this process, against a version server, and by default
        // waits until the page is ready. The page bridge's flags start as in a new process.
        public static Form1 StartForm(TestServer server, bool waitForPage = true)
        {
            CallbackObjectForJs.bExitWithoutPrompt = true;
            CallbackObjectForJs.bUseJavascript = false;
            Properties.Settings.Default["versionsURL"] = server.Url;
            Form1 form = new Form1(new string[0]);
            form.Show();
            if (waitForPage)
                WaitUntil(() => CallbackObjectForJs.bUseJavascript);
            return form;
        }

        // Runs ZalnoLio.exe as a process from the working folder, with versionsURL set in its config;
        // without rights, a root runner drops its capabilities first, as a user who is no administrator.
        public static Process RunProgram(string folder, string versionsUrl, bool withoutRights = false)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in new[] { "ZalnoLio.exe", "CefSharp.dll", "Newtonsoft.Json.dll", "NewVersionLauncher.exe" })
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            string config = File.ReadAllText(Path.Combine(bin, "ZalnoLio.exe.config"));
            File.WriteAllText(Path.Combine(folder, "ZalnoLio.exe.config"), config.Replace("https://download3.appdomain.example/SetupsNew", versionsUrl));
            ProcessStartInfo info = new ProcessStartInfo("mono", "ZalnoLio.exe") { WorkingDirectory = folder, UseShellExecute = false };
            if (withoutRights && Environment.UserName == "root")
            {
                info.FileName = "setpriv";
                info.Arguments = "--bounding-set -all --inh-caps -all mono ZalnoLio.exe";
            }
            info.EnvironmentVariables["TEMP"] = folder;
            return Process.Start(info);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A temp copy of example/, served by ./start on 127.0.0.1:8080 until it is disposed.
    /// </summary>
    public class Site : IDisposable
    {
        private string folder;
        private Process start;
        private HttpClient client = new HttpClient();

        public Site() : this(null)
        {
        }

        internal Site(Action<string> prepare)
        {
            string root = AppContext.BaseDirectory;
            // If no parent folder holds BackEnd.slnx, GetDirectoryName gives null at the file
            // system root and Path.Combine then throws.
            while (!File.Exists(Path.Combine(root, "BackEnd.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string file in Directory.GetFiles(Path.Combine(root, "example"), "*", SearchOption.AllDirectories))
            {
                // Substring keeps the path below example/, including its leading separator, so
                // plain concatenation with folder rebuilds the same tree in the copy.
                string copy = folder + file.Substring(Path.Combine(root, "example").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            if (prepare != null)
            {
                prepare(folder);
            }
            start = Process.Start("bash", new string[] { Path.Combine(root, "start"), folder });
            // Polling ends only when a connection succeeds or the script exits; if ./start exits
            // first, the constructor throws with its exit code.
            while (!start.HasExited)
            {
                try
                {
                    new TcpClient("127.0.0.1", 8080).Dispose();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new InvalidOperationException("./start ended with " + start.ExitCode);
        }

        public string Folder
        {
            get { return folder; }
        }

        public HttpResponseMessage Get(string path)
        {
            return client.GetAsync("http://127.0.0.1:8080" + path).Result;
        }

        public static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            Process.Start("kill", new string[] { "-TERM", start.Id.ToString() }).WaitForExit();
            start.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}

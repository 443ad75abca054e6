/*
 * These xUnit tests run the program through ProgramRun with scripted commands and check its
 * version check and update window by searching the captured text output. Serve answers HTTP
 * requests on a free loopback port with files from stubs/update. When it serves the JSON version
 * file, it rewrites the file's port and offered version. Run points HOME and WEB3TOOL_VERSION_URL
 * at a fresh home and that server for one run, then resets them in a finally block because
 * environment variables are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Web3Tool.Tests
{
    public class VersionTests
    {
        /// <summary>
        /// Walks up from the test's base directory until a folder containing stubs/update is found.
        /// BaseDirectory ends with a separator, and GetDirectoryName("a/b/") gives "a/b", so
        /// without TrimEnd the first step would not move up a level.
        /// </summary>
        static string StubsUpdate
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs", "update")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return Path.Combine(dir, "stubs", "update");
            }
        }

        /// <summary>
        /// Port 0 makes the system pick an unused port, and the listener is stopped to release it
        /// before returning. A test that never calls Serve on it gets a URL where nothing listens.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Serves stubs/update on the port as a static file server would; the version file offers `version`
        // and names this port for the download.
        static HttpListener Serve(int port, string version)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The thread is a background thread so it cannot keep the test process alive. Its loop
            // ends when GetContext throws after the listener is stopped.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    // GetFileName drops any directories in the request path, so only files lying
                    // directly in stubs/update can be served.
                    string file = Path.Combine(StubsUpdate, Path.GetFileName(c.Request.Url.AbsolutePath));
                    // A missing file gives a null body and a 404. JSON is rewritten so its links
                    // use this port and its Version field becomes the given version; other files
                    // go out as raw bytes. For example, Serve(port, "1.00") makes the server offer
                    // 1.00.
                    byte[] body = !File.Exists(file) ? null : file.EndsWith(".json")
                        ? Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("127.0.0.1:8571", "127.0.0.1:" + port)
                            .Replace("\"Version\":\"1.01\"", "\"Version\":\"" + version + "\""))
                        : File.ReadAllBytes(file);
                    c.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null) c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Runs the program with HOME (for Downloads) at home and WEB3TOOL_VERSION_URL set.
        static string Run(string home, string versionUrl, params object[] lines)
        {
            // HOME is saved so it can be put back after the run.
            string oldHome = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("WEB3TOOL_VERSION_URL", versionUrl);
            try
            {
                return ProgramRun.Run(home, lines);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", oldHome);
                // The URL variable is cleared rather than restored.
                Environment.SetEnvironmentVariable("WEB3TOOL_VERSION_URL", null);
            }
        }

        /// <summary>
        /// Output is split on '\n' and any trailing '\r' is trimmed, so exact line comparisons hold
        /// whether lines end in LF or CRLF.
        /// </summary>
        static string[] Lines(string output) => output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

        [Fact]
        public void NewerVersionAtStartOpensUpdateWindowThatDownloadsOpensAndEnds()
        {
            int port = FreePort();
            string home = ProgramRun.NewHome();
            string output;
            // This stays null unless the script runs the lambda that restarts the server, which is
            // why it is stopped with ?. below.
            HttpListener again = null;
            using (var server = Serve(port, "1.01"))
            {
                // The first download finds the server stopped: an alert, and the button downloads once it is back.
                output = Run(home, "http://127.0.0.1:" + port + "/version_9_dmg.json",
                    "wait 3", "windows", "show", "front 0", "show", "front 1", (Action)server.Stop, "click ButtonUpdate_Action:", "wait 3", "1000",
                    (Action)(() => again = Serve(port, "1.01")), "click ButtonUpdate_Action:", "wait 3", "windows");
            }
            again?.Stop();

            Assert.Contains("1: WinUpdateVersionController (WinUpdateVersion) front", output);
            Assert.Contains("TextFieldCurrentVersion: \"1.00\"", output);
            Assert.Contains("TextFieldNewVersion: \"1.01\"", output);
            Assert.Contains("TextFieldPackageSize: \"1 KB\"", output);
            Assert.Contains("updateVersionToolItem: \"有新版本\"", output);
            Assert.Contains("下载失败，请检查网络或者联系运维人员！", output);
            string dest = Path.Combine(home, "Downloads", "RenteVio.dmg");
            Assert.Equal(File.ReadAllBytes(Path.Combine(StubsUpdate, "Web3Tool-1.01.dmg")), File.ReadAllBytes(dest));
            string[] lines = Lines(output);
            // IndexOf returns -1 when a line is missing, so the next check fails unless both the
            // "100" line and the open line exist, with open coming later.
            int opened = Array.IndexOf(lines, "open " + dest);
            Assert.True(opened > Array.IndexOf(lines, "100") && Array.IndexOf(lines, "100") > 0, output);
            // Terminate ended the main loop: the last command never ran.
            Assert.DoesNotContain("> windows", string.Join("\n", lines.Skip(opened)));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void SameVersionAtStartOpensNoWindowAndUpdateSaysLatest()
        {
            int port = FreePort();
            string home = ProgramRun.NewHome();
            string output;
            // Offering "1.00", the same as the current version, makes the check report no newer
            // version.
            using (Serve(port, "1.00"))
            {
                output = Run(home, "http://127.0.0.1:" + port + "/version_9_dmg.json",
                    "wait 3", "windows", "show", "click ToolBarUpdateVersion_Action:", "show", "click ButtonUpdate_Action:", "1000", "windows");
            }

            string[] lines = Lines(output);
            // Keeps only the lines before the toolbar click, which is the output of the check made
            // at start.
            string atStart = string.Join("\n", lines.TakeWhile(l => l != "> click ToolBarUpdateVersion_Action:"));
            Assert.DoesNotContain("WinUpdateVersionController", atStart);
            Assert.Contains("updateVersionToolItem: \"\"", atStart);
            Assert.Contains("TextFieldNewVersion: \"1.00\"", output);
            // Asserting on the array needs the whole line to match, including its two-space
            // indent.
            Assert.Contains("  TextFieldLastVersion: \"\"", lines);
            Assert.Contains("已经是最新版本！", output);
            Assert.Contains("1: WinUpdateVersionController (WinUpdateVersion) front", output);
            // With no Downloads folder under the fresh home, nothing was downloaded.
            Assert.False(Directory.Exists(Path.Combine(home, "Downloads")));
            Assert.DoesNotContain("requestHttpGet", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void StoppedServerIsLoggedAndUpdateWindowChecksAndAlerts()
        {
            // FreePort is called but no server is started on it, so every request to this URL
            // fails.
            string url = "http://127.0.0.1:" + FreePort() + "/version_9_dmg.json";
            string home = ProgramRun.NewHome();
            string output = Run(home, url,
                "wait 3", "windows", "click ToolBarUpdateVersion_Action:", "show", "click ButtonUpdate_Action:", "1000", "show", "windows");

            // The check at start and the window's check each ask the URL and its mirror (both the setting).
            Assert.Equal(4, Lines(output).Count(l => l.StartsWith("requestHttpGet " + url + ": ")));
            Assert.Contains("ButtonUpdate: \"检测新版本\"", output);
            Assert.Contains("TextFieldLastVersion: \"请点击检测按钮获取\"", output);
            Assert.Contains("版本检测失败，请检查网络或者联系运维人员！", output);
            // Picks the last window listing line for window 1, which comes from the final
            // "windows" command.
            Assert.Contains("1: WinUpdateVersionController (WinUpdateVersion) front", Lines(output).Last(l => l.StartsWith("  1:")));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void HelpMenuAndUpdateWindowButtonsOpenTheirPages()
        {
            string home = ProgramRun.NewHome();
            // The wait lets the check at start end within the run.
            string output = Run(home, "http://127.0.0.1:" + FreePort() + "/version_9_dmg.json",
                "wait 2", "menu Help/Help", "click ToolBarUpdateVersion_Action:",
                "click ButtonHelp_Action:", "click ButtonMainAddress_Action:", "click ButtonMainUrl_Action:");

            string[] lines = Lines(output);
            Assert.Contains("open https://www.toolblog.example", lines);
            Assert.Contains("open https://www.blog.rentevio.example/manual/bdc3a0/", lines);
            // The main page must be opened exactly twice.
            Assert.Equal(2, lines.Count(l => l == "open https://www.rentevio.example"));
        }
    }
}

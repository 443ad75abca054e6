using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Web3Tool.Tests
{
    /// <summary>
    /// Starts the program as Main starts it, with typed commands as its standard input, and returns what it printed.
    /// </summary>
    public static class ProgramRun
    {
        /// <summary>
        /// Each call makes a new, empty folder under the temp path, so a test starts with no
        /// databases; nothing here deletes it.
        /// </summary>
        public static string NewHome()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "web3tool-test-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        // The program's data folder for a home made by NewHome.
        public static string DataPath(string home, string file = "")
        {
            // With an empty file this is the data folder itself.
            return Path.Combine(home, "Web3Tool", file);
        }

        // Each line is a command, an array of commands (e.g. AddLocalChain()), or an Action that runs once the program has taken
        // every command before it (e.g. a transfer between two clicks). The program runs in a process of its own,
        // as Main starts it, with this process's environment and its data folder under home; stdout and stderr are returned.
        public static string Run(string home, params object[] lines)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web3Tool.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            // DataPath assumes the program puts its data folder under XDG_CONFIG_HOME, so each
            // home has its own databases and logs.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            // Keeps the program's console text in UTF-8, the encoding the readers above decode
            // with.
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            // The version check at start asks a closed local port unless a test points it at its own server.
            if (string.IsNullOrEmpty(start.EnvironmentVariables["WEB3TOOL_VERSION_URL"]))
            {
                // EnvironmentVariables starts as a copy of this process's environment, so a value
                // VersionTests sets in this process wins over this default.
                start.EnvironmentVariables["WEB3TOOL_VERSION_URL"] = "http://127.0.0.1:9/version_9_dmg.json";
            }
            using (Process program = Process.Start(start))
            {
                var output = new StringBuilder();
                // One char at a time so the step loop can see output while the program still runs,
                // which ReadToEnd would not allow. The lock keeps the loop from reading the
                // builder mid-append.
                Task reading = Task.Run(() => { for (int c; (c = program.StandardOutput.Read()) >= 0;) lock (output) output.Append((char)c); });
                // Drained alongside stdout so a full stderr pipe cannot stall the program.
                Task<string> errors = program.StandardError.ReadToEndAsync();
                // No byte order mark, which would otherwise arrive ahead of the first command.
                using (var input = new StreamWriter(program.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    int step = 0;
                    // Arrays are flattened one level only; an array inside an array would be
                    // written as its type name.
                    foreach (object line in lines.SelectMany(l => l as object[] ?? new[] { l }))
                    {
                        if (!(line is Action action))
                        {
                            // "\n" rather than WriteLine, so the line ending does not depend on
                            // the platform.
                            input.Write(line + "\n");
                            continue;
                        }
                        // The program echoes a comment when it reaches it, after the commands before it.
                        string mark = "# step " + ++step;
                        input.Write(mark + "\n");
                        // Without the flush the mark could sit in the buffer and never be echoed.
                        input.Flush();
                        // At most 6000 × 100 ms = 10 minutes. The action runs even if the mark
                        // never shows or the program has exited.
                        for (int i = 0; i < 6000 && !program.HasExited; i++)
                        {
                            // The echo is "> " plus the command, so a mark that is merely being
                            // typed cannot match.
                            lock (output) if (output.ToString().Contains("> " + mark + "\n")) break;
                            System.Threading.Thread.Sleep(100);
                        }
                        action();
                    }
                }
                // Leaving the using closed stdin, which ends the commands. The program then gets
                // up to 600000 ms = 10 minutes to exit.
                if (!program.WaitForExit(600000))
                {
                    program.Kill();
                }
                // All stdout must be in the builder before it is returned.
                reading.Wait();
                // Stdout then stderr, joined, not interleaved in time.
                return output + errors.Result;
            }
        }

        // The commands that add the local chain (network id 56, stubs/chain's RPC URL) in the chain sub view, as a user would.
        public static string[] AddLocalChain(string name = "Local")
        {
            // Network id 56 is also the chain id TransferTests signs its own transactions with.
            return new[] { "click ShowSubView_Action: 1", "set TextFieldNetworkName " + name, "set TextFieldNetworkId 56",
                "set TextFieldSymbol BNB", "set TextFieldRpcName local", "set TextFieldRpcUrl " + Chain["rpcUrl"],
                "set TextFieldChainExplorer http://127.0.0.1", "set TextFieldRemark local chain", "click ButtonAddChain_Action:" };
        }

        // stubs/chain/deployed.json, written by the running local chain.
        public static JObject Chain
        {
            get
            {
                // Walks up from the test binaries' folder to the first one holding
                // stubs/chain/deployed.json.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "chain", "deployed.json")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                // Read again on every access, so each use sees the file as the chain last wrote
                // it.
                return JObject.Parse(File.ReadAllText(Path.Combine(dir, "stubs", "chain", "deployed.json")));
            }
        }
    }
}

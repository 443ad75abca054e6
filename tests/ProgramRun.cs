using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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
        static readonly object gate = new object();

        // What a run prints goes to that run's output, also from the threads it started once it has ended.
        static readonly AsyncLocal<TextWriter> runOutput = new AsyncLocal<TextWriter>();

        sealed class RunWriter : TextWriter
        {
            public static readonly RunWriter Instance = new RunWriter();
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) => runOutput.Value?.Write(value);
            public override void Write(string value) => runOutput.Value?.Write(value);
            public override void WriteLine(string value) => runOutput.Value?.WriteLine(value);
        }

        public static string NewHome()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "web3tool-test-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        // The program's data folder for a home made by NewHome.
        public static string DataPath(string home, string file = "")
        {
            return Path.Combine(home, "Web3Tool", file);
        }

        // Each line is a command, or an array of commands (e.g. AddLocalChain()).
        public static string Run(string home, params object[] lines)
        {
            lock (gate)
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
                // The version check at start asks a closed local port unless a test points it at its own server.
                if (Environment.GetEnvironmentVariable("WEB3TOOL_VERSION_URL") == null)
                {
                    Environment.SetEnvironmentVariable("WEB3TOOL_VERSION_URL", "http://127.0.0.1:9/version_9_dmg.json");
                }
                TextReader oldIn = Console.In;
                TextWriter oldOut = Console.Out;
                var output = new StringWriter();
                runOutput.Value = TextWriter.Synchronized(output);
                Console.SetIn(new StringReader(string.Join("\n", lines.SelectMany(l => l as string[] ?? new[] { (string)l })) + "\n"));
                Console.SetOut(RunWriter.Instance);
                try
                {
                    MainClass.Main(new string[0]);
                }
                finally
                {
                    Console.SetIn(oldIn);
                    Console.SetOut(oldOut);
                }
                return output.ToString();
            }
        }

        // The commands that add the local chain (network id 56, stubs/chain's RPC URL) in the chain sub view, as a user would.
        public static string[] AddLocalChain(string name = "Local")
        {
            return new[] { "click ShowSubView_Action: 1", "set TextFieldNetworkName " + name, "set TextFieldNetworkId 56",
                "set TextFieldSymbol BNB", "set TextFieldRpcName local", "set TextFieldRpcUrl " + Chain["rpcUrl"],
                "set TextFieldChainExplorer http://127.0.0.1/tx/", "set TextFieldRemark local chain", "click ButtonAddChain_Action:" };
        }

        // stubs/chain/deployed.json, written by the running local chain.
        public static JObject Chain
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "chain", "deployed.json")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return JObject.Parse(File.ReadAllText(Path.Combine(dir, "stubs", "chain", "deployed.json")));
            }
        }
    }
}

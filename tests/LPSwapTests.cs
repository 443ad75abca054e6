/*
 * Drives the program's LP auto swap window through scripted ProgramRun runs and checks what it
 * prints, and what it stores in its SQLite files, against the local chain as read directly with
 * Nethereum. One home is built lazily and shared by every test except the explorer one. The chain
 * helpers read balances, allowances, nonces and pool reserves, and they prepare state by wrapping,
 * approving, transferring and adding the pool through a node script. The output helpers cut the
 * run's text into the blocks printed by each `show` and pull quoted fields and array rows out of
 * them. Every assertion compares a parsed field with a value read from the chain, either before or
 * after the run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Web3Tool.Tests
{
    /// <summary>
    /// The LP auto swap window (toolbar ToolBarLPAuto_Action:) against stubs/chain, trading Token A against WBNB
    /// with deployed accounts 4 and 5. The grab (Job3to5) needs the Token A/WBNB pool absent and creates it,
    /// so the tests run by name; the later ones create the pool themselves when run alone.
    /// </summary>
    [TestCaseOrderer("Web3Tool.Tests.LPSwapTests+ByName", "Web3Tool.Tests")]
    public class LPSwapTests
    {
        /// <summary>
        /// xUnit test case orderer named in the class attribute. It makes the Job methods run in
        /// the order of their names.
        /// </summary>
        public class ByName : ITestCaseOrderer
        {
            public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            {
                // Ordinal comparison goes character by character. "Job3to5" sorts before "Job4"
                // because '3' < '4', and "Job5and6" sorts before "Job6_" because '5' < '6'.
                return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
            }
        }

        /// <summary>
        /// Entered into both password fields when each trader account is imported.
        /// </summary>
        const string Password = "Abc12345";
        /// <summary>
        /// Built on first use and then shared. A Lazy with a factory caches an exception as well,
        /// so if MakeHome fails, every later test that touches home.Value rethrows that failure.
        /// </summary>
        static readonly Lazy<string> home = new Lazy<string>(MakeHome);

        /// <summary>
        /// Each of these accessors looks the value up in ProgramRun.Chain again on every call and
        /// casts it to string.
        /// </summary>
        static string Rpc => (string)ProgramRun.Chain["rpcUrl"];
        static string Contract(string name) => (string)ProgramRun.Chain["contracts"][name];
        static string TokenA => Contract("tokenA");
        static string Wbnb => Contract("wbnb");
        static string Router => Contract("router");
        static string Address(int i) => (string)ProgramRun.Chain["accounts"][i]["address"];
        static string Key(int i) => (string)ProgramRun.Chain["accounts"][i]["privateKey"];

        // A home with the local chain, Token A and WBNB as tokens, the router as DEX, WBNB as base token and accounts 4 and 5
        // (Trader4, Trader5), all added through their sub views.
        static string MakeHome()
        {
            // The script runs in two steps. The WBNB contract's row Id only exists after the first
            // run, and the second run needs it as the table button argument.
            string h = ProgramRun.NewHome();
            // A List<object> because AddLocalChain's result is mixed with plain command strings
            // before the whole list is handed to Run.
            var lines = new List<object> { ProgramRun.AddLocalChain(), "click ShowSubView_Action: 5" };
            foreach (string token in new[] { TokenA, Wbnb })
            {
                // Each token is looked up by address, with 3 seconds for the lookup, before it is
                // added.
                lines.AddRange(new[] { "set TextFieldAddress " + token, "click ButtonContractInfo_Action:", "wait 3", "click ButtonContractAdd_Action:" });
            }
            lines.AddRange(new[] { "click ShowSubView_Action: 7", "set TextFieldName Local DEX", "set TextFieldRouterAddress " + Router,
                "click ButtonDexInfo_Action:", "wait 2", "click ButtonDexSave_Action:", "click ShowSubView_Action: 3" });
            foreach (int i in new[] { 4, 5 })
            {
                // The address field is cleared before each import, so the account is taken from
                // the private key alone. The name becomes Trader4 or Trader5.
                lines.AddRange(new[] { "set TextFieldPrivateKey " + Key(i), "set TextFieldAddress ", "set TextFieldName Trader" + i, "click ButtonImport_Action:",
                    "set SecureTextFieldPasswordFirst " + Password, "set SecureTextFieldPassword " + Password, "click ButtonOk_Action:", "wait 1" });
            }
            ProgramRun.Run(h, lines.ToArray());
            // Query returns the scalar as text. The Id is used as-is as the argument of the
            // base-contract button.
            string wbnbId = Query(h, "CoinData.db", "select Id from Contract where Address='" + Wbnb + "'");
            ProgramRun.Run(h, "click ShowSubView_Action: 8", "click TableButtonAddBaseContract_Action: " + wbnbId);
            // These asserts run inside the Lazy factory. A home without WBNB as base token or
            // without exactly two accounts fails the first test and, through the cached exception,
            // all later ones.
            Assert.Equal("Wrapped BNB", Query(h, "BConData.db", "select Name from Contract"));
            Assert.Equal("2", Query(h, "CoinFuture.db", "select count(*) from Account"));
            return h;
        }

        /// <summary>
        /// Opens a fresh connection for each call and returns the first column of the first row as
        /// invariant text. With no row, ExecuteScalar gives null, and Convert.ToString turns that
        /// into "". Callers test for "" to detect a missing row.
        /// </summary>
        static string Query(string h, string db, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + ProgramRun.DataPath(h, db)))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // Invariant culture keeps numbers free of local separators, so the text can be
                    // compared with strings such as "2".
                    return Convert.ToString(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
        }

        // ---- the chain, read and set up with Nethereum ----

        const string PoolAbi = @"[{""constant"":true,""inputs"":[{""name"":"""",""type"":""address""},{""name"":"""",""type"":""address""}],""name"":""getPair"",""outputs"":[{""name"":"""",""type"":""address""}],""type"":""function""},
            {""constant"":true,""inputs"":[],""name"":""getReserves"",""outputs"":[{""name"":""r0"",""type"":""uint112""},{""name"":""r1"",""type"":""uint112""},{""name"":""t"",""type"":""uint32""}],""type"":""function""},
            {""constant"":true,""inputs"":[],""name"":""token0"",""outputs"":[{""name"":"""",""type"":""address""}],""type"":""function""}]";
        /// <summary>
        /// The zero address the factory's getPair returns for a pair that does not exist. It has no
        /// letters, so plain string equality with the call's result is enough.
        /// </summary>
        const string NoPair = "0x0000000000000000000000000000000000000000";

        /// <summary>
        /// Signing Web3 for account i with chain id 56, used only for sending transactions. The
        /// read helpers below build an unsigned Web3 on each call.
        /// </summary>
        static Web3 Web3Of(int i) => new Web3(new Account(Key(i), 56), Rpc);
        /// <summary>
        /// The balance in wei, converted to whole coin with FromWei's default 18 decimals.
        /// `.Result` blocks until the RPC answers.
        /// </summary>
        static decimal Coin(int i) => Web3.Convert.FromWei(new Web3(Rpc).Eth.GetBalance.SendRequestAsync(Address(i)).Result.Value);
        /// <summary>
        /// Also converts with 18 decimals. Job1 asserts that both tokens show 18 decimals in the
        /// window.
        /// </summary>
        static decimal Token(string token, int i) => Web3.Convert.FromWei(new Web3(Rpc).Eth.ERC20.GetContractService(token).BalanceOfQueryAsync(Address(i)).Result);
        /// <summary>
        /// Raw allowance in wei, always measured toward the router, because that is the only
        /// spender the window uses.
        /// </summary>
        static BigInteger Allowance(string token, int i) => new Web3(Rpc).Eth.ERC20.GetContractService(token).AllowanceQueryAsync(Address(i), Router).Result;
        /// <summary>
        /// The nonce counts sent transactions. Tests compare it before and after a run to prove
        /// that the window sent nothing.
        /// </summary>
        static BigInteger Nonce(int i) => new Web3(Rpc).Eth.Transactions.GetTransactionCount.SendRequestAsync(Address(i)).Result.Value;

        static void Approve(int i, string token, BigInteger amount)
        {
            // Sets the router allowance to exactly `amount`, so 0 revokes it. It waits for the
            // receipt and requires status 1.
            var receipt = Web3Of(i).Eth.ERC20.GetContractService(token).ApproveRequestAndWaitForReceiptAsync(Router, amount).Result;
            Assert.Equal(1UL, (ulong)receipt.Status.Value);
        }

        // WETH9 deposit: the account wraps coin into WBNB up to `atLeast`.
        static void WrapUpTo(int i, decimal atLeast)
        {
            // Wraps only the shortfall. For example, holding 0.3 WBNB with atLeast 1 sends 0.7
            // coin as the value, with a 100000 gas limit.
            decimal have = Token(Wbnb, i);
            // Already holding enough means no transaction is sent, so repeated runs do not keep
            // wrapping.
            if (have >= atLeast) return;
            var input = new TransactionInput("0xd0e30db0", Wbnb, Address(i), new HexBigInteger(100000), new HexBigInteger(Web3.Convert.ToWei(atLeast - have)));
            var receipt = Web3Of(i).Eth.TransactionManager.SendTransactionAndWaitForReceiptAsync(input).Result;
            Assert.Equal(1UL, (ulong)receipt.Status.Value);
        }

        // Account 0, which holds the Token A supply, tops the account up.
        static void TokenAUpTo(int i, decimal atLeast)
        {
            // Transfers only the shortfall. Job2 calls it with the current balance plus 5, so
            // exactly 5 Token A move.
            decimal have = Token(TokenA, i);
            if (have >= atLeast) return;
            var receipt = Web3Of(0).Eth.ERC20.GetContractService(TokenA).TransferRequestAndWaitForReceiptAsync(Address(i), Web3.Convert.ToWei(atLeast - have)).Result;
            Assert.Equal(1UL, (ulong)receipt.Status.Value);
        }

        /// <summary>
        /// Asks the factory for the Token A/WBNB pair. It returns NoPair until the pool is created.
        /// </summary>
        static string Pair() => new Web3(Rpc).Eth.GetContract(PoolAbi, Contract("factory")).GetFunction("getPair").CallAsync<string>(TokenA, Wbnb).Result;

        // The pool's reserves (Token A, WBNB) in whole tokens.
        static (decimal a, decimal b) Reserves()
        {
            var pair = new Web3(Rpc).Eth.GetContract(PoolAbi, Pair());
            // Outputs come back in ABI order: token0's reserve, then token1's, then the timestamp,
            // which is not used here.
            var r = pair.GetFunction("getReserves").CallDecodingToDefaultAsync().Result;
            decimal r0 = Web3.Convert.FromWei((BigInteger)r[0].Result), r1 = Web3.Convert.FromWei((BigInteger)r[1].Result);
            // token0 is compared case-insensitively, because the address may come back with a
            // checksum case that differs from the configured one.
            bool aFirst = string.Equals(pair.GetFunction("token0").CallAsync<string>().Result, TokenA, StringComparison.OrdinalIgnoreCase);
            // Orders the pair as (Token A, WBNB) whichever token the pair holds first.
            return aFirst ? (r0, r1) : (r1, r0);
        }

        static void AddPool()
        {
            // Climbs from the test binaries' directory until it finds a parent that holds
            // stubs/chain/addpool.js.
            string dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            while (!File.Exists(Path.Combine(dir, "stubs", "chain", "addpool.js"))) dir = Path.GetDirectoryName(dir);
            // Arguments for the node script. Job3to5's checks show the resulting pool starting at
            // 10000 Token A against 10 WBNB.
            var start = new ProcessStartInfo("node", "addpool.js tokenA 10000 10")
            {
                WorkingDirectory = Path.Combine(dir, "stubs", "chain"), UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // The script learns which node to use only from this environment variable.
            start.EnvironmentVariables["CHAIN_RPC"] = Rpc;
            using (var p = Process.Start(start))
            {
                // Both streams are read to the end before waiting, and their combined text becomes
                // the failure message if the exit code is not 0.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output);
            }
        }

        static void EnsurePool()
        {
            // Adds the pool only when it is missing, so the tests after Job3to5 also work when run
            // on their own.
            if (Pair() == NoPair) AddPool();
        }

        // ---- what the program printed ----

        // The blocks printed by each `show`.
        static List<string> Shows(string output)
        {
            // Splits at each echoed "> show" line, with an optional CR. Skip(1) drops what came
            // before the first show, so shows[k] is everything after the k-th show up to the next
            // one, including later commands' output.
            return Regex.Split(output, @"^> show\r?$", RegexOptions.Multiline).Skip(1).ToList();
        }

        static string Field(string shown, string outlet)
        {
            // Takes the first line of the form two spaces, outlet, colon, then a quoted value
            // without inner quotes, and returns what is between the quotes. A missing field fails
            // with the whole block in the message.
            var m = Regex.Match(shown, "^  " + outlet + @": ""([^""]*)""", RegexOptions.Multiline);
            Assert.True(m.Success, outlet + " in\n" + shown);
            return m.Groups[1].Value;
        }

        // The rows of an array in a shown block, each as property -> text.
        static List<Dictionary<string, string>> Rows(string shown, string array = "lPPutUpModelArray")
        {
            // An absent array header and an empty array both give an empty list, which is what the
            // Assert.Empty checks rely on.
            var rows = new List<Dictionary<string, string>>();
            bool inside = false;
            foreach (string line in shown.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                // Reading starts at the array's header line at two-space indent.
                if (line.StartsWith("  " + array + ":")) { inside = true; continue; }
                if (!inside) continue;
                // The first line that is not an indented "[n]" row ends the array.
                if (!line.StartsWith("    [")) break;
                // Everything after the first ']' is split on double spaces, and each piece is
                // split at its first '='. For example, "    [0] Name=Trader4  State=1" becomes
                // Name→Trader4, State→1. Pieces without '=' are dropped, and a repeated name makes
                // ToDictionary throw.
                rows.Add(line.Substring(line.IndexOf(']') + 1).Split(new[] { "  " }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(kv => kv.Trim().Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2).ToDictionary(kv => kv[0], kv => kv[1]));
            }
            return rows;
        }

        /// <summary>
        /// Invariant culture with Float style allows a '.' point and an exponent but no thousands
        /// separators.
        /// </summary>
        static decimal Dec(string text) => decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        // The LP window with Token A chosen and the pool viewed.
        static readonly string[] OpenWindowAndViewPool = { "click ToolBarLPAuto_Action:", "set ComboBoxContractA Token A", "wait 1", "click ButtonLPInfo_Action:", "wait 1" };

        // Stops the pool view and with it the workers: the threads of a run outlive it in the test process.
        static readonly string[] StopViewingPool = { "click ButtonLPInfo_Action:", "1001" };

        /// <summary>
        /// Script lines for one buy order: account, paying token, amount, 10 % slippage, loop
        /// count, market flag as 1 or 0, limit price, then the place button. Defaults are price "0"
        /// and 3 loops.
        /// </summary>
        static string[] Buy(string account, string payWith, string amount, bool market, string price = "0", int loops = 3)
        {
            return new[] { "set ComboBoxAccount " + account, "set ComboBoxBuyTokenB " + payWith, "set TextFieldBuyAmountB " + amount,
                "set TextFieldBuySlippage 10", "set TextFieldBuyLoopSwapCount " + loops, "set CheckBoxBuyMarketOrder " + (market ? 1 : 0),
                "set TextFieldBuyPriceA " + price, "click ButtonPutUpBuy_Action:" };
        }

        static string[] Sell(string account, string amount, bool market, string price = "0", int loops = 3)
        {
            // Sells always take WBNB. Only the amount of Token A, market or limit, price and loop
            // count vary.
            return new[] { "set ComboBoxAccount " + account, "set ComboBoxSellTokenB WBNB", "set TextFieldSellAmountA " + amount,
                "set TextFieldSellSlippage 10", "set TextFieldLoopSwapCount " + loops, "set CheckBoxSellMarketOrder " + (market ? 1 : 0),
                "set TextFieldSellPriceA " + price, "click ButtonPutUpSell_Action:" };
        }

        /// <summary>
        /// Prices go into text fields with a '.' point whatever the machine culture is.
        /// </summary>
        static string P(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        // ---- the jobs ----

        [Fact]
        public void Job1_WindowTakesChainDexTokensAndAccountFromTheViewsRefreshesThemAndSwitchesTheRpcNode()
        {
            // shows[0] is right after opening, [1] after choosing Token A, [2] after switching to
            // Trader5, and [3] after zeroing both gas prices and refreshing gas and balances. The
            // RPC sheet then adds the same node with a trailing slash.
            string h = home.Value;
            // The node's gas price in gwei, which the window's gas fields are expected to show.
            decimal gasPrice = Web3.Convert.FromWei(new Web3(Rpc).Eth.GasPrice.SendRequestAsync().Result.Value, Nethereum.Util.UnitConversion.EthUnit.Gwei);
            string output = ProgramRun.Run(h, "click ToolBarLPAuto_Action:", "wait 1", "show",
                "set ComboBoxContractA Token A", "wait 2", "show",
                "set ComboBoxAccount Trader5", "wait 1", "show",
                "set TextFieldBuyGasPrice 0", "set TextFieldSellGasPrice 0", "click ButtonBuyGasPriceRefresh_Action:", "wait 1",
                "click ButtonTokenBalanceRefresh_Action:", "wait 1", "show",
                "click ButtonRpcMore_Action:", "click ButtonAdd_Action:", "set TextFieldRpcName second", "set TextFieldRpcUrl " + Rpc + "/",
                "click ButtonOk_Action:", "click ButtonClose_Action:", "windows");
            var shows = Shows(output);

            string first = shows[0];
            Assert.Equal("Local", Field(first, "ComboBoxChain"));
            // The DEX combo line carries more text after its closing quote, so it is matched to
            // the end of the line instead of through Field.
            Assert.StartsWith("Local DEX\" selected", Regex.Match(first, "ComboBoxDex: \"(.*)").Groups[1].Value);
            Assert.Equal("Wrapped BNB", Field(first, "ComboBoxContractB"));
            Assert.Equal("18", Field(first, "TextFieldUnitDecimalB"));
            Assert.Equal("Trader4", Field(first, "ComboBoxAccount"));
            // Opening the window picks Trader4 and fills its coin and WBNB balances without any
            // click.
            Assert.Equal(Coin(4), Dec(Field(first, "TextFieldChainBalance")));
            Assert.Equal(Token(Wbnb, 4), Dec(Field(first, "TextFieldTokenBBalance")));
            Assert.Equal(gasPrice, Dec(Field(first, "TextFieldBuyGasPrice")));
            Assert.Equal("18", Field(shows[1], "TextFieldUnitDecimalA"));
            Assert.Equal(Token(TokenA, 4), Dec(Field(shows[1], "TextFieldTokenBalance")));
            // Both the show after switching accounts and the one after the refresh must match
            // Trader5's balances on chain.
            foreach (string shown in new[] { shows[2], shows[3] })
            {
                Assert.Equal(Coin(5), Dec(Field(shown, "TextFieldChainBalance")));
                Assert.Equal(Token(TokenA, 5), Dec(Field(shown, "TextFieldTokenBalance")));
                Assert.Equal(Token(Wbnb, 5), Dec(Field(shown, "TextFieldTokenBBalance")));
            }
            // Gas prices zeroed just before show 3 are back at the node's value, so the refresh
            // button filled both buy and sell.
            Assert.Equal(gasPrice, Dec(Field(shows[3], "TextFieldBuyGasPrice")));
            Assert.Equal(gasPrice, Dec(Field(shows[3], "TextFieldSellGasPrice")));

            // The node added in the RPC sheet, chosen there, becomes the chain's URL.
            string node = Query(h, "CoinData.db", "select Id from MoreChain where Url='" + Rpc + "/'");
            // The trailing slash makes the added node's URL differ from the chain's, so this
            // lookup finds only the added row. An empty result means no row.
            Assert.NotEqual("", node);
            // The buy gas price is zeroed before the node is chosen. Seeing it equal to the node's
            // value again in the show proves that the switch fetched it anew.
            output = ProgramRun.Run(h, "click ToolBarLPAuto_Action:", "wait 1", "set TextFieldBuyGasPrice 0",
                "click ButtonRpcMore_Action:", "click RadioButton_Action: " + node, "click ButtonOk_Action:", "wait 1", "show");
            Assert.Equal(Rpc + "/", Query(h, "CoinData.db", "select Url from Chain"));
            // The added node is stored under the chain as its parent.
            Assert.Equal(Query(h, "CoinData.db", "select Id from Chain"), Query(h, "CoinData.db", "select ParentId from MoreChain where Id='" + node + "'"));
            Assert.Equal(gasPrice, Dec(Field(Shows(output)[0], "TextFieldBuyGasPrice")));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void Job2_MarketAccountWindowChoosesTheTradingAccountsOneOrderEach()
        {
            // The transfer action runs inside the script, between the two batch queries, and fills
            // `before` at that point through the closure.
            string h = home.Value;
            decimal[] before = null;
            // Between two queries account 0 sends Trader4 coin and Trader5 Token A.
            Action transfer = () =>
            {
                before = new[] { Coin(4), Coin(5), Token(TokenA, 4), Token(TokenA, 5) };
                // Exactly 1 coin to Trader4. The assert on Coin(4) below checks that it landed.
                Web3Of(0).Eth.GetEtherTransferService().TransferEtherAndWaitForReceiptAsync(Address(4), 1m).Wait();
                TokenAUpTo(5, before[3] + 5);
            };
            string[] query = { "click ButtonBatchChainBalance_Action:", "click ButtonBatchTokenBalance_Action:", "wait 2", "show" };
            // shows[0] is the first batch query, [1] the second, [2] after choosing account row 1
            // and OK, [3] after placing one limit sell, and [4] after clearing all choices.
            string output = ProgramRun.Run(h, "click ToolBarLPAuto_Action:", "set ComboBoxContractA Token A", "wait 1", "click ButtonLPInfo_Action:", "wait 1",
                "click ButtonLoadMarketAccount_Action:", query, transfer, query,
                "set accountModelArray.1.IsChoice 1", "click TableCheckBoxChoice_Action: 1", "click ButtonOk_Action:", "show",
                "set TextFieldSellAmountA 1", "set CheckBoxSellMarketOrder 0", "set TextFieldSellPriceA 1000", "click ButtonPutUpSell_Action:", "wait 1", "show",
                "click ButtonLoadMarketAccount_Action:", "click CheckBoxIsAllChoice_Action: 0", "click ButtonOk_Action:", "show", StopViewingPool);
            var shows = Shows(output);

            Assert.StartsWith("WinMarketAccountController", shows[0].TrimStart());
            var accounts = Rows(shows[0], "accountModelArray");
            Assert.Equal(new[] { "Trader4", "Trader5" }, accounts.Select(r => r["Name"]));
            // Before any change, the market account sheet has Trader4 chosen and Trader5 not.
            Assert.Equal(new[] { "True", "False" }, accounts.Select(r => r["IsChoice"]));
            // The first query's coin and Token A balances, in the order [coin4, coin5, A4, A5],
            // equal the values read just before the transfer, so that query saw the chain before
            // it.
            Assert.Equal(before, accounts.Select(r => Dec(r["ChainBalance"])).Concat(accounts.Select(r => Dec(r["TokenBalance"]))));
            // The next click queries again.
            accounts = Rows(shows[1], "accountModelArray");
            Assert.Equal(new[] { Coin(4), Coin(5) }, accounts.Select(r => Dec(r["ChainBalance"])));
            Assert.Equal(new[] { Token(TokenA, 4), Token(TokenA, 5) }, accounts.Select(r => Dec(r["TokenBalance"])));
            // Proves that the transfer changed the chain, so matching shows[1] with current
            // balances really shows a second query.
            Assert.Equal(before[0] + 1, Coin(4));
            // With both accounts chosen, the window counts 2 accounts.
            Assert.Equal("2", Field(shows[2], "TextFieldTotalAccountCount"));
            // One sell order per chosen account, in account order.
            var orders = Rows(shows[3]);
            Assert.Equal(new[] { "Trader4", "Trader5" }, orders.Select(r => r["Name"]));
            // The shown address is lowercased and compared with the configured address as given.
            Assert.Equal(new[] { Address(4), Address(5) }, orders.Select(r => r["Address"].ToLowerInvariant()));
            // Shown allowances are in whole tokens. ToWei turns them back into wei to compare with
            // the raw on-chain value.
            Assert.Equal(new[] { Allowance(TokenA, 4), Allowance(TokenA, 5) }, orders.Select(r => Web3.Convert.ToWei(Dec(r["TokenAAllowance"]))));
            // Nothing chosen: the window hands nothing back.
            Assert.Equal("2", Field(shows[4], "TextFieldTotalAccountCount"));
        }

        [Fact]
        public void Job3to5_BuyOrdersPlacedBeforeThePoolExistsFillOnceItIsCreatedThenASellFills()
        {
            string h = home.Value;
            // The test creates the pool itself while orders wait, so it cannot run on a chain that
            // already has one.
            Assert.True(Pair() == NoPair, "the Token A/WBNB pool exists already: the grab needs a chain where it does not");
            WrapUpTo(4, 1);
            // With WBNB allowance reset to 0, the creator thread below can only start once the
            // window's approve button has set a nonzero allowance.
            Approve(4, Wbnb, 0);
            // Snapshot before the run. Every balance check below is a difference from these
            // values.
            decimal coin4 = Coin(4), coin5 = Coin(5), wbnb4 = Token(Wbnb, 4), wbnb5 = Token(Wbnb, 5), a4 = Token(TokenA, 4), a5 = Token(TokenA, 5);

            // The pool is created once Trader4 has approved WBNB for the router from the window, after the orders are placed.
            Exception poolError = null;
            var creator = new Thread(() =>
            {
                try
                {
                    // Polls every 100 ms, up to 600 times (about 60 s). After that it adds the
                    // pool anyway, and the later asserts report the outcome.
                    for (int i = 0; i < 600 && Allowance(Wbnb, 4) == 0; i++) Thread.Sleep(100);
                    AddPool();
                }
                catch (Exception e) { poolError = e; }
            });
            creator.Start();
            // shows[0] is after viewing the absent pool, [1] after placing two market buys and
            // starting, [2] after Trader4's WBNB approve and 30 s for the pool and the fills, [3]
            // after Trader5's Token A approve and a one-loop market sell of 30, and [4] after
            // stopping the view.
            string output = ProgramRun.Run(h, OpenWindowAndViewPool, "show",
                Buy("Trader4", "WBNB", "0.1", true), Buy("Trader5", "BNB", "0.1", true),
                "click ButtonPutUpBuyStart_Action:", "wait 1", "show",
                "click TableButtonTokenBApprove_Action: 1", "1001", "wait 30", "show",
                "click TableButtonTokenAApprove_Action: 2", "1001", "wait 2",
                Sell("Trader5", "30", true, "0", 1), "click ButtonPutUpSellStart_Action:", "wait 30", "show",
                StopViewingPool, "show");
            creator.Join();
            Assert.Null(poolError);
            var shows = Shows(output);

            // Before the pool: "no pool yet", the orders wait (-1).
            Assert.Equal("未创建池子", Field(shows[0], "TextFieldLPAddress"));
            var waiting = Rows(shows[1]);
            Assert.Equal(new[] { "Trader4", "Trader5" }, waiting.Select(r => r["Name"]));
            // The WBNB-paid order shows SwapType 0 and the BNB-paid one SwapType 1.
            Assert.Equal(new[] { "0", "1" }, waiting.Select(r => r["SwapType"]));
            Assert.All(waiting, r => Assert.Equal("-1", r["State"]));

            // Once it exists: its address, price and reserves; both buys filled with a hash.
            string filled = shows[2];
            Assert.Equal(Pair().ToLowerInvariant(), Field(filled, "TextFieldLPAddress").ToLowerInvariant());
            // Each filled buy's hash must have a successful receipt sent from that row's own
            // address.
            foreach (var row in Rows(filled))
            {
                Assert.Equal("1", row["State"]);
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d", row["DealTime"]);
                var receipt = new Web3(Rpc).Eth.Transactions.GetTransactionReceipt.SendRequestAsync(row["TranHash"]).Result;
                Assert.Equal(1UL, (ulong)receipt.Status.Value);
                Assert.Equal(row["Address"].ToLowerInvariant(), receipt.From.ToLowerInvariant());
            }
            var (reserveA, reserveB) = Reserves();
            // The reserves in shows[2] were printed before Trader5 sold 30 Token A, so the 30 is
            // added back to Trader5's current balance.
            decimal got4 = Token(TokenA, 4) - a4, got5 = Token(TokenA, 5) - a5 + 30;
            Assert.True(got4 > 0 && got5 > 0, got4 + " " + got5);
            // The pool began with 10000 Token A and lost what both buys received.
            Assert.Equal(10000 - got4 - got5, Dec(Field(filled, "TextFieldTokenAReserves")));
            // 10 WBNB plus 0.1 from each buy gives 10.2.
            Assert.Equal(10.2m, Dec(Field(filled, "TextFieldTokenBReserves")));
            // The price is WBNB per Token A from the shown reserves, compared to 12 decimal
            // places.
            Assert.Equal(10.2m / (10000 - got4 - got5), Dec(Field(filled, "TextFieldTokenAPrice")), 12);
            // The window's approve amount, less the 0.1 WBNB the router drew for Trader4's buy.
            Assert.Equal(18000000000000000000m - 0.1m, Web3.Convert.FromWei(Allowance(Wbnb, 4)));

            // The sell: Trader5's 30 TKA for WBNB.
            var sold = Rows(shows[3]);
            // Two buys plus the sell. The sell is the third row.
            Assert.Equal(3, sold.Count);
            Assert.Equal("卖", sold[2]["BuyOrSell"]);
            Assert.Equal("1", sold[2]["State"]);

            // Balances: Trader4 paid 0.1 WBNB, Trader5 0.1 BNB and gas; the pool holds what they did not.
            Assert.Equal(wbnb4 - 0.1m, Token(Wbnb, 4));
            // Trader5 paid 0.1 BNB plus less than 0.01 in gas.
            Assert.True(coin5 - Coin(5) > 0.1m && coin5 - Coin(5) < 0.11m);
            // Trader4 paid in WBNB, so its coin falls only by gas.
            Assert.True(coin4 - Coin(4) < 0.01m);
            // Current reserves include the sell: A gained 30, and B lost exactly the WBNB that
            // Trader5 received.
            Assert.Equal(10000 - got4 - got5 + 30, reserveA);
            Assert.Equal(10.2m - (Token(Wbnb, 5) - wbnb5), reserveB);

            // The same button stops the view.
            Assert.Equal("", Field(shows[4], "TextFieldLPAddress"));
        }

        [Fact]
        public void Job4_PlacingOrdersAlertsWithoutThePoolViewAGasPriceOrAnAmount()
        {
            string h = home.Value;
            // Two placings before the pool is viewed, two with zero gas prices, two with zero
            // amounts after the gas refresh, then both start buttons with no orders. Each is
            // answered with "1000".
            string output = ProgramRun.Run(h, "click ToolBarLPAuto_Action:", "set ComboBoxContractA Token A", "wait 1",
                "set TextFieldBuyAmountB 0.1", "click ButtonPutUpBuy_Action:", "1000",
                "set TextFieldSellAmountA 1", "click ButtonPutUpSell_Action:", "1000",
                "click ButtonLPInfo_Action:", "wait 1",
                "set TextFieldBuyGasPrice 0", "click ButtonPutUpBuy_Action:", "1000",
                "set TextFieldSellGasPrice 0", "click ButtonPutUpSell_Action:", "1000",
                "click ButtonBuyGasPriceRefresh_Action:", "wait 1",
                "set TextFieldBuyAmountB 0", "click ButtonPutUpBuy_Action:", "1000",
                "set TextFieldSellAmountA 0", "click ButtonPutUpSell_Action:", "1000",
                "click ButtonPutUpBuyStart_Action:", "1000", "click ButtonPutUpSellStart_Action:", "1000", "show", StopViewingPool);

            // Cuts off at the last pool button click, which belongs to StopViewingPool, so only
            // the placing steps' alerts count.
            string placing = output.Substring(0, output.LastIndexOf("> click ButtonLPInfo_Action:"));
            // Alert lines look like "alert <title>: <message> |". Only the trimmed message is
            // kept.
            var alerts = Regex.Matches(placing, "^alert [^|]*: ([^|]*) \\|", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
            // Eight alerts in this order: two per failing situation, buy then sell.
            Assert.Equal(new[] { "请点击查看池子后下单！", "请点击查看池子后下单！", "请确认GasPrice值！", "请确认GasPrice值！",
                "请输入买入数量！", "请输入卖出量！", "请先挂买单！", "请先挂卖单！" }, alerts);
            // No step placed an order.
            Assert.Empty(Rows(Shows(output)[0]));
        }

        [Fact]
        public void Job5and6_LimitOrdersWaitForThePoolPriceThenFillACancelledOneStays()
        {
            string h = home.Value;
            EnsurePool();
            // Trader4 gets WBNB, Trader5 Token A, and both approve the router ahead of time, so no
            // approve is needed in the window.
            WrapUpTo(4, 0.5m);
            TokenAUpTo(5, 100);
            Approve(4, Wbnb, Web3.Convert.ToWei(100));
            Approve(5, TokenA, Web3.Convert.ToWei(1000));
            decimal coin5 = Coin(5), wbnb4 = Token(Wbnb, 4), wbnb5 = Token(Wbnb, 5), a4 = Token(TokenA, 4), a5 = Token(TokenA, 5);
            var (ra, rb) = Reserves();
            // WBNB per Token A. For example, reserves of 10000 and 10 give 0.001, so the near buys
            // are limited at 0.000995, the far buy at 0.0005 and the sell at 0.001005.
            decimal price = rb / ra;

            // Limit buys just under the price (Trader5's cancelled) and one far under it that keeps the buy worker running,
            // a limit sell just over it; then Trader5's market sell lowers the price and Trader4's market buy lifts it.
            string output = ProgramRun.Run(h, OpenWindowAndViewPool,
                Buy("Trader4", "WBNB", "0.02", false, P(price * 0.995m), 1),
                Buy("Trader5", "BNB", "0.02", false, P(price * 0.995m), 1), "click TableButtonCancel_Action: 2", "1001",
                Buy("Trader5", "BNB", "0.02", false, P(price / 2), 1),
                Sell("Trader5", "5", false, P(price * 1.005m), 1),
                "click ButtonPutUpBuyStart_Action:", "click ButtonPutUpSellStart_Action:", "wait 2", "show",
                Sell("Trader5", "60", true), "wait 30",
                Buy("Trader4", "WBNB", "0.3", true), "wait 30", "show", StopViewingPool);
            var shows = Shows(output);

            var waiting = Rows(shows[0]);
            // Rows are Trader4's near buy, Trader5's cancelled buy (9), the far buy, then the
            // sell. The ones still waiting show -1.
            Assert.Equal(new[] { "-1", "9", "-1", "-1" }, waiting.Select(r => r["State"]));
            // All four are limit orders, so OrderType is 2 on every row.
            Assert.Equal(new[] { "2", "2", "2", "2" }, waiting.Select(r => r["OrderType"]));
            // The sell's WBNB amount is derived as amount times price, to 12 places.
            Assert.Equal(Dec(waiting[3]["AmountA"]) * Dec(waiting[3]["PriceA"]), Dec(waiting[3]["AmountB"]), 12);
            var done = Rows(shows[1]);
            // The market sell (row 5) lowered the price enough for Trader4's near buy, and the
            // market buy (row 6) lifted it above the limit sell. The cancelled and far buys stay
            // as they were.
            Assert.Equal(new[] { "1", "9", "-1", "1", "1", "1" }, done.Select(r => r["State"]));
            // The cancelled order never ran a single swap.
            Assert.Equal("0", done[1]["LoopedSwapCount"]);

            // Trader4 paid 0.02 + 0.3 WBNB, Trader5 sold 65 TKA and paid no BNB but gas; the pool holds the rest.
            Assert.Equal(wbnb4 - 0.32m, Token(Wbnb, 4));
            // 60 from the market sell plus 5 from the limit sell.
            Assert.Equal(a5 - 65, Token(TokenA, 5));
            Assert.True(coin5 - Coin(5) < 0.01m, (coin5 - Coin(5)).ToString());
            // What each side received from the pool, measured from the snapshot.
            decimal got4 = Token(TokenA, 4) - a4, got5 = Token(Wbnb, 5) - wbnb5;
            Assert.True(got4 > 0 && got5 > 0, got4 + " " + got5);
            // The pool gained 65 Token A and 0.32 WBNB and lost what the two traders received.
            // Both pairs of values are compared exactly.
            Assert.Equal((ra - got4 + 65, rb + 0.32m - got5), Reserves());
        }

        [Fact]
        public void Job6_CancelAllBuysOrSellsStopAWorkerAndDeleteAllOrders()
        {
            string h = home.Value;
            EnsurePool();
            var (ra, rb) = Reserves();
            decimal price = rb / ra;
            // Nonces before the run. Nothing in the run may send a transaction.
            BigInteger nonce4 = Nonce(4), nonce5 = Nonce(5);

            // shows[0] is after both workers start, [1] after the buy start button is clicked
            // again, [2] after the sell worker stops, two market orders are added and all buys are
            // cancelled, [3] after all sells are cancelled, [4] after restarting both, and [5]
            // after deleting everything.
            string output = ProgramRun.Run(h, OpenWindowAndViewPool,
                Buy("Trader4", "WBNB", "0.01", false, P(price / 2), 1), Sell("Trader5", "1", false, P(price * 2), 1),
                "click ButtonPutUpBuyStart_Action:", "click ButtonPutUpSellStart_Action:", "wait 1", "show",
                "click ButtonPutUpBuyStart_Action:", "1001", "show", "click ButtonPutUpSellStart_Action:", "1001",
                Buy("Trader4", "WBNB", "0.01", true), Sell("Trader5", "1", true),
                "click ButtonBuyAllCancel_Action:", "1001", "show",
                "click ButtonSellAllCancel_Action:", "show",
                "click ButtonPutUpBuyStart_Action:", "click ButtonPutUpSellStart_Action:", "wait 2", "show",
                "click ButtonAllPutUpDelete_Action:", "1001", "show", StopViewingPool);
            var shows = Shows(output);

            Assert.Equal(new[] { "-1", "-1" }, Rows(shows[0]).Select(r => r["State"]));
            // Stopping the running buy worker cancels its orders, not the sell worker's.
            Assert.Equal(new[] { "9", "-1" }, Rows(shows[1]).Select(r => r["State"]));
            // Row order is limit buy, limit sell, market buy, market sell. Cancelling all buys
            // leaves only the market sell waiting.
            Assert.Equal(new[] { "9", "9", "9", "-1" }, Rows(shows[2]).Select(r => r["State"]));
            // Cancelling all sells, without an answer line, leaves every row cancelled.
            Assert.Equal(new[] { "9", "9", "9", "9" }, Rows(shows[3]).Select(r => r["State"]));
            // Started again, the workers find nothing to run.
            Assert.Equal(new[] { "9", "9", "9", "9" }, Rows(shows[4]).Select(r => r["State"]));
            // Deleting all orders clears the table.
            Assert.Empty(Rows(shows[5]));
            // The confirmations asked during cancel and delete appeared in the output.
            Assert.Contains("挂单运行中是否全部取消吗？", output);
            Assert.Contains("您确定要全部取消删除吗？", output);
            // Unchanged nonces and reserves: the limits were far from the price and the market
            // orders were cancelled before any worker ran them.
            Assert.Equal(nonce4, Nonce(4));
            Assert.Equal(nonce5, Nonce(5));
            Assert.Equal((ra, rb), Reserves());
        }
        [Fact]
        public void Job7_BatchQueriesRowAllowancesAndAnApproveMatchTheChain()
        {
            string h = home.Value;
            // Token A allowances set to 7 for Trader4 and 0 for Trader5 before the window reads
            // them.
            Approve(4, TokenA, Web3.Convert.ToWei(7));
            Approve(5, TokenA, 0);
            BigInteger nonce4 = Nonce(4);
            // shows[0] is after placing a WBNB buy for both accounts and viewing row 1's
            // allowances, [1] after the four batch queries, and [2] after approving Token A on row
            // 2.
            string output = ProgramRun.Run(h, OpenWindowAndViewPool,
                "click ButtonLoadMarketAccount_Action:", "click CheckBoxIsAllChoice_Action: 1", "click ButtonOk_Action:",
                "set ComboBoxBuyTokenB WBNB", "set TextFieldBuyAmountB 0.01", "set CheckBoxBuyMarketOrder 0", "set TextFieldBuyPriceA 0",
                "click ButtonPutUpBuy_Action:", "wait 1", "click TableButtonViewApprove_Action: 1", "wait 1", "show",
                "click ButtonBatchChainBalance_Action:", "wait 1", "click ButtonBatchTokenABalance_Action:", "wait 1",
                "click ButtonBatchTokenBBalance_Action:", "wait 1", "click ButtonBatchTokenAAllowance_Action:", "wait 1", "show",
                "click TableButtonTokenAApprove_Action: 2", "1001", "wait 2", "show", StopViewingPool);
            var shows = Shows(output);

            // The orders' B allowances come with them; one row's allowances on request.
            var viewed = Rows(shows[0]);
            // Only row 1 was viewed. Row 2 still shows -1 for Token A.
            Assert.Equal(new[] { "7", "-1" }, viewed.Select(r => r["TokenAAllowance"]));
            Assert.Equal(new[] { Allowance(Wbnb, 4), Allowance(Wbnb, 5) }, viewed.Select(r => Web3.Convert.ToWei(Dec(r["TokenBAllowance"]))));
            var queried = Rows(shows[1]);
            Assert.Equal(new[] { Coin(4) }, queried.Take(1).Select(r => Dec(r["Balance"])));
            // Trader5's shown balance may exceed the current one, because the approve on its row
            // later paid gas.
            Assert.True(Dec(queried[1]["Balance"]) >= Coin(5), queried[1]["Balance"]);
            Assert.Equal(new[] { Token(TokenA, 4), Token(TokenA, 5) }, queried.Select(r => Dec(r["TokenABalance"])));
            Assert.Equal(new[] { Token(Wbnb, 4), Token(Wbnb, 5) }, queried.Select(r => Dec(r["TokenBBalance"])));
            // The batch allowance query fills row 2 with the real 0.
            Assert.Equal(new[] { "7", "0" }, queried.Select(r => r["TokenAAllowance"]));
            // The approve on Trader5's row.
            Assert.Equal(Web3.Convert.ToWei(18000000000000000000m), Allowance(TokenA, 5));
            // The row shows the new allowance in whole tokens.
            Assert.Equal("18000000000000000000", Rows(shows[2])[1]["TokenAAllowance"]);
            // The approve was made by Trader5, so Trader4 sent nothing.
            Assert.Equal(nonce4, Nonce(4));
        }

        [Fact]
        public void Job8_ExplorerAlertsForAnEmptyHashOrAnEmptyExplorer()
        {
            // A fresh home, so the empty explorer does not touch the shared one.
            string h = ProgramRun.NewHome();
            // The chain is added with its explorer field set empty. The first button click has no
            // hash, and the second has a hash but no explorer.
            string output = ProgramRun.Run(h, ProgramRun.AddLocalChain().Select(l => l.StartsWith("set TextFieldChainExplorer") ? "set TextFieldChainExplorer " : l).ToArray(),
                "click ToolBarLPAuto_Action:", "click TableButtonTransHashToExplorer_Action:", "1000",
                "click TableButtonTransHashToExplorer_Action: 0x4e79a23edc0809a950f2930475e64b5a2b4296477110a7acce5675153c1673ea", "1000");
            // Confirms that the chain was stored without an explorer, so the second alert comes
            // from that and not from the hash.
            Assert.Equal("", Query(h, "CoinData.db", "select ChainExplorer from Chain"));
            var alerts = Regex.Matches(output, "^alert [^|]*: ([^|]*) \\|", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
            // One alert per click, in click order.
            Assert.Equal(new[] { "哈希值为空!", "区块链浏览器URL为空!" }, alerts);
        }
    }
}

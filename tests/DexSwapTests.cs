/*
 * Trades on a local Token B / WBNB pool through the program's auto DEX window and checks the
 * results against the chain. The Home fixture builds one home shared by every test in the class.
 * It saves the local chain, the router as LocalSwap, Token B and WBNB, imports accounts 6 and 7,
 * sets WBNB as base token, and creates the pool with a node script when the factory reports none.
 * Each test runs a script built from Open, BothTraders, ViewPool and StopPool. It then parses the
 * last show with Field and Orders, and compares it with balances, reserves, allowances and
 * transactions read through Nethereum, blocking on .Result. Because the home and the chain outlive
 * each test, the tests compare before/after differences rather than fixed balances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using Mono.Data.Sqlite;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using Xunit;

namespace Web3Tool.Tests
{
    /// <summary>
    /// The DEX auto swap window (ToolBarAutoDex_Action:) on the Token B / WBNB pool, trading with deployed accounts 6 and 7.
    /// </summary>
    public class DexSwapTests : IClassFixture<DexSwapTests.Home>
    {
        // A home with the local chain, its router, Token B and WBNB, WBNB as base token and accounts 6 and 7, made in the app's own views.
        public class Home
        {
            /// <summary>
            /// The field is initialised before the constructor body runs, so the setup script
            /// writes into a new home.
            /// </summary>
            public readonly string Path = ProgramRun.NewHome();

            public Home()
            {
                var c = ProgramRun.Chain["contracts"];
                // The list holds both the command array from AddLocalChain and single commands,
                // and is passed to Run as one array.
                var script = new List<object> { ProgramRun.AddLocalChain(),
                    "click ShowSubView_Action: 7", "set TextFieldRouterAddress " + c["router"], "set TextFieldName LocalSwap",
                    "click ButtonDexInfo_Action:", "wait 1", "click ButtonDexSave_Action:",
                    "click ShowSubView_Action: 5", "set TextFieldAddress " + c["tokenB"], "click ButtonContractInfo_Action:", "wait 1",
                    "click ButtonContractAdd_Action:", "set TextFieldAddress " + c["wbnb"], "click ButtonContractInfo_Action:", "wait 1",
                    "click ButtonContractAdd_Action:" };
                // Each trader is imported on view 3 by private key under the name traderN, with
                // the same password typed twice.
                foreach (int i in new[] { 6, 7 })
                {
                    script.AddRange(new[] { "click ShowSubView_Action: 3", "set TextFieldPrivateKey " + Key(i), "set TextFieldName trader" + i,
                        "click ButtonImport_Action:", "set SecureTextFieldPasswordFirst abcd1234", "set SecureTextFieldPassword abcd1234", "click ButtonOk_Action:" });
                }
                ProgramRun.Run(Path, script.ToArray());
                // WBNB's Id exists only after the first run saved it, so making it a base token on
                // view 8 needs a second run.
                string wbnbId = Query(this, "CoinData.db", "select Id from Contract where Address='" + c["wbnb"] + "'");
                ProgramRun.Run(Path, "click ShowSubView_Action: 8", "click TableButtonAddBaseContract_Action: " + wbnbId);

                // The factory is asked for the pair of the two padded addresses; a zero first word
                // means no pool yet. The node script then runs from the repository root with
                // CHAIN_RPC. Its output is read to the end before WaitForExit so a full pipe
                // cannot stall it.
                if (Word(Call((string)c["factory"], "0xe6a43905" + Pad((string)c["tokenB"]) + Pad((string)c["wbnb"])), 0).IsZero)
                {
                    var node = Process.Start(new ProcessStartInfo("node", "stubs/chain/addpool.js tokenB") { WorkingDirectory = Root, UseShellExecute = false,
                        RedirectStandardOutput = true, EnvironmentVariables = { ["CHAIN_RPC"] = Rpc } });
                    node.StandardOutput.ReadToEnd();
                    node.WaitForExit();
                }
            }
        }

        readonly Home home;
        /// <summary>
        /// xUnit passes the same Home instance to every test in the class.
        /// </summary>
        public DexSwapTests(Home home) { this.home = home; }

        static string Rpc => (string)ProgramRun.Chain["rpcUrl"];
        static string Contract(string name) => (string)ProgramRun.Chain["contracts"][name];
        static string Addr(int i) => (string)ProgramRun.Chain["accounts"][i]["address"];
        static string Key(int i) => (string)ProgramRun.Chain["accounts"][i]["privateKey"];
        static string Root
        {
            get
            {
                // Climbs from the test's base directory until stubs/chain/deployed.json is found.
                // TrimEnd('/') makes GetDirectoryName go up a level rather than only drop a
                // trailing slash.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(System.IO.Path.Combine(dir, "stubs", "chain", "deployed.json"))) dir = System.IO.Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }
        /// <summary>
        /// Pad drops "0x", lower-cases and left-pads to one 64-digit word; a 40-digit address gets
        /// 24 leading zeros.
        /// </summary>
        static string Pad(string address) => address.Substring(2).ToLower().PadLeft(64, '0');

        /// <summary>
        /// A read-only eth_call with raw calldata, returning the hex result.
        /// </summary>
        static string Call(string to, string data) => new Web3(Rpc).Eth.Transactions.Call.SendRequestAsync(new CallInput(data, to)).Result;
        /// <summary>
        /// Word i takes hex digits 2+64i to 65+64i, so word 1 starts after "0x" and the first 64
        /// digits. The leading "0" keeps a high first digit from parsing as negative.
        /// </summary>
        static BigInteger Word(string hex, int i) => BigInteger.Parse("0" + hex.Substring(2 + 64 * i, 64), System.Globalization.NumberStyles.HexNumber);
        /// <summary>
        /// Substring(26) skips "0x" and the 24 padding zeros of the returned word, leaving the
        /// 40-digit pair address.
        /// </summary>
        static string Pair => "0x" + Call(Contract("factory"), "0xe6a43905" + Pad(Contract("tokenB")) + Pad(Contract("wbnb"))).Substring(26);
        // The pool's reserves: (Token B, WBNB).
        static (decimal, decimal) Reserves()
        {
            // The two reserves come back as words 0 and 1 in the pair's own token order.
            string r = Call(Pair, "0x0902f1ac");
            // A second call's first word is compared with Token B's padded address to learn
            // whether Token B is the pair's first token.
            bool tokenBFirst = Word(Call(Pair, "0x0dfe1681"), 0) == BigInteger.Parse("0" + Pad(Contract("tokenB")), System.Globalization.NumberStyles.HexNumber);
            // Both reserves are converted from wei with 18 decimals.
            decimal r0 = Web3.Convert.FromWei(Word(r, 0)), r1 = Web3.Convert.FromWei(Word(r, 1));
            // The swap makes the result always read (Token B, WBNB) whatever the pair's order.
            return tokenBFirst ? (r0, r1) : (r1, r0);
        }
        /// <summary>
        /// Account i's balance of the named token, in units of 18 decimals.
        /// </summary>
        static decimal Token(string token, int i) => Web3.Convert.FromWei(new Web3(Rpc).Eth.ERC20.GetContractService(Contract(token)).BalanceOfQueryAsync(Addr(i)).Result);
        /// <summary>
        /// The allowance account i has given the router for the named token, in wei.
        /// </summary>
        static BigInteger Allowance(string token, int i) => new Web3(Rpc).Eth.ERC20.GetContractService(Contract(token)).AllowanceQueryAsync(Addr(i), Contract("router")).Result;
        /// <summary>
        /// Account i's native coin balance, converted from wei.
        /// </summary>
        static decimal Coin(int i) => Web3.Convert.FromWei(new Web3(Rpc).Eth.GetBalance.SendRequestAsync(Addr(i)).Result.Value);
        /// <summary>
        /// The node's gas price in gwei, i.e. converted with 9 decimals, matching what the window
        /// shows.
        /// </summary>
        static decimal GasGwei => Web3.Convert.FromWei(new Web3(Rpc).Eth.GasPrice.SendRequestAsync().Result.Value, 9);
        /// <summary>
        /// Signs as account i with chain id 56.
        /// </summary>
        static Web3 As(int i) => new Web3(new Account(Key(i), 56), Rpc);
        // Account i wraps coin into WBNB.
        static void Wrap(int i, decimal amount) => Assert.Equal(1, (int)As(i).Eth.TransactionManager.SendTransactionAndWaitForReceiptAsync(new TransactionInput("0xd0e30db0",
            Contract("wbnb"), Addr(i), new HexBigInteger(100000), new HexBigInteger(Web3.Convert.ToWei(GasGwei, 9)), new HexBigInteger(Web3.Convert.ToWei(amount)))).Result.Status.Value);
        // Account 0, which holds all of Token B, gives account i some.
        static void GiveTokenB(int i, int amount) => As(0).Eth.ERC20.GetContractService(Contract("tokenB")).TransferRequestAndWaitForReceiptAsync(Addr(i), Web3.Convert.ToWei(amount)).Wait();
        /// <summary>
        /// Sets account i's Token B allowance for the router and waits for the receipt.
        /// </summary>
        static void ApproveTokenB(int i, BigInteger amount) => As(i).Eth.ERC20.GetContractService(Contract("tokenB")).ApproveRequestAndWaitForReceiptAsync(Contract("router"), amount).Wait();
        /// <summary>
        /// The gas limit the transaction was sent with, as text.
        /// </summary>
        static string GasOf(string hash) => new Web3(Rpc).Eth.Transactions.GetTransactionByHash.SendRequestAsync(hash).Result.Gas.Value.ToString();

        /// <summary>
        /// Returns the first column of the first row, or null when the query matches nothing.
        /// </summary>
        static string Query(Home home, string db, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + ProgramRun.DataPath(home.Path, db)))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn)) return cmd.ExecuteScalar()?.ToString();
            }
        }

        // The window opened on Token B, the trading accounts chosen in the market-account window (both unless one is named), the pool viewed.
        static readonly string[] Open = { "click ToolBarAutoDex_Action:", "set ComboBoxContractA Token B", "wait 1" };
        /// <summary>
        /// Opens the market-account window, ticks every account and confirms.
        /// </summary>
        static readonly string[] BothTraders = { "click ButtonLoadMarketAccount_Action:", "click CheckBoxIsAllChoice_Action: 1", "click ButtonOk_Action:" };
        static readonly string[] ViewPool = { "click ButtonLPInfo_Action:", "wait 1" };
        /// <summary>
        /// The same button stops viewing the pool, and 1001 confirms the stop.
        /// </summary>
        static readonly string[] StopPool = { "click ButtonLPInfo_Action:", "1001" };

        // The value of an outlet in the last `show`.
        static string Field(string output, string outlet)
        {
            // Takes the last two-space-indented line for the outlet, so a later show wins. The
            // value runs from the first to the last quote, so quotes inside it stay. Last throws
            // when no such line exists.
            string line = output.Split('\n').Last(l => l.StartsWith("  " + outlet + ": "));
            return line.Substring(line.IndexOf('"') + 1, line.LastIndexOf('"') - line.IndexOf('"') - 1);
        }

        // The order rows in the last `show`, each as its properties.
        static List<Dictionary<string, string>> Orders(string output)
        {
            // Split into lines so the last order table can be found by index.
            var lines = output.Split('\n');
            // The last lPPutUpModelArray header marks the table of the last show.
            int at = Array.FindLastIndex(lines, l => l.StartsWith("  lPPutUpModelArray: "));
            // Rows are the following lines starting with "    [". Each is cut after "] " and split
            // on two spaces into key=value pairs with trimmed values; for example "    [0]
            // Address=0xab  State=1" becomes {Address: 0xab, State: 1}.
            return lines.Skip(at + 1).TakeWhile(l => l.StartsWith("    [")).Select(l => l.Substring(l.IndexOf("] ") + 2)
                .Split(new[] { "  " }, StringSplitOptions.None).ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1).Trim())).ToList();
        }

        [Fact]
        public void WindowShowsChainDexTokensAccountAndTradersAndSwitchesTheRpcNode()
        {
            // The first run chooses trader7 and shows, opens the market-account window and shows,
            // ticks all and confirms, then shows. It ends by adding a second RPC entry whose URL
            // is the node plus a trailing slash.
            string first = ProgramRun.Run(home.Path, Open, "set ComboBoxAccount trader7", "wait 1", "show",
                "click ButtonLoadMarketAccount_Action:", "show", "click CheckBoxIsAllChoice_Action: 1", "click ButtonOk_Action:", "show",
                "click ButtonRpcMore_Action:", "click ButtonAdd_Action:", "set TextFieldRpcName second", "set TextFieldRpcUrl " + Rpc + "/", "click ButtonOk_Action:");
            Assert.Contains("\"LocalSwap\" selected", first);
            Assert.Contains("ComboBoxContractB: \"Wrapped BNB\"", first);
            Assert.Equal("18", Field(first, "TextFieldUnitDecimalA"));
            Assert.Equal("18", Field(first, "TextFieldUnitDecimalB"));
            // Field returns the value of the last show, taken after both traders were chosen.
            Assert.Equal(GasGwei, decimal.Parse(Field(first, "TextFieldBuyGasPrice")));
            Assert.Equal(Coin(7), decimal.Parse(Field(first, "TextFieldChainBalance")));
            Assert.Equal(Token("tokenB", 7), decimal.Parse(Field(first, "TextFieldTokenBalance")));
            Assert.Equal(Token("wbnb", 7), decimal.Parse(Field(first, "TextFieldTokenBBalance")));
            // The show taken inside the market-account window had only the window's own account
            // ticked.
            Assert.Matches("Name=trader6 .*IsChoice=False", first);
            Assert.Matches("Name=trader7 .*IsChoice=True", first);
            Assert.Equal("2", Field(first, "TextFieldTotalAccountCount"));

            // The entry saved by the first run is picked by Id in a new run.
            string rpcId = Query(home, "CoinData.db", "select Id from MoreChain where Name='second'");
            string second = ProgramRun.Run(home.Path, Open, "click ButtonRpcMore_Action:", "click RadioButton_Action: " + rpcId, "click ButtonOk_Action:",
                "wait 1", "show");
            Assert.Equal(GasGwei, decimal.Parse(Field(second, "TextFieldBuyGasPrice")));
            // The Chain table now holds the node URL with the trailing slash.
            Assert.Equal(Rpc + "/", Query(home, "CoinData.db", "select Url from Chain"));
        }

        [Fact]
        public void ViewPoolShowsThePairItsPriceAndReservesAndStops()
        {
            // The pool is viewed and shown, then stopped and shown. Token A is switched to Wrapped
            // BNB, the pool is viewed and shown again, then stopped.
            string output = ProgramRun.Run(home.Path, Open, ViewPool, "wait 1", "show", StopPool, "show",
                "set ComboBoxContractA Wrapped BNB", "wait 1", ViewPool, "show", StopPool);
            var (tokenB, wbnb) = Reserves();
            // Cutting at the first stop's alert leaves only output from the first, pooled show.
            string pooled = output.Substring(0, output.IndexOf("> click ButtonLPInfo_Action:\nalert"));
            Assert.Equal(Pair, Field(pooled, "TextFieldLPAddress"), ignoreCase: true);
            Assert.Equal(tokenB, decimal.Parse(Field(pooled, "TextFieldTokenAReserves")));
            Assert.Equal(wbnb, decimal.Parse(Field(pooled, "TextFieldTokenBReserves")));
            // The price is the WBNB reserve over the Token B reserve, checked to 12 places;
            // reserves of 1000 and 2, for example, give 0.002.
            Assert.Equal(wbnb / tokenB, decimal.Parse(Field(pooled, "TextFieldTokenAPrice")), 12);
            Assert.Contains("ComboBoxBuyTokenB: \"WBNB\" selected 0 of [WBNB | BNB]", pooled);
            Assert.Contains("您确定要停止吗？", output);
            // Some show after a stop has an empty LP address.
            Assert.Contains("TextFieldLPAddress: \"\"", output);
            // After token A is switched to WBNB, the last show holds this text instead of an
            // address.
            Assert.Equal("未创建池子", Field(output, "TextFieldLPAddress"));
        }

        [Fact]
        public void BuysNowAndLaterWithRandomAmountsAllInAndWithTheCoinAndMarksATooSmallBalance()
        {
            // Both traders get WBNB to buy with.
            Wrap(6, 1m);
            Wrap(7, 1m);
            // gained starts as minus both traders' Token B, so adding the balances after the run
            // yields what they bought.
            decimal wbnb7 = Token("wbnb", 7), coin6 = Coin(6), gained = -Token("tokenB", 6) - Token("tokenB", 7), wbnb6 = Token("wbnb", 6);
            var (tokenB, wbnb) = Reserves();
            // Five clicks raise alerts: before the pool is viewed, with gas 0, with no amount,
            // with the random bounds not yet valid, and with start time "tomorrow". Then come the
            // orders: random amounts for both traders 3 seconds apart; 50 WBNB for trader6;
            // buy-all with a 300000 gas estimate; and 0.05 paid in coin. Starting them is
            // confirmed with 1001, and the script waits 30 seconds before showing.
            string output = ProgramRun.Run(home.Path, Open, "click ButtonPutUpBuy_Action:", BothTraders, ViewPool,
                "set TextFieldBuyGasPrice 0", "click ButtonPutUpBuy_Action:", "set TextFieldBuyGasPrice " + GasGwei,
                "click ButtonPutUpBuy_Action:", "set TextFieldBuyAmountB 0.3",
                "click ButtonPutUpBuy_Action:", "set TextFieldBuyRandomMin 0.1", "set TextFieldBuyRandomMax 0.3",
                "set TextFieldBuyStartTime tomorrow", "click ButtonPutUpBuy_Action:",
                "set TextFieldBuySlippage 5", "set CheckBoxBuyNowTime 1", "set TextFieldBuyPutUpInterval 3",
                "set CheckBoxBuyIsRandom 1", "set CheckBoxBuyRandomIsDecimal 1", "click ButtonPutUpBuy_Action:",
                "set ComboBoxAccount trader6", "set CheckBoxBuyIsRandom 0", "set TextFieldBuyAmountB 50", "click ButtonPutUpBuy_Action:",
                "set CheckBoxIsBuyAll 1", "set CheckBoxBuyIsEstimate 1", "set TextFieldBuyEstimate 300000", "click ButtonPutUpBuy_Action:",
                "set CheckBoxIsBuyAll 0", "set ComboBoxBuyTokenB BNB", "set TextFieldBuyAmountB 0.05", "click ButtonPutUpBuy_Action:",
                "click ButtonPutUpBuyStart_Action:", "1001", "wait 30", "show", StopPool);

            foreach (string alert in new[] { "请点击查看池子后下单！", "请确认GasPrice值！", "请输入买入数量！", "随机数最小值应该小于最大值！", "请输入有效的时间！" })
            {
                Assert.Contains(alert, output);
            }
            // The start confirmation counts the five orders.
            Assert.Contains("5笔挂单开始交易？", output);
            var rows = Orders(output);
            Assert.Equal(new[] { Addr(6), Addr(7), Addr(6), Addr(6), Addr(6) }, rows.Select(r => r["Address"].ToLower()));
            // The 50 WBNB order is marked -32 and, as checked next, has no hash; the others are
            // marked 1 with a hash.
            Assert.Equal(new[] { "1", "1", "-32", "1", "1" }, rows.Select(r => r["State"]));
            Assert.All(rows.Where(r => r["State"] == "1"), r => Assert.Matches("^0x[0-9a-f]{64}$", r["TranHash"]));
            Assert.Equal("", rows[2]["TranHash"]);
            decimal random6 = decimal.Parse(rows[0]["AmountB"]), random7 = decimal.Parse(rows[1]["AmountB"]);
            Assert.InRange(random6, 0.1m, 0.3m);
            Assert.InRange(random7, 0.1m, 0.3m);
            // The two random orders start exactly the interval of 3 seconds apart.
            Assert.Equal(3, (DateTime.Parse(rows[1]["StartDealTime"]) - DateTime.Parse(rows[0]["StartDealTime"])).TotalSeconds);
            Assert.True(DateTime.Parse(rows[1]["DealTime"]) >= DateTime.Parse(rows[1]["StartDealTime"]));
            Assert.Equal(new[] { "16", "True" }, new[] { rows[3]["OrderType"], rows[3]["IsAllBuy"] });
            // The buy-all row was sent with a gas limit of 360000, which is 1.2 × the 300000
            // estimate.
            Assert.Equal("360000", GasOf(rows[3]["TranHash"]));
            // The order paid in coin has SwapType 1.
            Assert.Equal("1", rows[4]["SwapType"]);

            // Trader6's WBNB went on its random order and the buy-all order.
            Assert.Equal(0m, Token("wbnb", 6));
            Assert.Equal(wbnb7 - random7, Token("wbnb", 7));
            // Trader6's coin dropped by more than the 0.05 paid, the remainder going to gas.
            Assert.True(Coin(6) < coin6 - 0.05m);
            var (tokenBAfter, wbnbAfter) = Reserves();
            // The pool gained trader6's whole WBNB, trader7's random amount and the 0.05 coin; the
            // -32 order added nothing.
            Assert.Equal(wbnb6 + random7 + 0.05m, wbnbAfter - wbnb);
            // The Token B that left the pool equals what both traders gained.
            Assert.Equal(gained + Token("tokenB", 6) + Token("tokenB", 7), tokenB - tokenBAfter);
        }

        [Fact]
        public void BuysByCountSpreadOverTheTradingAccounts()
        {
            Wrap(6, 0.2m);
            Wrap(7, 0.2m);
            decimal wbnb6 = Token("wbnb", 6), wbnb7 = Token("wbnb", 7);
            // Amount 0.02 with a start an hour away and by-account spreading. The first count
            // click raises the zero-count alert; then three WBNB orders, then one paid in coin;
            // start is confirmed and the script waits.
            string output = ProgramRun.Run(home.Path, Open, BothTraders, ViewPool, "set TextFieldBuyAmountB 0.02", "set TextFieldBuyRandomMin 0",
                "set TextFieldBuyRandomMax 1", "set TextFieldBuyStartTime " + DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"),
                "set CheckBoxBuyByAccount 1", "set TextFieldBuySlippage 5", "click ButtonPutUpBuyByCount_Action:",
                "set TextFieldBuyPutUpCount 3", "click ButtonPutUpBuyByCount_Action:",
                "set ComboBoxBuyTokenB BNB", "set TextFieldBuyPutUpCount 1", "click ButtonPutUpBuyByCount_Action:", "click ButtonPutUpBuyStart_Action:", "1001", "wait 30", "show", StopPool);

            Assert.Contains("挂单数量不能为0！", output);
            var rows = Orders(output);
            // Four rows: three from the count of 3 and one from the count of 1.
            Assert.Equal(4, rows.Count);
            Assert.All(rows, r => Assert.Equal("1", r["State"]));
            // Consecutive orders go to different accounts, so the count alternates between the two
            // traders.
            Assert.NotEqual(rows[0]["Address"], rows[1]["Address"]);
            Assert.NotEqual(rows[1]["Address"], rows[2]["Address"]);
            // The last order pays with the coin chosen in the token B box.
            Assert.Equal(new[] { "0", "0", "0", "1" }, rows.Select(r => r["SwapType"]));
            // Each WBNB order cost its account 0.02, counted over the first three rows.
            Assert.Equal(wbnb6 - 0.02m * rows.Take(3).Count(r => r["Address"].ToLower() == Addr(6)), Token("wbnb", 6));
            Assert.Equal(wbnb7 - 0.02m * rows.Take(3).Count(r => r["Address"].ToLower() == Addr(7)), Token("wbnb", 7));
        }

        [Fact]
        public void MaxSlippageSendsTheSwapWithNoMinimumOutput()
        {
            Wrap(6, 0.1m);
            // Two 0.01 orders from trader6, the first with max slippage ticked and the second with
            // the 5% field only.
            string output = ProgramRun.Run(home.Path, Open, ViewPool, "set ComboBoxAccount trader6", "set TextFieldBuyAmountB 0.01",
                "set TextFieldBuyRandomMin 0", "set TextFieldBuyRandomMax 1", "set CheckBoxBuyNowTime 1", "set TextFieldBuySlippage 5",
                "set CheckBoxBuyMaxSlippage 1", "click ButtonPutUpBuy_Action:", "set CheckBoxBuyMaxSlippage 0", "click ButtonPutUpBuy_Action:",
                "click ButtonPutUpBuyStart_Action:", "1001", "wait 30", "show", StopPool);

            var rows = Orders(output);
            // The ticked box is recorded as slippage 100.
            Assert.Equal(new[] { "100", "5" }, rows.Select(r => r["Slippage"]));
            // swapExactTokensForTokens(amountIn, amountOutMin, ...): the ticked box sends no minimum, the field 95% of the quote.
            var minimums = rows.Select(r => Word("0x" + new Web3(Rpc).Eth.Transactions.GetTransactionByHash.SendRequestAsync(r["TranHash"]).Result.Input.Substring(10), 1)).ToArray();
            Assert.Equal(BigInteger.Zero, minimums[0]);
            Assert.True(minimums[1] > 0, minimums[1].ToString());
        }

        [Fact]
        public void SellsAllAFixedAmountLaterAndMarksTooMuch()
        {
            // Account 0 gives each trader 500 Token B to sell.
            GiveTokenB(6, 500);
            GiveTokenB(7, 500);
            // got starts as minus both traders' WBNB, so adding their balances afterwards yields
            // the WBNB received.
            decimal tokenB7 = Token("tokenB", 7), got = -Token("wbnb", 6) - Token("wbnb", 7);
            var (tokenB, wbnb) = Reserves();
            decimal tokenB6 = Token("tokenB", 6);
            // Five seconds ahead, in the same format the order rows print.
            string later = DateTime.Now.AddSeconds(5).ToString("yyyy-MM-dd HH:mm:ss");
            // Sell with no amount raises an alert. Then come: trader6 selling all now, trader7
            // selling 1000000000, and trader7 selling 100 at the later time. Start is confirmed
            // and the script waits.
            string output = ProgramRun.Run(home.Path, Open, ViewPool, "set TextFieldSellSlippage 5", "click ButtonPutUpSell_Action:",
                "set TextFieldSellAmountA 1", "set CheckBoxIsSellAll 1", "set CheckBoxSellNowTime 1", "click ButtonPutUpSell_Action:",
                "set ComboBoxAccount trader7", "set CheckBoxIsSellAll 0", "set TextFieldSellAmountA 1000000000", "click ButtonPutUpSell_Action:",
                "set TextFieldSellAmountA 100", "set CheckBoxSellNowTime 0", "set TextFieldSellStartTime " + later, "click ButtonPutUpSell_Action:",
                "click ButtonPutUpSellStart_Action:", "1001", "wait 30", "show", StopPool);

            Assert.Contains("请输入卖出量！", output);
            var rows = Orders(output);
            Assert.Equal(new[] { Addr(6), Addr(7), Addr(7) }, rows.Select(r => r["Address"].ToLower()));
            // The oversized order is marked -32; the other two are marked 1.
            Assert.Equal(new[] { "1", "-32", "1" }, rows.Select(r => r["State"]));
            // Every row's AmountB equals AmountA × PriceA exactly.
            Assert.All(rows, r => Assert.Equal(decimal.Parse(r["AmountA"]) * decimal.Parse(r["PriceA"]), decimal.Parse(r["AmountB"])));
            Assert.Equal(new[] { "17", "True" }, new[] { rows[0]["OrderType"], rows[0]["IsAllSell"] });
            Assert.Equal(later, rows[2]["StartDealTime"]);
            // The delayed sell was not dealt before its start time.
            Assert.True(DateTime.Parse(rows[2]["DealTime"]) >= DateTime.Parse(later));
            Assert.Equal(0m, Token("tokenB", 6));
            Assert.Equal(tokenB7 - 100m, Token("tokenB", 7));
            var (tokenBAfter, wbnbAfter) = Reserves();
            // The pool gained all of trader6's Token B plus trader7's 100.
            Assert.Equal(tokenB6 + 100m, tokenBAfter - tokenB);
            Assert.Equal(got + Token("wbnb", 6) + Token("wbnb", 7), wbnb - wbnbAfter);
        }

        [Fact]
        public void DeletesAllCancelsOneQueriesBalancesAndAllowancesAndApprovesARow()
        {
            Wrap(6, 0.1m);
            Wrap(7, 0.1m);
            // Trader7's Token B allowance is reset to 0, so the row approve later shows a change.
            ApproveTokenB(7, 0);
            decimal wbnb7 = Token("wbnb", 7);
            // Buys for both traders start five minutes ahead and are started, then sells for both
            // are added and start is clicked again; the list is shown. Delete-all is confirmed and
            // shown, and a later click raises the empty-list alert. Two immediate buys follow; row
            // 2 is cancelled, the rest started and waited on. Then come balance and allowance
            // queries and a show, the approve of row 2 and a show, the approve view of row 1 and a
            // show, and the explorer link for a row with no hash.
            string output = ProgramRun.Run(home.Path, Open, BothTraders, ViewPool, "click ButtonBatchChainBalance_Action:",
                "set TextFieldBuyAmountB 0.01", "set TextFieldBuyRandomMin 0", "set TextFieldBuyRandomMax 1", "set TextFieldBuySlippage 5",
                "set TextFieldBuyStartTime " + DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss"), "click ButtonPutUpBuy_Action:",
                "click ButtonPutUpBuyStart_Action:", "1001", "set TextFieldSellAmountA 1", "click ButtonPutUpSell_Action:",
                "click ButtonPutUpBuyStart_Action:", "1001", "show", "click ButtonAllPutUpDelete_Action:", "1001", "show",
                "set CheckBoxBuyNowTime 1", "click ButtonPutUpBuy_Action:", "click TableButtonCancel_Action: 2", "1001",
                "click ButtonPutUpBuyStart_Action:", "1001", "wait 30",
                "click ButtonBatchChainBalance_Action:", "click ButtonBatchTokenABalance_Action:", "click ButtonBatchTokenBAllowance_Action:", "wait 2", "show",
                "click ButtonBatchTokenBBalance_Action:", "click TableButtonTokenAApprove_Action: 2", "1001", "wait 3", "show",
                "click TableButtonViewApprove_Action: 1", "wait 1", "show",
                "click TableButtonTransHashToExplorer_Action:", StopPool);

            Assert.Contains("没有任何挂单！", output);
            Assert.Contains("lPPutUpModelArray: 0 rows", output);
            // Split on the start confirmation yields one piece more than its count, so it appears
            // exactly twice.
            Assert.Equal(2, output.Split(new[] { "2笔挂单开始交易？" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("哈希值为空!", output);
            // Splitting on "> show" leaves the text before the first show at index 0, so shows[1]
            // is the first show.
            var shows = output.Split(new[] { "> show" }, StringSplitOptions.None);
            // Stopping the running buy worker cancels its orders, not the sell orders.
            Assert.Equal(new[] { "9", "9", "-1", "-1" }, Orders(shows[1]).Select(r => r["State"]));
            // After the second round, trader6's order was dealt and trader7's cancelled row is
            // marked 9.
            var rows = Orders(shows[3]);
            Assert.Equal(new[] { "1", "9" }, rows.Select(r => r["State"]));
            // The cancelled order left trader7's WBNB unchanged.
            Assert.Equal(wbnb7, Token("wbnb", 7));
            // The balance column shows trader6's coin balance after the batch query.
            Assert.Equal(Coin(6), decimal.Parse(rows[0]["Balance"]));
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(Token("tokenB", 6 + i), decimal.Parse(rows[i]["TokenABalance"]));
                Assert.Equal(Web3.Convert.FromWei(Allowance("wbnb", 6 + i)), decimal.Parse(rows[i]["TokenBAllowance"]));
            }
            // The approve sent 18000000000000000000 converted to wei, i.e. that number times
            // 10^18.
            Assert.Equal(Web3.Convert.ToWei(18000000000000000000m), Allowance("tokenB", 7));
            // The window shows the allowance as 18000000000000000000 for trader7's row.
            Assert.Equal("18000000000000000000", Orders(shows[4])[1]["TokenAAllowance"]);
            // The batch Token B balance query fills the TokenBBalance column with each trader's
            // WBNB.
            Assert.Equal(new[] { Token("wbnb", 6), Token("wbnb", 7) }, Orders(shows[4]).Select(r => decimal.Parse(r["TokenBBalance"])));
            // Viewing row 1's approve shows trader6's Token B allowance for the router.
            Assert.Equal(Web3.Convert.FromWei(Allowance("tokenB", 6)), decimal.Parse(Orders(shows[5])[0]["TokenAAllowance"]));
        }
    }
}

/*
 * Drives the program through ProgramRun.Run with scripted commands (set, click, wait, show, and
 * bare numbers that answer alerts). It then checks the text printed by each `show` and the SQLite
 * rows the program wrote against values read straight from the local chain with Nethereum. Shows,
 * Alerts and Rows cut that output into show blocks, alert lines and query rows. Each test starts
 * from a new home from ProgramRun.NewHome, and several run the program a second time on that home
 * to check what the first run saved. The honeypot test points the GoPlus URL at a local stub
 * through an environment variable and clears it again in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Nethereum.Web3;
using Xunit;

namespace Web3Tool.Tests
{
    /// <summary>
    /// Token contracts, DEX routers, base tokens and the honeypot check (sub views 5, 7, 8 and 6) against the local chain.
    /// </summary>
    public class ContractTests
    {
        /// <summary>
        /// Looks up a deployed contract's address by name in ProgramRun.Chain's contracts map and
        /// casts it to string.
        /// </summary>
        static string Contract(string name) => (string)ProgramRun.Chain["contracts"][name];

        // The text printed by each `show`, up to the next command.
        static string[] Shows(string output) => output.Split(new[] { "> show\n" }, StringSplitOptions.None).Skip(1)
            .Select(s => s.IndexOf("\n> ") is int i && i >= 0 ? s.Substring(0, i) : s).ToArray();

        /// <summary>
        /// Alerts keep their order in the output, so alerts[i] is the i-th alert the script raised;
        /// other lines are dropped.
        /// </summary>
        static string[] Alerts(string output) => output.Split('\n').Where(l => l.StartsWith("alert ")).ToArray();

        // Each row of a query on one of the program's databases as "col|col|...".
        static string[] Rows(string home, string db, string sql)
        {
            // Each call opens and disposes its own connection to the file ProgramRun.DataPath
            // names inside the home, so a query can run between two program runs.
            using (var conn = new SqliteConnection("Data Source=" + ProgramRun.DataPath(home, db)))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Each row joins its columns in select order with "|", using each value's
                        // ToString.
                        var rows = new List<string>();
                        while (reader.Read()) rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                        // When nothing matches, the array is empty, which the Assert.Empty checks
                        // rely on.
                        return rows.ToArray();
                    }
                }
            }
        }

        [Fact]
        public async Task TokensAreReadFromTheChainAddedCopiedAndDeleted()
        {
            string a = Contract("tokenA"), b = Contract("tokenB");
            string home = ProgramRun.NewHome();
            // The script adds the local chain, opens sub view 5, reads token A and shows the form,
            // then adds it. It does the same for token B, shows the list, ticks row 1,
            // batch-deletes and answers the confirm with 1001, then shows again. So shows[0] and
            // shows[1] are the two info forms, shows[2] is the two-row list and shows[3] is the
            // list after the delete.
            string output = ProgramRun.Run(home, ProgramRun.AddLocalChain(), "click ShowSubView_Action: 5",
                "set TextFieldAddress " + a, "click ButtonContractInfo_Action:", "wait 3", "show", "click ButtonContractAdd_Action:",
                "set TextFieldAddress " + b, "click ButtonContractInfo_Action:", "wait 3", "show", "click ButtonContractAdd_Action:", "show",
                "set contractModelArray.1.IsChoice 1", "click ButtonBatchDelete_Action:", "1001", "show");
            string[] shows = Shows(output);

            var web3 = new Web3((string)ProgramRun.Chain["rpcUrl"]);
            string[] names = new string[2], symbols = new string[2];
            // Each form is compared with name, symbol, decimals and total supply queried directly
            // from the token. The supply is converted from wei with the token's own decimals; with
            // 18 decimals, for example, 10^27 wei reads as 1000000000.
            for (int i = 0; i < 2; i++)
            {
                var token = web3.Eth.ERC20.GetContractService(i == 0 ? a : b);
                names[i] = await token.NameQueryAsync();
                int decimals = await token.DecimalsQueryAsync();
                decimal supply = Web3.Convert.FromWei(await token.TotalSupplyQueryAsync(), decimals);
                Assert.Contains("TextFieldName: \"" + names[i] + "\"", shows[i]);
                symbols[i] = await token.SymbolQueryAsync();
                Assert.Contains("TextFieldSymbol: \"" + symbols[i] + "\"", shows[i]);
                Assert.Contains("TextFieldTotalSupply: \"" + supply + "\"", shows[i]);
                Assert.Contains("TextFieldUnitDecimal: \"" + decimals + "\"", shows[i]);
            }
            // After both adds the list holds two rows, and token B, added second, carries
            // Sequence=2.
            Assert.Contains("contractModelArray: 2 rows", shows[2]);
            Assert.Contains("Name=" + names[1] + "  Sequence=2", shows[2]);
            // Deleting the ticked row leaves a single row, and it is token A's.
            Assert.Contains("contractModelArray: 1 rows", shows[3]);
            Assert.Contains("Address=" + a, shows[3]);
            // The database agrees: of the two addresses only token A remains for network 56 and
            // Type 1, stored with 18 as its unit decimal.
            Assert.Equal(new[] { names[0] + "|" + symbols[0] + "|18" },
                Rows(home, "CoinData.db", "select Name, TokenCode, UnitDecimal from Contract where NetworkId='56' and Type='1' and Address in ('" + a + "','" + b + "')"));

            // A new run lists the saved token of the chosen chain; copy, then delete it (cancel first).
            string id = Rows(home, "CoinData.db", "select Id from Contract where Address='" + a + "'")[0];
            // A second run on the same home shows the list and copies A's address, which prints a
            // pasteboard line. It deletes once answering 1000 (the row stays), then again
            // answering 1001 (the row goes), with a show after each.
            output = ProgramRun.Run(home, "click ShowSubView_Action: 5", "show", "click TableButtonCopyAddress_Action: " + a,
                "click TableButtonDelete_Action: " + id, "1000", "show", "click TableButtonDelete_Action: " + id, "1001", "show");
            shows = Shows(output);
            Assert.Contains("Id=" + id, shows[0]);
            Assert.Contains("pasteboard " + a, output);
            // The first delete's confirmation alert ends with the token's name.
            Assert.Contains("您确定要删除吗？" + names[0], Alerts(output)[0]);
            Assert.Contains("contractModelArray: 1 rows", shows[1]);
            Assert.Contains("contractModelArray: 0 rows", shows[2]);
            Assert.Empty(Rows(home, "CoinData.db", "select Id from Contract where Address='" + a + "'"));
        }

        [Fact]
        public async Task TheRpcSheetSwitchesTheChainsNodeAndTokensAreReadFromIt()
        {
            // The node URL gets a trailing slash, so it differs from the URL the local chain was
            // added with while reaching the same node.
            string a = Contract("tokenA"), node = (string)ProgramRun.Chain["rpcUrl"] + "/";
            string home = ProgramRun.NewHome();
            // The first run only adds the named RPC entry through the sheet opened by
            // ButtonRpcMore_Action.
            ProgramRun.Run(home, ProgramRun.AddLocalChain(), "click ShowSubView_Action: 5", "click ButtonRpcMore_Action:",
                "click ButtonAdd_Action:", "set TextFieldRpcName second", "set TextFieldRpcUrl " + node, "click ButtonOk_Action:");
            // Single requires exactly one MoreChain row with that URL; its Id is what the radio
            // button takes.
            string id = Rows(home, "CoinData.db", "select Id from MoreChain where Url='" + node + "'").Single();
            // The second run picks that entry by Id and confirms it, then reads token A through
            // the switched node.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 5", "click ButtonRpcMore_Action:", "click RadioButton_Action: " + id,
                "click ButtonOk_Action:", "set TextFieldAddress " + a, "click ButtonContractInfo_Action:", "wait 3", "show");
            // Rows returns every Chain row, so this also requires the table to hold exactly one
            // row, now with the new URL.
            Assert.Equal(new[] { node }, Rows(home, "CoinData.db", "select Url from Chain"));
            var token = new Web3(node).Eth.ERC20.GetContractService(a);
            Assert.Contains("TextFieldName: \"" + await token.NameQueryAsync() + "\"", Shows(output)[0]);
            // FromWei without a decimals argument converts with 18 decimals here.
            Assert.Contains("TextFieldTotalSupply: \"" + Web3.Convert.FromWei(await token.TotalSupplyQueryAsync()) + "\"", Shows(output)[0]);
        }

        [Fact]
        public void TokenAddRefusesEmptyFieldsAndDuplicatesAndEachChainListsItsOwn()
        {
            string a = Contract("tokenA");
            string home = ProgramRun.NewHome();
            // The second chain, named Other, comes from the same add script with its network id
            // line swapped from 56 to 97, so the two chains differ by network id.
            string output = ProgramRun.Run(home, ProgramRun.AddLocalChain(),
                ProgramRun.AddLocalChain("Other").Select(l => l == "set TextFieldNetworkId 56" ? "set TextFieldNetworkId 97" : l).ToArray(),
                "click ShowSubView_Action: 5",
                "click ButtonContractInfo_Action:", "1000",
                "click ButtonContractAdd_Action:", "1000",
                "set TextFieldAddress " + a, "click ButtonContractAdd_Action:", "1000",
                "click ButtonContractInfo_Action:", "wait 3",
                "set TextFieldName", "click ButtonContractAdd_Action:", "1000",
                "set TextFieldName Token A", "set TextFieldSymbol", "click ButtonContractAdd_Action:", "1000",
                "set TextFieldSymbol TKA", "click ButtonContractAdd_Action:", "click ButtonContractAdd_Action:", "1000",
                "click ButtonBatchDelete_Action:", "1000",
                "set ComboBoxChain Other", "show", "set ComboBoxChain Local", "show");

            // The messages are expected in script order: info with no address, add with no
            // address, add before the info is read, add after the name is cleared, add after the
            // symbol is cleared, the second add of the same address, and batch delete with nothing
            // ticked.
            string[] expected = { "地址不能为空!", "地址不能为空!", "ABI不能为空!", "名字不能为空!", "Token符号不能为空!", "该地址已经添加!", "请选择要批量删除的合约!" };
            string[] alerts = Alerts(output);
            // Equal counts mean no other alert was raised; in particular the first add with every
            // field filled raised none.
            Assert.Equal(expected.Length, alerts.Length);
            for (int i = 0; i < expected.Length; i++) Assert.Contains(expected[i], alerts[i]);
            string[] shows = Shows(output);
            // Switching the combo to Other lists no token, and switching back to Local lists the
            // one added.
            Assert.Contains("contractModelArray: 0 rows", shows[0]);
            Assert.Contains("contractModelArray: 1 rows", shows[1]);
            // Exactly one row exists for network 56 and token A, so the refused duplicate was not
            // stored.
            Assert.Single(Rows(home, "CoinData.db", "select Id from Contract where NetworkId='56' and Address='" + a + "'"));
        }

        [Fact]
        public async Task DexRouterIsSavedWithTheFactoryItReportsAndDeleted()
        {
            string router = Contract("router");
            var web3 = new Web3((string)ProgramRun.Chain["rpcUrl"]);
            // The factory address is read from the router directly through a one-function ABI
            // declaring factory().
            string factory = await web3.Eth.GetContract("[{\"inputs\":[],\"name\":\"factory\",\"outputs\":[{\"type\":\"address\"}],\"stateMutability\":\"view\",\"type\":\"function\"}]", router)
                .GetFunction("factory").CallAsync<string>();
            string home = ProgramRun.NewHome();
            // The script tries info with the too-short address 0x12 (alert), reads the real router
            // and shows it, and saves with no name (alert). It then names it Pancake and saves
            // twice; the second save raises the duplicate alert. A final show follows.
            string output = ProgramRun.Run(home, ProgramRun.AddLocalChain(), "click ShowSubView_Action: 7",
                "set TextFieldRouterAddress 0x12", "click ButtonDexInfo_Action:", "1000",
                "set TextFieldRouterAddress " + router, "click ButtonDexInfo_Action:", "wait 3", "show",
                "click ButtonDexSave_Action:", "1000",
                "set TextFieldName Pancake", "click ButtonDexSave_Action:", "click ButtonDexSave_Action:", "1000", "show");
            string[] alerts = Alerts(output), shows = Shows(output);
            // A new data folder lists no DEX of its own.
            Assert.Contains("dexModelArray: 0 rows", shows[0]);
            // Exactly three alerts are raised, one each for the bad address, the empty name and
            // the duplicate save.
            Assert.Equal(3, alerts.Length);
            Assert.Contains("请输入正确的路由合约地址！", alerts[0]);
            Assert.Contains("dex名称不能为空！", alerts[1]);
            Assert.Contains("该dex已经存在！", alerts[2]);
            Assert.Contains("TextFieldDexFactory: \"" + factory + "\"", shows[0]);
            Assert.Contains("Name=Pancake", shows[1]);
            Assert.Contains("Address=" + router + "  Factory=" + factory, shows[1]);
            // The router row with its ABI, the factory and pair rows that the LP and DEX windows read.
            string[] rows = Rows(home, "BConData.db", "select Type, Name, lower(Address), ContractAddress, length(ABI) > 0 from LPContract where NetworkId='56' and (Address='" + router + "' or ContractAddress='" + router + "') order by Type");
            // Type sorts as text here, so the order is 1, 100000, 2. The LP row and the factory
            // row both hold the factory's lower-cased address with the router as ContractAddress;
            // the router row holds the router with an empty ContractAddress, and all three have an
            // ABI.
            Assert.Equal(new[] { "1|Pancake_LP|" + factory.ToLower() + "|" + router + "|1", "100000|Pancake|" + router + "||1",
                "2|Pancake_Factory|" + factory.ToLower() + "|" + router + "|1" }, rows);

            // The router's own row is the Type 100000 one; its Id drives the table delete.
            string id = Rows(home, "BConData.db", "select Id from LPContract where Type='100000' and Address='" + router + "'")[0];
            // Same pattern as for tokens: show, copy, delete cancelled with 1000, delete confirmed
            // with 1001, with a show after each delete.
            output = ProgramRun.Run(home, "click ShowSubView_Action: 7", "show", "click TableButtonCopyAddress_Action: " + router,
                "click TableButtonDelete_Action: " + id, "1000", "show", "click TableButtonDelete_Action: " + id, "1001", "show");
            shows = Shows(output);
            Assert.Contains("Id=" + id, shows[0]);
            Assert.Contains("pasteboard " + router, output);
            Assert.Contains("Id=" + id, shows[1]);
            Assert.DoesNotContain("Id=" + id, shows[2]);
            // The query matches Address or ContractAddress, so this requires the factory and LP
            // rows to go with the router row.
            Assert.Empty(Rows(home, "BConData.db", "select Id from LPContract where Address='" + router + "' or ContractAddress='" + router + "'"));
        }

        [Fact]
        public void BaseTokenIsAddedOfferedAsTokenBAndRemoved()
        {
            string a = Contract("tokenA");
            string home = ProgramRun.NewHome();
            // The first run saves token A in CoinData.db so that view 8 has a token to offer as a
            // base.
            ProgramRun.Run(home, ProgramRun.AddLocalChain(), "click ShowSubView_Action: 5",
                "set TextFieldAddress " + a, "click ButtonContractInfo_Action:", "wait 3", "click ButtonContractAdd_Action:");
            string id = Rows(home, "CoinData.db", "select Id from Contract where Address='" + a + "'").Single();

            // View 8 is shown, token A is added as base twice (the second click's alert is
            // answered with 1000) and shown again. ToolBarLPAuto_Action then opens the window
            // whose token B combo is checked.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 8", "show",
                "click TableButtonAddBaseContract_Action: " + id, "click TableButtonAddBaseContract_Action: " + id, "1000", "show",
                "click ToolBarLPAuto_Action:", "show");
            string[] shows = Shows(output), alerts = Alerts(output);
            Assert.Contains("contractModelArray: 1 rows", shows[0]);
            Assert.Contains("baseContractModelArray: 0 rows", shows[0]);
            // Assert.Single requires that only the second, duplicate add raised an alert.
            Assert.Contains("该合约已经添加！", Assert.Single(alerts));
            Assert.Contains("baseContractModelArray: 1 rows", shows[1]);
            Assert.Contains("ComboBoxContractB: \"Token A\"", shows[2]);
            // The base token is written to BConData.db's Contract table as one row carrying
            // network 56, 18 decimals and the TKA symbol; the leading Id column is split off next.
            string baseId = Rows(home, "BConData.db", "select Id, NetworkId, UnitDecimal, TokenCode from Contract where Address='" + a + "'").Single();
            Assert.EndsWith("|56|18|TKA", baseId);
            baseId = baseId.Split('|')[0];
            Assert.Contains("Id=" + baseId, shows[1]);

            // Delete is cancelled with 1000 and then confirmed with 1001, with a show after each.
            output = ProgramRun.Run(home, "click ShowSubView_Action: 8",
                "click TableDeleteBaseContract_Action: " + baseId, "1000", "show", "click TableDeleteBaseContract_Action: " + baseId, "1001", "show");
            shows = Shows(output);
            Assert.Contains("baseContractModelArray: 1 rows", shows[0]);
            Assert.Contains("baseContractModelArray: 0 rows", shows[1]);
            // Removing the base token leaves the token itself listed in the token list.
            Assert.Contains("contractModelArray: 1 rows", shows[1]);
            Assert.Empty(Rows(home, "BConData.db", "select Id from Contract"));
        }

        [Fact]
        public void HoneypotCheckListsTheTokensFieldsNoneForAnAddressWithoutCodeAndSurvivesAFailedRequest()
        {
            string a = Contract("tokenA");
            // GOPLUS_PORT chooses the port of the local GoPlus stub, defaulting to 8547.
            string port = Environment.GetEnvironmentVariable("GOPLUS_PORT") ?? "8547";
            string home = ProgramRun.NewHome();
            // check builds the four commands that query one address and show the result after a
            // three-second wait.
            string[] check(string address) => new[] { "set TextFieldContractAddress " + address, "click ButtonGoPlusCheck_Action:", "wait 3", "show" };
            try
            {
                // The URL is set before the run that depends on it and is cleared in finally,
                // since environment variables are process-wide.
                Environment.SetEnvironmentVariable("WEB3TOOL_GOPLUS_URL", "http://127.0.0.1:" + port + "/api/v1/");
                string[] shows = Shows(ProgramRun.Run(home, ProgramRun.AddLocalChain(), "click ShowSubView_Action: 6",
                    check(a), check("0x1111111111111111111111111111111111111111")));
                // The stub's answer for token A appears as name/value rows.
                Assert.Contains("Name=token_name  Value=Token A", shows[0]);
                Assert.Contains("Name=token_symbol  Value=TKA", shows[0]);
                Assert.Contains("Name=total_supply  Value=1000000000", shows[0]);
                // The address without code yields an empty list.
                Assert.Contains("tokenSecurityItemArray: 0 rows", shows[1]);
                // After every check the progress indicator is back at 0 and hidden.
                Assert.All(shows, s => Assert.Contains("ProgressIndicatorGoPlusCheck: progress 0 hidden", s));

                // GoPlus out of reach (a closed port): nothing is listed and the program goes on.
                Environment.SetEnvironmentVariable("WEB3TOOL_GOPLUS_URL", "http://127.0.0.1:1/api/v1/");
                // The run has two shows: one from check and one extra after it; both must appear,
                // showing that the program kept going after the failed request.
                shows = Shows(ProgramRun.Run(home, "click ShowSubView_Action: 6", check(a), "show"));
                Assert.Equal(2, shows.Length);
                Assert.Contains("ProgressIndicatorGoPlusCheck: progress 0 hidden", shows[0]);
                Assert.Contains("tokenSecurityItemArray: 0 rows", shows[1]);
            }
            finally
            {
                // Clearing the variable keeps the redirect from leaking into other tests in the
                // same process.
                Environment.SetEnvironmentVariable("WEB3TOOL_GOPLUS_URL", null);
            }
        }
    }
}

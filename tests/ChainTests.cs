/*
 * Exercises chain and RPC node management through scripted runs, checking the results both in the
 * printed tables and in CoinData.db. Helpers build the add-chain command sequence, produce a URL
 * with nothing listening, read the database through a data adapter and parse the rows of the last
 * `show`. Several tests run the program twice on one home, so that the second start shows what the
 * first one saved.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xunit;

namespace Web3Tool.Tests
{
    // Chains and RPC nodes: the chain sub view (SubviewType 1), WinChainUpdate and the more-RPC sheets.
    public class ChainTests
    {
        static string RpcUrl => (string)ProgramRun.Chain["rpcUrl"];

        // A port on 127.0.0.1 where nothing listens.
        static string ClosedUrl()
        {
            // Binding to port 0 lets the system pick a free port; once the listener is stopped,
            // nothing listens there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        static string[] AddChain(string name, string networkId, string symbol, string rpcName, string rpcUrl)
        {
            // Fills the add-chain fields and clicks add; no alert answer is appended, so callers
            // add `1000` themselves when they expect an alert.
            return new[] { "set TextFieldNetworkName " + name, "set TextFieldNetworkId " + networkId, "set TextFieldSymbol " + symbol,
                "set TextFieldRpcName " + rpcName, "set TextFieldRpcUrl " + rpcUrl, "click ButtonAddChain_Action:" };
        }

        static DataTable Query(string home, string sql)
        {
            // Chains, RPC nodes and contracts live in CoinData.db, separate from the accounts'
            // CoinFuture.db.
            using (var conn = new SqliteConnection("Data Source=" + ProgramRun.DataPath(home, "CoinData.db")))
            using (var adapter = new SqliteDataAdapter(sql, conn))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// Single throws unless the query returns exactly one row, so queries that can match
        /// several rows use count or group_concat.
        /// </summary>
        static string Value(string home, string sql) => Query(home, sql).Rows.Cast<DataRow>().Select(r => r[0].ToString()).Single();

        // The rows of the table printed by the last `show`, each as its properties.
        static List<Dictionary<string, string>> Rows(string output)
        {
            // Only the text after the last `> show` echo is parsed; callers cut the output with
            // Substring first to reach an earlier listing.
            string last = output.Substring(output.LastIndexOf("> show"));
            // Every `[i]` row line counts, whichever table it belongs to. Each row has its
            // trailing carriage return trimmed before being split into name=value pairs.
            return Regex.Matches(last, @"^    \[\d+\] (.*)$", RegexOptions.Multiline).Cast<Match>()
                .Select(m => Regex.Matches(m.Groups[1].Value.TrimEnd('\r'), @"(\w+)=(.*?)(?=  \w+=|$)").Cast<Match>()
                    .ToDictionary(p => p.Groups[1].Value, p => p.Groups[2].Value))
                .ToList();
        }

        [Fact]
        public void ListShowsSavedChainsByNameWithTheirActiveRpcOnTheNextStart()
        {
            string home = ProgramRun.NewHome();
            // The first run adds Zeta and then Alpha; the second run only lists them, so the rows
            // must come from saved data.
            ProgramRun.Run(home, ProgramRun.AddLocalChain("Zeta"), AddChain("Alpha", "57", "ETH", "alpha-node", ClosedUrl()));

            var rows = Rows(ProgramRun.Run(home, "click ShowSubView_Action: 1", "show"));

            // The listing is sorted by name rather than by insert order, and Sequence numbers the
            // rows from 1.
            Assert.Equal(new[] { "Alpha", "Zeta" }, rows.Select(r => r["Name"]));
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r["Sequence"]));
            Assert.Equal(new[] { "alpha-node", "local" }, rows.Select(r => r["RpcName"]));
            Assert.Equal(Value(home, "select Id from Chain where Name='Zeta'"), rows[1]["Id"]);
            Assert.Equal(RpcUrl, rows[1]["RpcUrl"]);
        }

        [Fact]
        public void AddChainAlertsOnEachBadFieldAndKnownNetworkIdAndSavesChainRpcAndNativeCoin()
        {
            string home = ProgramRun.NewHome();
            string closed = ClosedUrl();
            // After the two valid chains, each step fixes the previous bad field and breaks
            // another, so exactly one field is wrong per click. The last step reuses network id
            // 56, which the local chain already has.
            string output = ProgramRun.Run(home, ProgramRun.AddLocalChain(), AddChain("Another", "57", "ETH", "closed", closed),
                "set TextFieldNetworkName", "click ButtonAddChain_Action:", "1000",
                "set TextFieldNetworkName Bad", "set TextFieldNetworkId 0", "click ButtonAddChain_Action:", "1000",
                "set TextFieldNetworkId 58", "set TextFieldSymbol", "click ButtonAddChain_Action:", "1000",
                "set TextFieldSymbol BAD", "set TextFieldRpcName", "click ButtonAddChain_Action:", "1000",
                "set TextFieldRpcName bad", "set TextFieldRpcUrl", "click ButtonAddChain_Action:", "1000",
                "set TextFieldRpcUrl " + closed, "set TextFieldNetworkId 56", "click ButtonAddChain_Action:", "1000",
                "show");

            // The regex takes each message up to the space before ` | 提示`, checking all six alerts
            // in order.
            Assert.Equal(new[] { "网络名称不能为空！", "请输入正确的网络ID！", "货币符号不能为空！", "节点名称不能为空！", "节点URL不能为空！", "该链‘56’已经存在！" },
                Regex.Matches(output, @"^alert Informational: (\S+) \| 提示", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
            var rows = Rows(output);
            Assert.Equal(new[] { "Local", "Another" }, rows.Select(r => r["Name"]));
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r["Sequence"]));
            foreach (var row in rows)
            {
                // the row added to the table is the saved Chain row (its Edit, More and Delete buttons carry this Id)
                Assert.Equal(row["Name"], Value(home, "select Name from Chain where Id='" + row["Id"] + "'"));
                // Each chain's RPC name and URL are saved as a MoreChain row whose ParentId is the
                // chain's Id.
                Assert.Equal(row["RpcName"] + "|" + row["RpcUrl"], Value(home, "select Name||'|'||Url from MoreChain where ParentId='" + row["Id"] + "'"));
                // Each chain also gets a Contract row of Type 10000 whose name and code both come
                // from the symbol, with 18 decimals.
                Assert.Equal(row["Symbol"] + "|" + row["Symbol"] + "|18", Value(home, "select Name||'|'||TokenCode||'|'||UnitDecimal from Contract where Type='10000' and NetworkId='" + row["NetworkId"] + "'"));
            }
            Assert.Equal("local|closed", string.Join("|", rows.Select(r => r["RpcName"])));
            // The rejected attempts saved nothing.
            Assert.Equal("2", Value(home, "select count(*) from Chain"));
        }

        [Fact]
        public void EditChainSheetSavesNameSymbolAndRemarkToChainRowAndNativeCoin()
        {
            string home = ProgramRun.NewHome();
            ProgramRun.Run(home, ProgramRun.AddLocalChain());
            string id = Value(home, "select Id from Chain");

            // The edit sheet is shown before the changes so that its prefilled fields can be
            // checked.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 1", "click TableButtonUpdate_Action: " + id, "show",
                "set TextFieldName Renamed", "set TextFieldSymbol BNB2", "set TextFieldRemark edited", "click ButtonOk_Action:", "windows", "show");

            Assert.Contains("TextFieldName: \"Local\"", output);
            Assert.Contains("TextFieldRpcName: \"local\"", output);
            Assert.Contains("TextFieldRpcUrl: \"" + RpcUrl + "\"", output);
            Assert.DoesNotContain("WinChainUpdateController (WinChainUpdate)", output.Substring(output.LastIndexOf("> windows")));
            var row = Rows(output).Single();
            Assert.Equal("Renamed|BNB2|edited|56", row["Name"] + "|" + row["Symbol"] + "|" + row["Remark"] + "|" + row["NetworkId"]);
            // The edit leaves the RPC URL in the Chain row unchanged.
            Assert.Equal("Renamed|BNB2|edited|" + RpcUrl, Value(home, "select Name||'|'||TokenCode||'|'||Remark||'|'||Url from Chain where Id='" + id + "'"));
            // The native coin's name and code follow the new symbol.
            Assert.Equal("BNB2|BNB2", Value(home, "select Name||'|'||TokenCode from Contract where Type='10000' and NetworkId='56'"));
        }

        [Fact]
        public void DeleteChainKeepsItOnCancelAndDeletesChainAndItsRpcsOnConfirm()
        {
            string home = ProgramRun.NewHome();
            ProgramRun.Run(home, ProgramRun.AddLocalChain(), AddChain("Another", "57", "ETH", "closed", ClosedUrl()));
            string id = Value(home, "select Id from Chain where Name='Another'");

            // 1000 cancels and 1001 confirms, as the alert text asserted below shows.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 1",
                "click TableButtonDelete_Action: " + id, "1000", "show",
                "click TableButtonDelete_Action: " + id, "1001", "show");

            Assert.Equal(2, Regex.Matches(output, "alert Warning: .*您确定要删除吗？Another \\| 1000=取消  1001=确认").Count);
            // The listing taken before the confirm still has both chains.
            Assert.Equal(2, Rows(output.Substring(0, output.IndexOf("> 1001"))).Count);
            Assert.Equal(new[] { "Local" }, Rows(output).Select(r => r["Name"]));
            Assert.Equal("Local", Value(home, "select group_concat(Name) from Chain"));
            // Only the local chain's RPC row remains, so deleting a chain also removes its
            // MoreChain rows.
            Assert.Equal("56", Value(home, "select group_concat(NetworkId) from MoreChain"));
        }

        [Fact]
        public void PingShowsTheMeasuredTimeOfTheRpcHostInTheRow()
        {
            string home = ProgramRun.NewHome();
            ProgramRun.Run(home, ProgramRun.AddLocalChain(), AddChain("Another", "57", "ETH", "closed", ClosedUrl()));
            string local = Value(home, "select Id from Chain where Name='Local'"), closed = Value(home, "select Id from Chain where Name='Another'");

            // Both pings run before a single `wait 2` and then the listing.
            var rows = Rows(ProgramRun.Run(home, "click ShowSubView_Action: 1", "click ButtonPing_Action: " + local, "click ButtonPing_Action: " + closed, "wait 2", "show"));

            // ICMP to the URL's host: 127.0.0.1 answers whatever the port
            Assert.Equal(2, rows.Count(r => Regex.IsMatch(r["Status"], @"^\d+ms$")));
        }

        [Fact]
        public void MoreRpcSheetAddsEditsDeletesPingsAndSwitchesTheActiveRpc()
        {
            string home = ProgramRun.NewHome();
            string closed = ClosedUrl();
            ProgramRun.Run(home, ProgramRun.AddLocalChain());
            string chain = Value(home, "select Id from Chain"), first = Value(home, "select Id from MoreChain");

            // The first run opens the more-RPC sheet, pings with an empty URL (which raises an
            // alert), pings the closed URL, adds "second" and "third" at closed URLs, and closes
            // the sheet.
            string added = ProgramRun.Run(home, "click ShowSubView_Action: 1", "click ButtonMore_Action: " + chain, "show",
                "click ButtonAdd_Action:", "click ButtonPing_Action:", "1000",
                "set TextFieldRpcName second", "set TextFieldRpcUrl " + closed, "click ButtonPing_Action:", "wait 1", "show", "click ButtonOk_Action:",
                "click ButtonAdd_Action:", "set TextFieldRpcName third", "set TextFieldRpcUrl " + closed + "/third", "click ButtonOk_Action:",
                "show", "click ButtonOk_Action:", "windows");

            // The listing before the first Add has only the active local node.
            var listed = Rows(added.Substring(0, added.IndexOf("click ButtonAdd_Action:")));
            Assert.Equal("local|True|" + RpcUrl, string.Join("|", listed.Single()["Name"], listed[0]["IsChoice"], listed[0]["RpcUrl"]));
            Assert.Contains("alert Warning: 提示 | 请输入节点RpcUrl! | 1000=确认", added);
            Assert.Matches("TextFieldPingStatus: \"\\d+ms\"", added);
            Assert.Equal(new[] { "local", "second", "third" }, Rows(added).Select(r => r["Name"]));
            Assert.DoesNotContain("WinMoreRpc", added.Substring(added.LastIndexOf("> windows")));
            // Adding nodes leaves the active URL unchanged.
            Assert.Equal(RpcUrl, Value(home, "select Url from Chain"));
            string second = Value(home, "select Id from MoreChain where Name='second'"), third = Value(home, "select Id from MoreChain where Name='third'");

            // The second run pings all three nodes, renames second, tries to delete the active
            // local node, cancels and then confirms deleting third, and selects second with the
            // radio button before OK.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 1", "click ButtonMore_Action: " + chain,
                "click ButtonPing_Action:", "wait 2", "show",
                "click TableButtonUpdate_Action: " + second, "show", "set TextFieldRpcName second-b", "click ButtonOk_Action:",
                "click TableButtonDelete_Action: " + first, "1000",
                "click TableButtonDelete_Action: " + third, "1000", "click TableButtonDelete_Action: " + third, "1001",
                "click RadioButton_Action: " + second, "show", "click ButtonOk_Action:", "show");

            string pinged = output.Substring(0, output.IndexOf("click TableButtonUpdate_Action:"));
            Assert.Equal(3, Rows(pinged).Count(r => Regex.IsMatch(r["Status"], @"^\d+ms$")));
            Assert.Contains("TextFieldRpcName: \"second\"", output);
            // Deleting the active node is refused.
            Assert.Contains("alert Warning: 提示 | 该节点为当前正在运行的节点，不能删除!local | 1000=确认", output);
            Assert.Contains("alert Warning: 提示 | 您确定要删除吗？third | 1000=取消  1001=确认", output);
            // The listing taken after the radio button and before the final OK.
            var sheet = Rows(output.Substring(0, output.LastIndexOf("click ButtonOk_Action:")));
            Assert.Equal("local:False|second-b:True", string.Join("|", sheet.Select(r => r["Name"] + ":" + r["IsChoice"])));
            var row = Rows(output).Single();
            Assert.Equal("second-b|" + closed, row["RpcName"] + "|" + row["RpcUrl"]);
            // The chain's active URL is now the second node's URL.
            Assert.Equal(closed, Value(home, "select Url from Chain"));
            // After the switch, second-b carries the chain's Id as its ParentId while local's is
            // empty.
            Assert.Equal("local:|second-b:" + chain, Value(home, "select group_concat(Name||':'||ifnull(ParentId,''),'|') from (select * from MoreChain order by Name)"));
        }
    }
}

/*
 * Each test first builds a home in one program session: the local chain, an imported sender that
 * sets the password, Token B, and optionally accounts made in the app. A second session then
 * drives one toolbar window and prints its account table with `show`. Row and Cell pull fields out
 * of those printouts, Query and Saved read the program's SQLite databases, and Coin, Token,
 * SendCoin and SendToken reach the chain directly through Nethereum, funding accounts beforehand
 * and checking balances afterwards. All tests run one at a time on the same chain, so each test
 * measures balances right before acting and compares differences or uses fresh addresses.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Nethereum.Signer;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Web3Tool.Tests
{
    /// <summary>
    /// Batch transfer, airdrop and collect-to-one (the toolbar windows), sending through stubs/chain's multi-send contract.
    /// Senders are the deployed accounts 2 and 3; recipients are accounts made in the app or imported from an .xlsx.
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// The password typed both when the home is built and in every later confirmation;
        /// Confirm("wrong1234") relies on it being different.
        /// </summary>
        const string Password = "abc12345";
        /// <summary>
        /// Read once from deployed.json when the class is first used; Key and Address read the file
        /// again on every call.
        /// </summary>
        static readonly string Rpc = (string)ProgramRun.Chain["rpcUrl"];
        static readonly string TokenB = (string)ProgramRun.Chain["contracts"]["tokenB"];

        static string Key(int account) => (string)ProgramRun.Chain["accounts"][account]["privateKey"];
        static string Address(int account) => (string)ProgramRun.Chain["accounts"][account]["address"];

        // A new home with the local chain, deployed account N imported as NAME (which sets the password),
        // COUNT accounts made in the app, Token B added as a contract, then the MORE commands.
        static string NewHome(int account, string name, int count, params string[] more)
        {
            string home = ProgramRun.NewHome();
            // AddLocalChain comes first, so Local exists before the import, the contract and the
            // new accounts are added.
            var lines = new List<object> { ProgramRun.AddLocalChain(),
                "click ShowSubView_Action: 3", "set TextFieldPrivateKey " + Key(account), "set TextFieldName " + name, "click ButtonImport_Action:",
                "set SecureTextFieldPasswordFirst " + Password, "set SecureTextFieldPassword " + Password, "click ButtonOk_Action:",
                "click ShowSubView_Action: 5", "set TextFieldAddress " + TokenB, "set TextFieldName Token B", "set TextFieldSymbol TKB", "set TextFieldUnitDecimal 18",
                "set TextFieldABI " + ProgramRun.Chain["abi"]["erc20"].ToString(Newtonsoft.Json.Formatting.None), "click ButtonContractAdd_Action:" };
            if (count > 0)
            {
                // The tests later find these accounts by the name pattern Local-Account%.
                lines.AddRange(new[] { "click ShowSubView_Action: 2", "set TextFieldCount " + count, "click ButtonCreateAccount_Action:",
                    "set SecureTextFieldPasswordFirst " + Password, "set SecureTextFieldPassword " + Password, "click ButtonOk_Action:", "wait 1" });
            }
            lines.AddRange(more);
            // This session only builds the home; the test's own Run reuses the same home and
            // therefore its databases.
            string output = ProgramRun.Run(home, lines.ToArray());
            Assert.DoesNotContain("Exception", output);
            return home;
        }

        // The first column of a query's rows in one of the program's databases.
        static string[] Query(string home, string db, string sql)
        {
            // Opens the program's database file directly, after the program's process has exited.
            using (var conn = new SqliteConnection("Data Source=" + ProgramRun.DataPath(home, db)))
            {
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandText = sql;
                var list = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) list.Add(reader.GetString(0));
                }
                // Returns every row's first column as a string, in query order; with no rows the
                // array is empty.
                return list.ToArray();
            }
        }

        // The addresses of the accounts saved under these names, in the order the windows list them.
        static string[] Saved(string home, string nameLike) =>
            Query(home, "CoinFuture.db", "select Address from Account where Name like '" + nameLike + "' order by rowid").Select(a => a.ToLowerInvariant()).ToArray();

        /// <summary>
        /// Invariant culture keeps "0.05" parsing as five hundredths under any locale.
        /// </summary>
        static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

        // Ticks row N as a user does: the row's check box (bound to IsChoice) and its action.
        static string[] Tick(int row) => new[] { "set TableViewAccount " + row, "set accountModelArray." + row + ".IsChoice 1", "click TableCheckBoxChoice_Action: 1" };

        static string[] Confirm(string password) => new[] { "1001", "set SecureTextFieldPassword " + password, "click ButtonOk_Action:" };

        // A chain with no accounts, listed before Local, so the windows open on it.
        static readonly string[] EmptyChain = { "click ShowSubView_Action: 1", "set TextFieldNetworkName Empty", "set TextFieldNetworkId 97", "set TextFieldSymbol BNB",
            "set TextFieldRpcName local", "set TextFieldRpcUrl " + Rpc, "set TextFieldChainExplorer http://127.0.0.1", "set TextFieldRemark empty", "click ButtonAddChain_Action:" };

        /// <summary>
        /// Signs with chain id 56, the network id the tests give the Local chain.
        /// </summary>
        static Web3 Web3(int account) => new Web3(new Account(Key(account), 56), Rpc);

        /// <summary>
        /// Balance in ether units, converted from wei with 18 decimals.
        /// </summary>
        static decimal Coin(string address) => Nethereum.Web3.Web3.Convert.FromWei(new Web3(Rpc).Eth.GetBalance.SendRequestAsync(address).Result.Value);

        static decimal Token(string address) => Nethereum.Web3.Web3.Convert.FromWei(new Web3(Rpc).Eth.ERC20.GetContractService(TokenB).BalanceOfQueryAsync(address).Result);

        /// <summary>
        /// Blocks until the transfer is mined and requires receipt status 1, so a failed funding
        /// step stops the test before the program runs.
        /// </summary>
        static void SendToken(int from, string to, decimal amount) =>
            Assert.Equal(1, (int)Web3(from).Eth.ERC20.GetContractService(TokenB).TransferRequestAndWaitForReceiptAsync(to, Nethereum.Web3.Web3.Convert.ToWei(amount)).Result.Status.Value);

        /// <summary>
        /// The amount is in ether units, not wei.
        /// </summary>
        static void SendCoin(int from, string to, decimal amount) =>
            Assert.Equal(1, (int)Web3(from).Eth.GetEtherTransferService().TransferEtherAndWaitForReceiptAsync(to, amount).Result.Status.Value);

        // Row N of the account table as the Kth `show` printed it (the last one by default).
        static string Row(string output, int row, int show = -1)
        {
            // shows[0] is the text before the first `show`, so index k holds the k-th printout;
            // for example Row(output, 1, 2) reads row 1 of the second table.
            string[] shows = output.Split(new[] { "> show\n" }, System.StringSplitOptions.None);
            // Matches only lines that start with four spaces and "[N] Id=", so other lines in the
            // printout are ignored.
            return Regex.Match(shows[show < 0 ? shows.Length - 1 : show], @"^    \[" + row + @"\] Id=.*$", RegexOptions.Multiline).Value;
        }

        /// <summary>
        /// Returns an empty string when the field is missing, which then fails the caller's
        /// comparison.
        /// </summary>
        static string Cell(string row, string name) => Regex.Match(row, "  " + name + "=(\\S*)").Groups[1].Value;

        static string Text(string output, string pattern) => Regex.Match(output, pattern).Groups[1].Value;

        [Fact]
        public void BatchTransferSendsCoinAndTokenToTickedAccounts()
        {
            // a second RPC node of the chain, added in the window's more-RPC sheet
            string home = NewHome(2, "Sender", 3, "click ToolBarBatchTransfer_Action:", "click ButtonRpcMore_Action:", "click ButtonAdd_Action:",
                "set TextFieldRpcName second", "set TextFieldRpcUrl " + Rpc + "/", "click ButtonOk_Action:", "click ButtonClose_Action:");
            // Recipients in insertion order, which is the order the window lists them as rows 1 to
            // 3.
            string[] to = Saved(home, "Local-Account%");
            // Single requires exactly one RPC named second; its Id is the radio button's value.
            string second = Query(home, "CoinData.db", "select Id from MoreChain where Name = 'second'").Single();
            // Gives the sender tokens; senderTokens is measured after this, so the final check
            // sees only what the batch sends.
            SendToken(0, Address(2), 1);
            decimal senderTokens = Token(Address(2));

            // Three refused attempts come first: nothing ticked, an amount of 0, and a wrong
            // password; the retry with the right password then sends coin, and selecting Token B
            // sends the same amounts as tokens.
            string output = ProgramRun.Run(home, "click ToolBarBatchTransfer_Action:", "wait 1", "set ComboBoxAccount Sender",
                "click ButtonRpcMore_Action:", "click RadioButton_Action: " + second, "click ButtonOk_Action:", "wait 2",
                "click ButtonBatchTransfer_Action:", "1000",
                Tick(1), Tick(2), "set TextFieldTransferAmount 0", "click ButtonLoadAccount_Action:", "click ButtonBatchTransfer_Action:", "1000",
                "set TextFieldTransferAmount 0.05", "click ButtonLoadAccount_Action:", "set accountModelArray.3.TransferAmount 0.07", Tick(3),
                "click ButtonBatchTransfer_Action:", Confirm("wrong1234"), "1000", "set SecureTextFieldPassword " + Password, "click ButtonOk_Action:", "wait 5",
                "set ComboBoxContract Token B", "wait 2", "click ButtonBatchTransfer_Action:", Confirm(Password), "wait 5",
                "click ButtonBatchChainBalance_Action:", "click ButtonBatchTokenBalance_Action:", "wait 2", "show");

            Assert.DoesNotContain("Exception", output);
            Assert.Contains("alert Informational: 请选择转入的地址！", output);
            Assert.Contains("alert Informational: 请确认转出的数量！", output);
            Assert.Contains("alert Informational: 输入的密码错误！", output);
            // 0.17 is 0.05 + 0.05 + 0.07: rows 1 and 2 keep the loaded 0.05 and row 3 was set to
            // 0.07 before ticking.
            Assert.Contains("是否批量转账？合约:BNB数量:0.17", output);
            Assert.Contains("是否批量转账？合约:TKB数量:0.17", output);
            // Selecting Token B fills in the 18 decimals entered when the contract was added.
            Assert.Contains("TextFieldUnitDecimal: \"18\"", output);
            decimal[] amounts = { 0.05m, 0.05m, 0.07m };
            for (int i = 0; i < 3; i++)
            {
                string row = Row(output, i + 1);
                Assert.Equal(to[i], Cell(row, "Address").ToLowerInvariant());
                Assert.Equal("1", Cell(row, "State"));
                Assert.Matches("^0x[0-9a-f]{64}$", Cell(row, "TransHash"));
                Assert.Equal(amounts[i], Number(Cell(row, "ChainBalance")));
                Assert.Equal(amounts[i], Number(Cell(row, "TokenBalance")));
                // The recipients are new accounts made for this test, so their balances equal
                // exactly what this test sent.
                Assert.Equal(amounts[i], Coin(to[i]));
                Assert.Equal(amounts[i], Token(to[i]));
            }
            // Only the token balance is compared exactly; the sender's coin also pays gas.
            Assert.Equal(senderTokens - 0.17m, Token(Address(2)));
            // Choosing the second RPC leaves its URL, the chain URL plus a slash, as the only
            // chain row's URL.
            Assert.Equal(new[] { Rpc + "/" }, Query(home, "CoinData.db", "select Url from Chain"));
        }

        [Fact]
        public void AirdropSendsRandomTokenAmountsToAddressesImportedFromExcel()
        {
            // EmptyChain makes the window open on a chain without accounts, so the session has to
            // switch to Local.
            string home = NewHome(3, "Sender", 0, EmptyChain);
            // Fresh addresses, so their token balances start at zero on the shared chain.
            string holder = EthECKey.GenerateKey().GetPublicAddress(), other = EthECKey.GenerateKey().GetPublicAddress();
            SendToken(0, Address(3), 20);
            // Holder now owns 1 token, which the holder filter should detect.
            SendToken(3, holder, 1);
            decimal senderTokens = Token(Address(3));
            string xlsx = Path.Combine(home, "airdrop.xlsx");
            using (var workbook = new XSSFWorkbook())
            {
                var sheet = workbook.CreateSheet("Sheet1");
                // The third address is too short to be valid.
                string[][] rows = { new[] { "Holder", holder }, new[] { "Other", other }, new[] { "Bad", "0x12345" } };
                for (int i = 0; i < rows.Length; i++)
                {
                    var row = sheet.CreateRow(i);
                    row.CreateCell(0).SetCellValue(rows[i][0]);
                    row.CreateCell(1).SetCellValue(rows[i][1]);
                }
                using (var file = File.Create(xlsx)) workbook.Write(file);
            }

            // Random amounts between 1 and 5 with decimals are drawn on load; the first airdrop
            // skips holders, the second sends only to zero-balance addresses.
            string output = ProgramRun.Run(home, "click ToolBarAirDrop_Action:", "wait 1", "set ComboBoxContract BNB", "set ComboBoxChain Local", "set ComboBoxAccount Sender", "set ComboBoxContract Token B", "wait 2",
                "click ButtonExcelImportAddress_Action:", xlsx,
                "set CheckBoxRandom 1", "click CheckBoxRandom_Action: 1", "set TextFieldMinAmount 1", "set TextFieldMaxAmount 5", "set CheckBoxRandomIsDecimal 1",
                "click ButtonLoadAccount_Action:", Tick(1), Tick(2), Tick(3), "wait 1", "show",
                "set CheckBoxIsHolder 1", "click ButtonAirDrop_Action:", Confirm(Password), "wait 5", "show",
                "set CheckBoxIsHolder 0", "set CheckBoxIsZero 1", "click ButtonAirDrop_Action:", Confirm(Password), "wait 2", "show");

            Assert.DoesNotContain("Exception", output);
            // Skip(1) drops the imported sender; holder and other were saved from the sheet, the
            // bad address was not.
            Assert.Equal(new[] { holder.ToLowerInvariant(), other.ToLowerInvariant() }, Saved(home, "%").Skip(1));
            decimal holderAmount = Number(Cell(Row(output, 1), "TransferAmount")), otherAmount = Number(Cell(Row(output, 2), "TransferAmount"));
            Assert.InRange(holderAmount, 1m, 5m);
            Assert.InRange(otherAmount, 1m, 5m);
            Assert.NotEqual(holderAmount, otherAmount);
            // The confirmation total is the sum of all three rows' amounts, including the bad
            // address.
            Assert.Equal(holderAmount + otherAmount + Number(Cell(Row(output, 3), "TransferAmount")), Number(Text(output, "是否批量空头？合约:TKB地址数量:3总量:(\\S+)")));
            // holders skipped (-34, with the balance found), a bad address (3), then only addresses that have sent before (-35)
            Assert.Equal("-34", Cell(Row(output, 1, 2), "State"));
            // Row 1's token balance reads 1, the token that made it a holder.
            Assert.Equal("1", Cell(Row(output, 1, 2), "TokenBalance"));
            Assert.Equal("1", Cell(Row(output, 2, 2), "State"));
            Assert.Matches("^0x[0-9a-f]{64}$", Cell(Row(output, 2, 2), "TransHash"));
            Assert.Equal("3", Cell(Row(output, 3, 2), "State"));
            // In the last printout neither address receives anything, so the balances below come
            // from the first airdrop alone.
            Assert.Equal("-35", Cell(Row(output, 1), "State"));
            Assert.Equal("-35", Cell(Row(output, 2), "State"));
            // Holder keeps only its own 1 token; other gets exactly its drawn amount, and the
            // sender loses only that.
            Assert.Equal(1m, Token(holder));
            Assert.Equal(otherAmount, Token(other));
            Assert.Equal(senderTokens - otherAmount, Token(Address(3)));
        }

        [Fact]
        public void CollectToOneSendsCoinAndTokenFromTickedAccounts()
        {
            string home = NewHome(3, "Main", 3, EmptyChain);
            string[] from = Saved(home, "Local-Account%");
            // 0.08 is below the 0.1 limit set later, so the third source must be skipped for coin.
            decimal[] coins = { 0.2m, 0.2m, 0.08m };
            for (int i = 0; i < 3; i++)
            {
                SendCoin(3, from[i], coins[i]);
                // Each source gets 2 tokens, 6 in all to collect.
                SendToken(0, from[i], 2);
            }
            // Measured after funding, since the funding itself was sent from account 3.
            decimal mainCoin = Coin(Address(3)), mainTokens = Token(Address(3));

            // the batch transfer window too opens on the chain with no accounts
            string output = ProgramRun.Run(home, "click ToolBarBatchTransfer_Action:", "wait 1", "set ComboBoxContract BNB", "close",
                "click ToolBarBatchToSingle_Action:", "wait 1", "set ComboBoxContract BNB", "set ComboBoxChain Local", "set ComboBoxAccount Main", "wait 1",
                "click ButtonBatchToSingle_Action:", "1000", Tick(1), Tick(2), Tick(3),
                "set TextFieldBatchSingleAmount 0.05", "set TextFieldBatchToSingleLimit 0.1", "click ButtonBatchToSingle_Action:", Confirm(Password), "wait 5", "show",
                "set ComboBoxContract Token B", "wait 2", "set ButtonIsAllChecked 1", "click ButtonBatchToSingle_Action:", Confirm(Password), "wait 5", "show",
                // a token transfer whose receipt does not come within the poll (the chain mines nothing meanwhile) is pending
                (System.Action)(() => { SendToken(0, from[0], 1); Assert.True(new Web3(Rpc).Client.SendRequestAsync<bool>("miner_stop").Result); }),
                "click ButtonBatchToSingle_Action:", Confirm(Password), "wait 50", "show",
                (System.Action)(() => Assert.True(new Web3(Rpc).Client.SendRequestAsync<bool>("miner_start").Result)));

            Assert.DoesNotContain("Exception", output);
            Assert.Contains("alert Informational: 请选择转入的地址！", output);
            Assert.Contains("是否要批量归集？合约:BNB地址数量:3最小限制数量:0.1归集数量:0.05", output);
            Assert.Contains("是否要批量归集？合约:TKB地址数量:3最小限制数量:0.1全部归集", output);
            // coin: 0.05 from each source holding at least the limit; token: all of it from each
            for (int i = 0; i < 3; i++)
            {
                // The first printout is the coin run, the second the token run.
                Assert.Equal(i < 2 ? "1" : "-30", Cell(Row(output, i + 1, 1), "State"));
                Assert.Equal("1", Cell(Row(output, i + 1, 2), "State"));
                Assert.Matches("^0x[0-9a-f]{64}$", Cell(Row(output, i + 1, 2), "TransHash"));
                // This includes from[0]'s extra token, which also leaves once mining restarts.
                Assert.Equal(0m, Token(from[i]));
            }
            // Two sources times 0.05 gives 0.1; the sources pay the gas, so the main account's
            // coin rises by exactly that.
            Assert.Equal(mainCoin + 0.1m, Coin(Address(3)));
            // Row 1's new token transfer stays pending (2) while mining is stopped; rows 2 and 3,
            // emptied by the second run, get -31.
            Assert.Equal(new[] { "2", "-31", "-31" }, new[] { 1, 2, 3 }.Select(i => Cell(Row(output, i), "State")));
            // 6 from the second run plus the 1 collected from from[0] in the third.
            Assert.Equal(mainTokens + 6m + 1m, Token(Address(3)));
        }
    }
}

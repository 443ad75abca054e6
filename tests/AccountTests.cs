/*
 * Drives the program through scripted commands in ProgramRun.Run and checks its account features:
 * password setup and change, batch creation, single and xlsx import, listing, balance queries,
 * edit and delete, key viewing, address copy, xlsx export and the market account picker. Most
 * tests start from a copy of one home seeded once by the lazy seed field, so tests stay
 * independent while sharing the slow setup. Results are read in three ways: from the text output
 * (alerts, `show` tables parsed by Tables, pasteboard and window lines), from the Account table in
 * CoinFuture.db, and from the chain at the RPC URL through Nethereum. Stored keys are checked by
 * decrypting them with the same AES-ECB scheme, keyed by the password's MD5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Web3Tool.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// The default password for every test; it has both digits and letters and is eight
        /// characters long, so it passes the rule that the first test exercises.
        /// </summary>
        const string Pw = "abc12345";

        /// <summary>
        /// The chain description shared by all tests (RPC URL, contract addresses, funded accounts
        /// and ABIs), taken from ProgramRun.
        /// </summary>
        static JObject Chain => ProgramRun.Chain;
        static string Rpc => (string)Chain["rpcUrl"];
        static string TokenA => (string)Chain["contracts"]["tokenA"];
        // accounts[1] is reserved for these tests (its key may be imported; nothing is spent from it).
        static string MyKey => (string)Chain["accounts"][1]["privateKey"];
        /// <summary>
        /// Derived from the key each time it is read, so it always matches the address that the
        /// import of MyKey as "mine" should produce.
        /// </summary>
        static string MyAddress => new Account(MyKey).Address;
        // accounts[0] holds the tokens; only its address is imported, to read its balances.
        static string RichAddress => new Account((string)Chain["accounts"][0]["privateKey"]).Address;

        // The password sheet's two fields and OK (WinLoginController and, with one field, WinPasswordAffirmController).
        static string[] Password(string pw = Pw)
        {
            // Returned as an array so it can be placed among the other command arrays and single
            // commands that ProgramRun.Run takes.
            return new[] { "set SecureTextFieldPasswordFirst " + pw, "set SecureTextFieldPassword " + pw, "click ButtonOk_Action:" };
        }

        // Two chains on stubs/chain (Local 56, Second 97) and the password set from the toolbar.
        static string[] Setup()
        {
            // AddLocalChain supplies the first chain; the second is added with only a name, an id
            // and a symbol. The password is set last, so callers start with both chains and a
            // password in place.
            return ProgramRun.AddLocalChain("Local")
                .Concat(new[] { "set TextFieldNetworkName Second", "set TextFieldNetworkId 97", "set TextFieldSymbol TBNB", "click ButtonAddChain_Action:",
                    "click ToolBarSetPassword_Action:" })
                .Concat(Password()).ToArray();
        }

        /// <summary>
        /// Fills the import sub view and confirms with the password. An empty key imports by
        /// address only, and an empty address lets the key decide the address; the seed's two calls
        /// use one form each.
        /// </summary>
        static string[] Import(string name, string key, string address)
        {
            return new[] { "click ShowSubView_Action: 3", "set TextFieldPrivateKey " + key, "set TextFieldAddress " + address,
                "set TextFieldName " + name, "click ButtonImport_Action:" }.Concat(Password()).ToArray();
        }

        // A home with two chains, Token A on Local, acc1..acc5 created on Local, accounts[1] imported by key ("mine")
        // and accounts[0] by address ("rich") on Local, sec1..sec2 created on Second; with the output of that run.
        static readonly Lazy<Tuple<string, string>> seed = new Lazy<Tuple<string, string>>(() =>
        {
            // Built on first use through the Lazy, once per test process, and only read
            // afterwards; tests that change data work on SeededHome copies.
            string home = ProgramRun.NewHome();
            // Compact JSON keeps the whole ABI inside the single `set` command string.
            string abi = Chain["abi"]["erc20"].ToString(Newtonsoft.Json.Formatting.None);
            // Order matters: the token contract comes first, then acc1..acc5 on the default chain,
            // then the two imports, then sec1..sec2 after the combo box is switched to Second.
            // Each `wait 1` gives a creation time to finish, and the `show` in the middle yields
            // the table that the creation test reads as Tables(output)[0].
            string output = ProgramRun.Run(home, Setup(),
                new[] { "click ShowSubView_Action: 5", "set TextFieldName Token A", "set TextFieldSymbol TKA", "set TextFieldAddress " + TokenA,
                    "set TextFieldABI " + abi, "set TextFieldUnitDecimal 18", "click ButtonContractAdd_Action:" },
                new[] { "click ShowSubView_Action: 2", "set TextFieldCount 5", "set TextFieldName acc", "click ButtonCreateAccount_Action:" },
                Password(), "wait 1", "show",
                Import("mine", MyKey, ""), Import("rich", "", RichAddress),
                new[] { "click ShowSubView_Action: 2", "set ComboBoxChain Second", "set TextFieldCount 2", "set TextFieldName sec", "click ButtonCreateAccount_Action:" },
                Password(), "wait 1");
            // Item1 is the home path and Item2 is the full output text of the seeding run.
            return Tuple.Create(home, output);
        });

        // A copy of the seeded home.
        static string SeededHome()
        {
            // File.Copy needs the target data directory to exist, so it is created first; every
            // file of the seeded data directory is then copied, giving each test its own database
            // to change.
            string home = ProgramRun.NewHome();
            Directory.CreateDirectory(ProgramRun.DataPath(home));
            foreach (string file in Directory.GetFiles(ProgramRun.DataPath(seed.Value.Item1)))
            {
                File.Copy(file, ProgramRun.DataPath(home, Path.GetFileName(file)));
            }
            return home;
        }

        // Account rows (Id, Name, Address, NetworkId, PrivateKey, Remark) in insert order.
        static List<Dictionary<string, string>> Accounts(string home)
        {
            var rows = new List<Dictionary<string, string>>();
            // Reads CoinFuture.db directly instead of going through the program, so the tests
            // check what was actually stored.
            using (var conn = new SqliteConnection("Data Source=" + ProgramRun.DataPath(home, "CoinFuture.db")))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // ORDER BY rowid gives insert order, which the tests compare with the
                    // program's listings.
                    cmd.CommandText = "SELECT Id, Name, Address, NetworkId, PrivateKey, Remark FROM Account ORDER BY rowid";
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Each column becomes a string keyed by its column name; a NULL column
                            // would also read back as an empty string, because DBNull.ToString
                            // returns empty.
                            rows.Add(Enumerable.Range(0, r.FieldCount).ToDictionary(i => r.GetName(i), i => r[i].ToString()));
                        }
                    }
                }
            }
            return rows;
        }

        static string IdOf(string home, string name)
        {
            // Single throws if the name is missing or repeated, so names in the seeded home have
            // to stay unique.
            return Accounts(home).Single(a => a["Name"] == name)["Id"];
        }

        // Each `show` listing of accountModelArray in the output: its rows' cells.
        static List<List<Dictionary<string, string>>> Tables(string output)
        {
            // Carriage returns are removed so the `\n` in the patterns works with either line
            // ending. The outer pattern finds each `  accountModelArray: N rows` header and
            // captures the lines after it that begin with four spaces and `[i] `. The inner
            // pattern splits a row into name=value cells, where a value runs lazily until two
            // spaces and the next `word=`, or until the end of the line. For example, `    [0]
            // Id=7  Name=acc1` yields Id=7 and Name=acc1.
            return Regex.Matches(output.Replace("\r", ""), @"^  accountModelArray: \d+ rows\n((?:    \[\d+\] .*\n)*)", RegexOptions.Multiline)
                .Cast<Match>()
                .Select(m => m.Groups[1].Value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => Regex.Matches(line, @"(\w+)=(.*?)(?=  \w+=|$)").Cast<Match>().ToDictionary(c => c.Groups[1].Value, c => c.Groups[2].Value))
                    .ToList())
                .ToList();
        }

        // The password's MD5 and a key stored under it, decrypted here as the program stores them (AES-ECB, key = MD5 hex).
        static string Md5(string pw)
        {
            // Lowercase hex of the UTF-8 bytes, 32 characters long; the first test searches for it
            // in User.dat.
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(pw)).Select(b => b.ToString("x2")));
        }

        static string Decrypt(string base64, string pw = Pw)
        {
            using (var aes = Aes.Create())
            {
                // The 32 ASCII characters of the hex digest form a 32-byte key, so this is
                // AES-256, not a key made from the raw 16-byte digest.
                aes.Key = Encoding.UTF8.GetBytes(Md5(pw));
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                byte[] data = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        static decimal CoinBalance(string address)
        {
            // Queries the node directly and converts from wei with FromWei's default 18 decimals,
            // the scale used to compare against the program's ChainBalance cells.
            return Web3.Convert.FromWei(new Web3(Rpc).Eth.GetBalance.SendRequestAsync(address).Result.Value);
        }

        static decimal TokenBalance(string address)
        {
            // FromWei's default 18 decimals matches the 18 unit decimals that Token A is given in
            // the seed.
            BigInteger wei = new Web3(Rpc).Eth.ERC20.GetContractService(TokenA).BalanceOfQueryAsync(address).Result;
            return Web3.Convert.FromWei(wei);
        }

        static int Count(string text, string part)
        {
            // Regex.Escape makes the text literal, so punctuation in alert messages is not read as
            // pattern syntax; the result counts matches that do not overlap.
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void PasswordMustMatchAndMeetTheRuleAChangeAsksFirstAndTheNextStartReadsItBack()
        {
            // Runs on an empty home. Mismatched fields, letters only and too few characters each
            // raise an alert, and the bare `1000` answers dismiss them before the valid password
            // is accepted.
            string home = ProgramRun.NewHome();
            string user = ProgramRun.DataPath(home, "User.dat");
            string output = ProgramRun.Run(home, "click ToolBarSetPassword_Action:",
                "set SecureTextFieldPasswordFirst abc12345", "set SecureTextFieldPassword abc12346", "click ButtonOk_Action:", "1000",
                "set SecureTextFieldPasswordFirst abcdefgh", "set SecureTextFieldPassword abcdefgh", "click ButtonOk_Action:", "1000",
                "set SecureTextFieldPasswordFirst a1", "set SecureTextFieldPassword a1", "click ButtonOk_Action:", "1000",
                Password(), "windows");
            Assert.Contains("alert Informational: 前后密码不一致！", output);
            // Two alerts, because both 'abcdefgh' (no digit) and 'a1' (too short) break the rule.
            Assert.Equal(2, Count(output, "alert Informational: 密码必须包含数字和字符，且不能小于8位！"));
            Assert.Contains("0: WindowController (NSWindow) main front", output);
            // User.dat, read as ASCII, must contain the hex MD5 of the password.
            Assert.Contains(Md5(Pw), File.ReadAllText(user, Encoding.ASCII));

            // The next start reads the stored MD5: the same password goes through at once, another asks first.
            output = ProgramRun.Run(home, "click ToolBarSetPassword_Action:", Password(),
                "click ToolBarSetPassword_Action:", Password("xyz12345"), "1000", "click ButtonOk_Action:", "1001", "windows");
            // Two prompts: the first, answered with 1000, leaves the sheet open; the second OK
            // asks again and 1001 accepts. Re-entering the old password raised no prompt.
            Assert.Equal(2, Count(output, "新密码与之前设置的密码不一致,确认修改？"));
            Assert.Contains("0: WindowController (NSWindow) main front", output);
            string stored = File.ReadAllText(user, Encoding.ASCII);
            Assert.Contains(Md5("xyz12345"), stored);
            // After the change, only the new digest is in the file.
            Assert.DoesNotContain(Md5(Pw), stored);
        }

        [Fact]
        public void CreatesFiveAccountsOnTheChosenChainWithKeysEncryptedByThePassword()
        {
            // Reads the seed's output and database instead of running the program again.
            string output = seed.Value.Item2;
            // The first `show` of the seeding run, taken right after acc1..acc5 were created.
            List<Dictionary<string, string>> shown = Tables(output)[0];
            Assert.Equal(new[] { "acc1", "acc2", "acc3", "acc4", "acc5" }, shown.Select(r => r["Name"]));
            List<Dictionary<string, string>> stored = Accounts(seed.Value.Item1).Where(a => a["Name"].StartsWith("acc")).ToList();
            // The same Ids in the same order show that the listing displays the saved rows.
            Assert.Equal(shown.Select(r => r["Id"]), stored.Select(a => a["Id"]));
            Assert.Equal(5, stored.Select(a => a["Address"]).Distinct().Count());
            foreach (var account in stored)
            {
                Assert.Equal("56", account["NetworkId"]);
                Assert.Equal("批量", account["Remark"]);
                // Each stored key decrypts under the password to a key whose address is the stored
                // address.
                Assert.Equal(account["Address"], new Account(Decrypt(account["PrivateKey"])).Address);
            }
            // sec1 and sec2 are the only rows on network 97.
            Assert.Equal(new[] { "sec1", "sec2" }, Accounts(seed.Value.Item1).Where(a => a["NetworkId"] == "97").Select(a => a["Name"]));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void ImportsOneAccountByKeyOrByAddressWithAnAlertForEachBadInput()
        {
            string home = ProgramRun.NewHome();
            string other = new Account((string)Chain["accounts"][2]["privateKey"]).Address;
            // Each bad input is followed by `1000` to dismiss its alert. The sequence is: nothing
            // entered; a key that cannot be parsed; the key of accounts[1] with the address of
            // accounts[2]; an empty address with no name; a name, which imports "mine"; the same
            // key again, which hits the duplicate check; a short address with no key; and finally
            // RichAddress, imported by address.
            string output = ProgramRun.Run(home, Setup(), "click ShowSubView_Action: 3",
                "click ButtonImport_Action:", "1000",
                "set TextFieldPrivateKey 0xnotakey", "click ButtonImport_Action:", "1000",
                "set TextFieldPrivateKey " + MyKey, "set TextFieldAddress " + other, "click ButtonImport_Action:", "1000",
                "set TextFieldAddress ", "click ButtonImport_Action:", "1000",
                "set TextFieldName mine", "click ButtonImport_Action:", Password(),
                "set TextFieldAddress ", "click ButtonImport_Action:", "1000",
                "set TextFieldPrivateKey ", "set TextFieldAddress 0x1234", "click ButtonImport_Action:", "1000",
                "set TextFieldAddress " + RichAddress, "set TextFieldName rich", "click ButtonImport_Action:", Password(), "show");
            foreach (string alert in new[] { "请输入导入的地址！", "私钥转换地址错误，请确认私钥正确！", "私钥转换地址和输入的地址不匹配，请确认！",
                "请输入地址名称！", "该地址已经添加过！", "请确认导入的地址为有效地址！" })
            {
                // Each alert appears exactly once, so no step raised the same alert twice.
                Assert.Equal(1, Count(output, "alert Informational: " + alert));
            }
            List<Dictionary<string, string>> stored = Accounts(home);
            Assert.Equal(new[] { "mine", "rich" }, stored.Select(a => a["Name"]));
            Assert.Equal(new[] { MyAddress, RichAddress }, stored.Select(a => a["Address"]));
            Assert.Equal(MyKey, Decrypt(stored[0]["PrivateKey"]));
            // The import by address keeps no key.
            Assert.Equal("", stored[1]["PrivateKey"]);
            Assert.All(stored, a => Assert.Equal("56", a["NetworkId"]));
            // The last `show` lists the same Ids as the database, in insert order.
            Assert.Equal(stored.Select(a => a["Id"]), Tables(output).Last().Select(r => r["Id"]));
        }

        [Fact]
        public void ImportsAnXlsxListingEachRowsState()
        {
            string home = ProgramRun.NewHome();
            string xlsx = Path.Combine(home, "accounts.xlsx");
            string other = new Account((string)Chain["accounts"][2]["privateKey"]).Address;
            // NPOI builds the workbook with columns for name, address, key and remark. Row 1 gives
            // a key without an address, row 2 repeats that address, row 3 pairs another address
            // with the key, and row 4 has a malformed address.
            var workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            string[][] cells =
            {
                new[] { "mine", "", MyKey, "from key" },
                new[] { "again", MyAddress, "", "already there" },
                new[] { "wrong", other, MyKey, "key of another" },
                new[] { "bad", "0xnotanaddress", "", "bad address" },
            };
            for (int i = 0; i < cells.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < 4; j++)
                {
                    row.CreateCell(j).SetCellValue(cells[i][j]);
                }
            }
            using (var stream = File.Create(xlsx))
            {
                workbook.Write(stream);
            }

            // The password sheet is answered first, and the file path is then given as a plain
            // command line after it.
            string output = ProgramRun.Run(home, Setup(), "click ShowSubView_Action: 3", "click ButtonBacthImport_Action:", Password(), xlsx, "show");
            List<Dictionary<string, string>> shown = Tables(output).Last();
            Assert.Equal(new[] { "mine", "again", "wrong", "bad" }, shown.Select(r => r["Name"]));
            // Only the first row has State 1; the three rejected rows each carry a distinct code,
            // in row order.
            Assert.Equal(new[] { "1", "80000", "80001", "80002" }, shown.Select(r => r["State"]));
            Assert.Equal(MyAddress, shown[0]["Address"]);
            // Single: only the valid row reached the database.
            Dictionary<string, string> saved = Accounts(home).Single();
            Assert.Equal(shown[0]["Id"], saved["Id"]);
            Assert.Equal("from key", saved["Remark"]);
            Assert.Equal(MyKey, Decrypt(saved["PrivateKey"]));
        }

        [Fact]
        public void ListsTheChosenChainsAccountsAndTokenContracts()
        {
            // Lists sub view 4 on Local, switches the combo box to Second and lists again, so
            // Tables returns one table per chain.
            string output = ProgramRun.Run(SeededHome(), "click ShowSubView_Action: 4", "show", "set ComboBoxChain Second", "show");
            // Local's contract choices are its native coin and Token A, while Second has only
            // TBNB; the selected index is not checked.
            Assert.Matches("ComboBoxContract: \"BNB\" selected -?\\d+ of \\[BNB \\| Token A\\]", output);
            Assert.Matches("ComboBoxContract: \"TBNB\" selected -?\\d+ of \\[TBNB\\]", output);
            List<List<Dictionary<string, string>>> tables = Tables(output);
            Assert.Equal(new[] { "acc1", "acc2", "acc3", "acc4", "acc5", "mine", "rich" }, tables[0].Select(r => r["Name"]));
            Assert.Equal(new[] { "sec1", "sec2" }, tables[1].Select(r => r["Name"]));
        }

        [Fact]
        public void QueriesCoinAndTokenBalancesAndAChainChangeDropsThePreviousChainsToken()
        {
            TokenBalance(RichAddress); // Nethereum's first calls in a process are slow: not inside the program's waits
            // Queries the coin balance first, then Token A's balance, then tries the token query
            // on Second, which has no token. Each `wait 3` lets the asynchronous queries finish
            // before the `show` that follows.
            string output = ProgramRun.Run(SeededHome(), "click ShowSubView_Action: 4",
                "click ButtonChainBalance_Action:", "wait 3", "show",
                "set ComboBoxContract Token A", "click ButtonTokenBalance_Action:", "wait 3", "show",
                "set ComboBoxChain Second", "click ButtonTokenBalance_Action:", "1000", "show");
            List<List<Dictionary<string, string>>> tables = Tables(output);
            foreach (Dictionary<string, string> row in tables[0])
            {
                // Every row's cell equals the node's own balance for that address, read right
                // after the run.
                Assert.Equal(CoinBalance(row["Address"]), decimal.Parse(row["ChainBalance"]));
            }
            // A nonzero value for mine, and for rich's token balance further down, shows that real
            // balances were fetched rather than zeros.
            Assert.True(decimal.Parse(tables[0].Single(r => r["Name"] == "mine")["ChainBalance"]) > 0);
            foreach (Dictionary<string, string> row in tables[1])
            {
                Assert.Equal(TokenBalance(row["Address"]), decimal.Parse(row["TokenBalance"]));
            }
            Assert.True(decimal.Parse(tables[1].Single(r => r["Name"] == "rich")["TokenBalance"]) > 0);
            Assert.DoesNotContain("animating", output); // the last result stopped the spinner
            // Second has no token: its token query is refused, not sent to Local's Token A.
            Assert.Contains("alert Informational: 请确认选择的是合约Token！", output);
            // The refused query left every row's TokenBalance at -1.
            Assert.All(tables[2], r => Assert.Equal("-1", r["TokenBalance"]));
        }

        [Fact]
        public void EditsDeletesAndBatchDeletesAccounts()
        {
            string home = SeededHome();
            // Steps: rename acc1 to "first" with a remark; cancel and then confirm deleting acc2;
            // try a batch delete with nothing ticked; tick rows 2 and 3, then cancel and confirm
            // the batch delete. After acc2 is gone the list is first, acc3, acc4, acc5, mine,
            // rich, so indices 2 and 3 are acc4 and acc5.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 4",
                "click TableButtonUpdate_Action: " + IdOf(home, "acc1"), "set TextFieldName first", "set TextFieldRemark edited", "click ButtonOk_Action:",
                "click TableButtonDelete_Action: " + IdOf(home, "acc2"), "1000",
                "click TableButtonDelete_Action: " + IdOf(home, "acc2"), "1001",
                "click ButtonBatchDelete_Action:", "1000",
                "set accountModelArray.2.IsChoice 1", "set accountModelArray.3.IsChoice 1", "click ButtonBatchDelete_Action:", "1000",
                "click ButtonBatchDelete_Action:", "1001", "show");
            // The delete prompt names acc2 both times: once cancelled, once confirmed.
            Assert.Equal(2, Count(output, "您确定要删除吗？acc2"));
            Assert.Contains("请选择要批量删除的地址!", output);
            Assert.Equal(2, Count(output, "您确定要批量删除吗？"));
            Assert.Equal(new[] { "first", "acc3", "mine", "rich" }, Tables(output).Last().Select(r => r["Name"]));
            List<Dictionary<string, string>> local = Accounts(home).Where(a => a["NetworkId"] == "56").ToList();
            Assert.Equal(new[] { "first", "acc3", "mine", "rich" }, local.Select(a => a["Name"]));
            Assert.Equal("edited", local[0]["Remark"]);
        }

        [Fact]
        public void ShowsAPrivateKeyInEachSubViewOnlyForTheRightPassword()
        {
            string home = SeededHome();
            Dictionary<string, string> acc1 = Accounts(home).Single(a => a["Name"] == "acc1");
            // acc1's plaintext key, decrypted from the database, is the value the viewer is
            // expected to show.
            string acc1Key = Decrypt(acc1["PrivateKey"]);
            // In sub view 2, a wrong password raises one alert, and the right one opens the
            // viewer, whose copy button puts the key on the pasteboard. In sub view 3, the copy
            // button with no Id raises the import alert; with mine's Id it shows the key, and
            // nothing is copied. In sub view 4, mine's key is copied.
            string output = ProgramRun.Run(home,
                "click ShowSubView_Action: 2", "click TableButtonCopyPrivateKey_Action: " + acc1["Id"],
                "set SecureTextFieldPassword wrong1234", "click ButtonOk_Action:", "1000",
                "set SecureTextFieldPassword " + Pw, "click ButtonOk_Action:", "show", "click ButtonCopyPrivateKey_Action:", "click ButtonCancel_Action:",
                "click ShowSubView_Action: 3", "click TableButtonCopyPrivateKey_Action:", "1000",
                "click TableButtonCopyPrivateKey_Action: " + IdOf(home, "mine"), "set SecureTextFieldPassword " + Pw, "click ButtonOk_Action:", "show",
                "click ButtonCancel_Action:",
                "click ShowSubView_Action: 4", "click TableButtonCopyPrivateKey_Action: " + IdOf(home, "mine"), "set SecureTextFieldPassword " + Pw, "click ButtonOk_Action:",
                "click ButtonCopyPrivateKey_Action:", "click ButtonCancel_Action:", "windows");
            Assert.Equal(1, Count(output, "alert Informational: 输入的密码错误！"));
            Assert.Equal(1, Count(output, "alert Informational: 请确认是否正确导入!"));
            Assert.Contains("  TextFieldAddress: \"" + acc1["Address"] + "\"\n  TextFieldPrivateKey: \"" + acc1Key + "\"", output.Replace("\r", ""));
            Assert.Equal(acc1["Address"], new Account(acc1Key).Address);
            Assert.Contains("  TextFieldAddress: \"" + MyAddress + "\"\n  TextFieldPrivateKey: \"" + MyKey + "\"", output.Replace("\r", ""));
            // Exactly two pasteboard lines, in this order, so the viewer in sub view 3 copied
            // nothing.
            Assert.Equal(new[] { acc1Key, MyKey }, Regex.Matches(output, @"^pasteboard (.*)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()));
            // Only the window list after the final command counts: both sheets must be closed by
            // then.
            string windows = output.Substring(output.LastIndexOf("> windows"));
            Assert.DoesNotContain("WinViewPrivateKey", windows);
            Assert.DoesNotContain("WinPasswordAffirm", windows);
        }

        [Fact]
        public void CopiesAnAccountsAddress()
        {
            string home = SeededHome();
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 4", "click TableButtonCopyAddress_Action: " + IdOf(home, "rich"));
            Assert.Contains("pasteboard " + RichAddress, output);
        }

        [Fact]
        public void ExportsTheTickedAccountsWithTheirKeysToXlsx()
        {
            string home = SeededHome();
            string xlsx = Path.Combine(home, "export.xlsx");
            // Exporting with nothing ticked raises the alert first. Rows 1 and 5 of Local's list
            // (acc2 and mine) are then ticked, the password is confirmed and the file path is
            // given.
            string output = ProgramRun.Run(home, "click ShowSubView_Action: 4", "click ButtonExport_Action:", "1000",
                "set accountModelArray.1.IsChoice 1", "set accountModelArray.5.IsChoice 1", "click ButtonExport_Action:",
                "set SecureTextFieldPassword " + Pw, "click ButtonOk_Action:", xlsx);
            Assert.Contains("alert Informational: 请选择要导出的地址！", output);
            Dictionary<string, string> acc2 = Accounts(home).Single(a => a["Name"] == "acc2");
            using (var stream = File.OpenRead(xlsx))
            {
                ISheet sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                // LastRowNum is zero-based, so 1 means two rows and no header row.
                Assert.Equal(1, sheet.LastRowNum);
                Func<int, string[]> row = i => Enumerable.Range(0, 4).Select(j => sheet.GetRow(i).GetCell(j).StringCellValue).ToArray();
                Assert.Equal(new[] { "acc2", acc2["Address"], Decrypt(acc2["PrivateKey"]), "批量" }, row(0));
                // mine's remark is empty because it was imported without one.
                Assert.Equal(new[] { "mine", MyAddress, MyKey, "" }, row(1));
            }
        }

        [Fact]
        public void MarketAccountPickerHandsTheTickedRowsBackToTheLpWindow()
        {
            TokenBalance(RichAddress); // Nethereum's first calls in a process are slow: not inside the program's waits
            // Opens the LP window, chooses Token A and loads the picker. It then ticks all rows
            // and clears them again, ticks rows 5 and 6 (mine and rich), each followed by that
            // row's checkbox action, queries both balances and returns with OK.
            string output = ProgramRun.Run(SeededHome(), "click ToolBarLPAuto_Action:", "set ComboBoxContractA Token A",
                "click ButtonLoadMarketAccount_Action:", "show",
                "click CheckBoxIsAllChoice_Action: 1", "show", "click CheckBoxIsAllChoice_Action: 0",
                "set accountModelArray.5.IsChoice 1", "click TableCheckBoxChoice_Action: 1",
                "set accountModelArray.6.IsChoice 1", "click TableCheckBoxChoice_Action: 1",
                "click ButtonBatchChainBalance_Action:", "wait 3", "click ButtonBatchTokenBalance_Action:", "wait 3", "show",
                "click ButtonOk_Action:", "windows", "show");
            List<List<Dictionary<string, string>>> tables = Tables(output);
            // acc1, the LP window's account, starts ticked.
            Assert.Equal(new[] { "True", "False", "False", "False", "False", "False", "False" }, tables[0].Select(r => r["IsChoice"]));
            // Ticking all marks every row.
            Assert.All(tables[1], r => Assert.Equal("True", r["IsChoice"]));
            List<Dictionary<string, string>> picked = tables[2];
            Assert.Equal(new[] { "mine", "rich" }, picked.Where(r => r["IsChoice"] == "True").Select(r => r["Name"]));
            foreach (Dictionary<string, string> row in picked)
            {
                Assert.Equal(CoinBalance(row["Address"]), decimal.Parse(row["ChainBalance"]));
                Assert.Equal(TokenBalance(row["Address"]), decimal.Parse(row["TokenBalance"]));
            }
            Assert.DoesNotContain("animating", output);
            // TextFieldTotalCount follows the tick count across the three listings: 1 (acc1), 7
            // (all rows) and 2 (mine and rich).
            Assert.Equal(new[] { "\"1\"", "\"7\"", "\"2\"" },
                Regex.Matches(output, @"^  TextFieldTotalCount: (.*)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()));
            // The LP window stays open at index 1 after the picker closes.
            Assert.Contains("1: WinLPAutoSwapController (WinLPAutoSwap) front", output);
            Assert.DoesNotContain("WinMarketAccountController (WinMarketAccount)", output.Substring(output.LastIndexOf("> windows")));
            // The LP window shows the two picked accounts.
            Assert.Contains("  TextFieldTotalAccountCount: \"2\"", output.Substring(output.LastIndexOf("> show")));
        }
    }
}

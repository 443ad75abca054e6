/*
 * Drives a macOS window that sends a token or chain coin from one chosen account to many accounts
 * of the same network through a multi-send contract. Choosing a chain reloads the contract and
 * account combo boxes and the account table from two SQLite databases, then starts background
 * ChainAcquisitionThread fetches for gas price and balances. Each fetch reports through
 * chainAcquisitionDelegateProc, which moves to the main thread before filling text fields or table
 * rows. Checking rows keeps transferTotalCount and transferTotalAmount in step;
 * ButtonBatchTransfer_Action validates them, asks for confirmation and opens a password sheet.
 * Once the password is confirmed, a BatchTransferByContractThread runs and reports each account's
 * outcome through batchTransferByContractDelegateProc. Every table change is wrapped in
 * WillChangeValue/DidChangeValue on "accountModelArray" so the bound views refresh.
 */
using System;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Web3Tool.Delegate;
using Web3Tool.Enum;
using Web3Tool.FunClass;
using Web3Tool.Sqlite;
using Web3Tool.Transformer;
using Web3Tool.UIThread;

namespace Web3Tool.Win
{
    /// <summary>
    /// 批量转账
    /// </summary>
    [Register("WinBatchTranserController")]
    public class WinBatchTranserController : NSWindowController
    {
        #region 参数定义
        /// <summary>
        /// Chain database connection supplied by the constructor. It is read for chains, contracts,
        /// combo box data and RPC changes.
        /// </summary>
        private SqliteConnection Conn;
        /// <summary>
        /// Account database connection, fetched in AwakeFromNib. LoadSelectedChain opens and closes
        /// it around the per-network account query.
        /// </summary>
        private SqliteConnection AccountConn;
        private ChainModel chainModel;
        /// <summary>
        /// Currently selected token contract. It is passed to every token fetch and to the transfer
        /// thread, and LoadSelectedChain and LoadSelectedContract replace it.
        /// </summary>
        private ContractModel contractModel = new ContractModel();
        /// <summary>
        /// Multi-send contract. Its ABI is read once from the MultiSend database in AwakeFromNib;
        /// its address and type are refreshed for each network in LoadSelectedChain.
        /// </summary>
        private ContractModel multiContract = new ContractModel();
        /// <summary>
        /// Sending account chosen in ComboBoxAccount. Its address drives the single-account balance
        /// fetches, and its private key is decrypted before a transfer.
        /// </summary>
        private AccountModel accountModel;
        /// <summary>
        /// Table rows: every account of the current network, exposed to bindings under the
        /// "accountModelArray" key.
        /// </summary>
        private NSMutableArray accountArray = new NSMutableArray();
        /// <summary>
        /// Transfer result log, bound under "chainResultModelArray". AddChainResult inserts at the
        /// front, so the newest entry comes first.
        /// </summary>
        private NSMutableArray chainResultArray = new NSMutableArray();
        private DecimalToStringTransformer decimalToStringTransformer;
        private ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
        /// <summary>
        /// Non-null exactly while a full batch chain-balance fetch is running. The toggle button,
        /// the chain switch and the IsLast callback all read or clear it.
        /// </summary>
        private ChainAcquisitionThread acquisitionThreadBatchChainBalance;
        /// <summary>
        /// Same role as the chain-balance handle, but for the batch token-balance fetch. Switching
        /// chain or contract also aborts it.
        /// </summary>
        private ChainAcquisitionThread acquisitionThreadBatchTokenBalance;
        private BatchTransferByContractThread.BatchTransferByContractDelegate batchTransferByContractDelegate;
        private WinPasswordAffirmController winPasswordAffirmController;
        private WinPasswordAffirmController.PasswordAffirmOk passwordAffirmOk;
        /// <summary>
        /// Default per-row amount, parsed once in AwakeFromNib from the text field's initial "0.1".
        /// LoadSelectedChain gives it to each row as it is loaded.
        /// </summary>
        private NSDecimalNumber transferAmount;
        /// <summary>
        /// Running sum of TransferAmount over the checked rows. For example, three checked rows at
        /// 0.1 give 0.3, and ButtonBatchTransfer_Action rejects a sum of zero or less.
        /// </summary>
        private NSDecimalNumber transferTotalAmount = new NSDecimalNumber(0);
        /// <summary>
        /// Number of checked rows. It is kept alongside the total by the row check box, the
        /// select-all check box and the load-amount button, and reset on every chain load.
        /// </summary>
        private int transferTotalCount = 0;
        private BatchTransferByContractThread batchTransferByContractThread;
        private BatchTransferTableDelegate batchTransferTableDelegate;
        /// <summary>
        /// Callback handed to WinMoreRpcController; AwakeFromNib assigns it.
        /// </summary>
        public WinMoreRpcController.WinMoreRpcDelegate winMoreRpcDelegate;
        /// <summary>
        /// Set after the contract and account combo box handlers are first attached, so later chain
        /// loads don't attach them again.
        /// </summary>
        private bool isComboBoxActionAdded;

        #endregion

        #region 构造函数

        // Called when created from unmanaged code
        public WinBatchTranserController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public WinBatchTranserController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public WinBatchTranserController()
            : base("WinBatchTranser")
        {
        }

        /// <summary>
        /// Constructor that supplies the chain database connection used by AwakeFromNib,
        /// LoadSelectedChain and the RPC dialog.
        /// </summary>
        public WinBatchTranserController(SqliteConnection conn)
            : base("WinBatchTranser")
        {
            Conn = conn;
        }

        #endregion

        #region 参数获取和设置

        /// <summary>
        /// Returns the base window cast to the WinBatchTranser type loaded from the XIB.
        /// </summary>
        public new WinBatchTranser Window
        {
            get { return (WinBatchTranser)base.Window; }
        }

        /// <summary>
        /// Because of the "as" cast, this is null if the combo box's data source is not a
        /// ComboBoxDataSource. The contract and account accessors below behave the same way.
        /// </summary>
        public ComboBoxDataSource DataSource
        {
            get { return ComboBoxChain.DataSource as ComboBoxDataSource; }
        }

        public ComboBoxDataSource ContractDataSource
        {
            get { return ComboBoxContract.DataSource as ComboBoxDataSource; }
        }

        public ComboBoxDataSource AccountDataSource
        {
            get { return ComboBoxAccount.DataSource as ComboBoxDataSource; }
        }

        /// <summary>
        /// Exported under "Chain", and the setter raises change notifications, so bindings on the
        /// chain refresh when LoadSelectedChain replaces it.
        /// </summary>
        [Export("Chain")]
        public ChainModel Chain
        {
            get { return chainModel; }
            set
            {
                WillChangeValue("Chain");
                chainModel = value;
                DidChangeValue("Chain");
            }
        }

        /// <summary>
        /// Returns the mutable array typed as NSArray. Code that mutates it must bracket the change
        /// with WillChangeValue/DidChangeValue on this key, or bound views won't update.
        /// </summary>
        [Export("accountModelArray")]
        public NSArray AccountArray
        {
            get { return accountArray; }
        }

        [Export("chainResultModelArray")]
        public NSArray ChainResultArray
        {
            get { return chainResultArray; }
        }

        /// <summary>
        /// Setter raises notifications for "Contract"; assigning contractModel directly skips them.
        /// </summary>
        public ContractModel Contract
        {
            get { return contractModel; }
            set
            {
                WillChangeValue("Contract");
                contractModel = value;
                DidChangeValue("Contract");
            }
        }

        public AccountModel Account
        {
            get { return accountModel; }
            set
            {
                WillChangeValue("Account");
                accountModel = value;
                DidChangeValue("Account");
            }
        }

        #endregion

        #region 启动函数

        /// <summary>
        /// Wires the delegates first, because the chain load at the end of this method already
        /// starts fetch threads that call back through them.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            winMoreRpcDelegate = winMoreRpcDelegateProc;

            chainAcquisitionDelegate = chainAcquisitionDelegateProc;
            batchTransferByContractDelegate = batchTransferByContractDelegateProc;
            passwordAffirmOk = passwordAffirmOkProc;

            //加载链的列表值
            ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");

            //加载账户的连接
            AccountConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);

            //合约
            var multiConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.MultiSend);
            // Initial field values. A UnitDecimal of -1 means the decimals are not known yet, and
            // the transfer button rejects that for tokens.
            TextFieldTransferAmount.StringValue = "0.1";
            TextFieldTransferTotalCount.IntValue = 0;
            TextFieldTransferTotalAmount.DoubleValue = 0;
            TextFieldUnitDecimal.DoubleValue = -1;
            // The table delegate gets the same array instance, so it sees rows added or cleared
            // later.
            batchTransferTableDelegate = new BatchTransferTableDelegate(accountArray);
            TableViewAccount.Delegate = batchTransferTableDelegate;
            // Parsed after the field is set to "0.1", so the default amount is 0.1.
            transferAmount = new NSDecimalNumber(TextFieldTransferAmount.StringValue);
            // Takes the ABI of the first multisendcontract row with type '0'. If no row matches,
            // multiContract keeps the ABI that its new ContractModel started with.
            var multiSql0 = "select * from multisendcontract where type='0'";
            var multiDs0 = SqliteHelper.ExecuteDataSet(multiConn, multiSql0, null);
            if (multiDs0.Tables[0].Rows.Count > 0)
            {
                multiContract.ABI = multiDs0.Tables[0].Rows[0]["ABI"].ToString();
            }

            // All three indicators stay hidden until a batch operation starts.
            ProgressIndicatorBatchChainBalance.Hidden = true;
            ProgressIndicatorBatchTokenBalance.Hidden = true;
            ProgressIndicatorBatchTransfer.Hidden = true;

            //chain动作
            ComboBoxChain.Changed += (sender, e) =>
            {
                // Changed fires for typed text, so the ID is looked up by string. SelectionChanged
                // below looks it up by index.
                string id = DataSource.IDForValue(ComboBoxChain.StringValue);
                LoadSelectedChain(id);
            };
            ComboBoxChain.SelectionChanged += (sender, e) =>
            {
                string id = DataSource.IDForIndex(ComboBoxChain.SelectedIndex);
                LoadSelectedChain(id);
                if (acquisitionThreadBatchTokenBalance != null)
                {
                    // A batch still running belongs to the previous chain's rows, so it is aborted
                    // and its handle cleared; this also re-arms the toggle button.
                    acquisitionThreadBatchTokenBalance.thread.Abort();
                    acquisitionThreadBatchTokenBalance = null;
                    ProgressIndicatorBatchTokenBalance.Hidden = true;
                    ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                }
                if (acquisitionThreadBatchChainBalance != null)
                {
                    acquisitionThreadBatchChainBalance.thread.Abort();
                    acquisitionThreadBatchChainBalance = null;
                    ProgressIndicatorBatchChainBalance.Hidden = true;
                    ProgressIndicatorBatchChainBalance.StopAnimation(this);
                }
            };
            // Shows the first chain and loads it. LoadSelectedChain builds Chain again from the
            // same ID.
            ComboBoxChain.StringValue = DataSource.ValueForIndex(0);
            //初始化
            Chain = new ChainModel(Conn, DataSource.IDForIndex(0));
            LoadSelectedChain(Chain.Id);
            // Floating level keeps this window above normal document windows.
            Window.Level = NSWindowLevel.Floating;
        }

        /// <summary>
        /// Adds nothing beyond the base close.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }
        #endregion

        #region 方法
        /// <summary>
        /// 加载选择的Chain
        /// </summary>
        /// <param name="id"></param>
        private void LoadSelectedChain(string id)
        {
            // The table is cleared before the ID check, so an empty ID leaves an empty table and
            // everything else unchanged.
            if (accountArray.Count > 0)
            {
                //清除列表
                WillChangeValue("accountModelArray");
                accountArray.RemoveAllObjects();
                DidChangeValue("accountModelArray");
            }
            if (id != "")
            {
                // Totals are reset because the rows they summed are rebuilt below.
                transferTotalCount = 0;
                transferTotalAmount = new NSDecimalNumber(0);
                TextFieldTransferTotalAmount.StringValue = transferTotalAmount.StringValue;
                TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
                Chain = new ChainModel(Conn, id);
                // Looks up the multi-send contract for this network and copies its address and
                // type into multiContract, which keeps the ABI it already has.
                ContractModel multiSendContract = CoreFunUtils.GetMultiSendAddress(chainModel.NetworkId);
                multiContract.Address = multiSendContract.Address;
                multiContract.Type = multiSendContract.Type;

                // -1 is a placeholder until the gas price callback arrives;
                // ButtonBatchTransfer_Action rejects any value of zero or less.
                TextFieldGasPrice.StringValue = "-1";
                transferTotalCount = 0;
                TextFieldTransferTotalCount.IntValue = transferTotalCount;
                //GasPrice
                ChainAcquisitionThread acquisitionThreadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                // Its result comes back through chainAcquisitionDelegateProc as GasPrice.
                acquisitionThreadGasPrice.start();

                //加载合约的下拉框
                ComboBoxContract.DataSource = new ComboBoxDataSource(Conn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                //下拉框动作只在第一次加载链时注册, 切换链时不再重复注册
                if (!isComboBoxActionAdded)
                {
                    // The handlers read the ContractDataSource property each time they fire, not a
                    // captured instance, so they keep working after the data source is replaced
                    // for a new chain.
                    ComboBoxContract.Changed += (sender, e) =>
                    {
                        string d = ContractDataSource.IDForValue(ComboBoxContract.StringValue);
                        LoadSelectedContract(d);
                    };
                    ComboBoxContract.SelectionChanged += (sender, e) =>
                    {
                        string d = ContractDataSource.IDForIndex(ComboBoxContract.SelectedIndex);
                        LoadSelectedContract(d);
                        // A contract switch aborts only the token batch, since chain balances
                        // don't depend on the contract.
                        if (acquisitionThreadBatchTokenBalance != null)
                        {
                            acquisitionThreadBatchTokenBalance.thread.Abort();
                            acquisitionThreadBatchTokenBalance = null;
                            ProgressIndicatorBatchTokenBalance.Hidden = true;
                            ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                        }
                    };
                }
                // Shows the first contract of the network and assigns contractModel directly,
                // rather than through the Contract setter or LoadSelectedContract.
                ComboBoxContract.StringValue = ContractDataSource.ValueForIndex(0);
                contractModel = new ContractModel(Conn, ContractDataSource.IDForIndex(0));


                //加载账户的下拉框
                ComboBoxAccount.DataSource = new ComboBoxDataSource(AccountConn, "Account", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                // Only after both groups of handlers are attached is the flag set.
                if (!isComboBoxActionAdded)
                {
                    ComboBoxAccount.Changed += (sender, e) =>
                    {
                        string d = AccountDataSource.IDForValue(ComboBoxAccount.StringValue);
                        LoadSelectedAccount(d);
                    };
                    ComboBoxAccount.SelectionChanged += (sender, e) =>
                    {
                        string d = AccountDataSource.IDForIndex(ComboBoxAccount.SelectedIndex);
                        LoadSelectedAccount(d);
                    };
                    isComboBoxActionAdded = true;
                }
                // Calls LoadSelectedAccount explicitly for the first account, which starts its
                // chain and token balance fetches against the contract chosen just above.
                ComboBoxAccount.SelectItem(0);
                string accountId = AccountDataSource.IDForIndex(0);
                LoadSelectedAccount(accountId);

                //加载当前网络下的账户列表
                AccountConn.Open();
                // Parameterized query for the network's accounts; rows are read in reader order.
                var sql = "SELECT * FROM [Account] WHERE NETWORKID = @COL1";
                using (var command = AccountConn.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@COL1", chainModel.NetworkId);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        // Sequence numbers run 1, 2, 3... in reader order.
                        int sequence = 1;//默认从1开始
                        while (reader.Read())
                        {
                            var account = new AccountModel(reader["Id"].ToString(),
                                                           reader["Name"].ToString(),
                                                           reader["Address"].ToString(),
                                                           reader["PrivateKey"].ToString(),
                                                           reader["Remark"].ToString(),
                                                           reader["CreateTime"].ToString());
                            account.Sequence = sequence;
                            // Every row gets the same default amount object;
                            // ButtonLoadAccount_Action later replaces it with the text field
                            // value.
                            account.TransferAmount = transferAmount;
                            sequence++;
                            // Each row is added through AddAccount, so each insert raises its own
                            // change notification.
                            AddAccount(account);
                        }
                    }
                }
                // Closed again once the reader is done; the connection stays closed until the next
                // chain load.
                AccountConn.Close();
                NSIndexSet set = NSIndexSet.FromIndex(0);
            }
        }

        /// <summary>
        /// 加载选择的合约，此函数加载的值在后期调用Table中的余额
        /// </summary>
        /// <param name="id"></param>
        private void LoadSelectedContract(string id)
        {
            // An empty ID from an unmatched name is ignored, and the previous contract stays in
            // place.
            if (id != "")
            {
                //重新加载合约
                Contract = new ContractModel(Conn, id);
                // -1 placeholders until the ERC-20 info and balance callbacks fill them in.
                TextFieldTotalSupply.StringValue = "-1";
                TextFieldTokenBalance.StringValue = "-1";
                TextFieldUnitDecimal.IntValue = -1;
                //加载合约的精度
                ChainAcquisitionThread acquisitionThreadUnitDecimal = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel);
                // Its ContractErc20Info result sets both total supply and decimals.
                acquisitionThreadUnitDecimal.start();
                // Token balance is fetched only once a sending account with an address is loaded.
                if (accountModel != null && !string.IsNullOrEmpty(accountModel.Address))
                {
                    ChainAcquisitionThread acquisitionThreadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, accountModel.Address);
                    acquisitionThreadTokenBalance.start();
                }
            }
        }

        /// <summary>
        /// 加载选择的账户
        /// </summary>
        /// <param name="id"></param>
        private void LoadSelectedAccount(string id)
        {
            // An empty ID leaves the previous account in place.
            if (id != "")
            {
                //重新加载账户
                Account = new AccountModel(AccountConn, id);
                // Chain and token balance fields are reset to -1 and refetched for the new
                // account.
                TextFieldChainBalance.StringValue = "-1";
                //加载链的余额
                ChainAcquisitionThread acquisitionThreadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
                acquisitionThreadChainBalance.start();
                TextFieldTokenBalance.StringValue = "-1";
                ChainAcquisitionThread acquisitionThreadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, accountModel.Address);
                acquisitionThreadTokenBalance.start();
            }
        }

        /// <summary>
        /// 获取数据接口回调
        /// </summary>
        /// <param name="acquisitionType"></param>
        /// <param name="resultModel"></param>
        private void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
            // Fetch threads call back on worker threads, so all UI and table updates are posted to
            // the main thread.
            NSApplication.SharedApplication.InvokeOnMainThread(delegate
            {
                switch (acquisitionType)
                {
                    case ChainAcquisitionType.GasPrice:
                        TextFieldGasPrice.StringValue = resultModel.DecimalValue.ToString();
                        break;
                    case ChainAcquisitionType.ChainBalance:
                        TextFieldChainBalance.StringValue = resultModel.DecimalValue.ToString();
                        break;
                    case ChainAcquisitionType.TokenBalance:
                        TextFieldTokenBalance.StringValue = resultModel.DecimalValue.ToString();
                        break;
                    case ChainAcquisitionType.ContractErc20Info:
                        TextFieldTotalSupply.StringValue = resultModel.DecimalValue.ToString();
                        // Decimals come from IntValue and total supply from DecimalValue.
                        TextFieldUnitDecimal.StringValue = resultModel.IntValue.ToString();
                        break;
                    case ChainAcquisitionType.BatchChainBalance:
                        //批量获取
                        for (nuint i = 0; i < accountArray.Count; i++)
                        {
                            // Results are matched by address, so every row holding that address is
                            // updated. UpdateAccount receives the same object, so its effect here
                            // is mainly the change notification.
                            AccountModel account = accountArray.GetItem<AccountModel>(i);
                            if (account.Address == resultModel.Address)
                            {
                                account.ChainBalance = new NSDecimalNumber(resultModel.DecimalValue);

                                UpdateAccount(i, account);
                            }
                        }

                        // IsLast marks the final result of the batch; only then is the indicator
                        // stopped and the handle cleared, re-arming the toggle button.
                        if (resultModel.IsLast)
                        {
                            //批量获取完全部数据后隐藏
                            ProgressIndicatorBatchChainBalance.StopAnimation(this);
                            ProgressIndicatorBatchChainBalance.Hidden = true;
                            acquisitionThreadBatchChainBalance = null;
                        }
                        break;
                    case ChainAcquisitionType.BatchTokenBalance:
                        for (nuint i = 0; i < accountArray.Count; i++)
                        {
                            AccountModel account = accountArray.GetItem<AccountModel>(i);
                            // Same address matching as for chain balances, but sets TokenBalance.
                            if (account.Address == resultModel.Address)
                            {
                                account.TokenBalance = new NSDecimalNumber(resultModel.DecimalValue);

                                UpdateAccount(i, account);
                            }
                        }
                        if (resultModel.IsLast)
                        {
                            //批量获取完全部数据后隐藏
                            ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                            ProgressIndicatorBatchTokenBalance.Hidden = true;
                            acquisitionThreadBatchTokenBalance = null;
                        }
                        break;
                    // These result types need no handling in this window.
                    case ChainAcquisitionType.Allowance:
                        break;
                    case ChainAcquisitionType.Approve:
                        break;
                    case ChainAcquisitionType.ContractErc721Info:
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// 密码确认回调
        /// </summary>
        /// <param name="isValid"></param>
        /// <param name="affirmOper"></param>
        private void passwordAffirmOkProc(bool isValid, AffirmOperType affirmOper)
        {
            //验证密码正确
            ChainResultModel decode = AESHelper.AesDecrypt(accountModel.PrivateKey, CoreFunType.userInfoEntity.Password);
            // Decrypting the sending account's stored key with the logged-in user's password
            // serves as the password check. Any state other than 1 shows the decrypt error and
            // stops.
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "提示",
            };
            alert.AddButton("OK");
            if (decode.State != 1)
            {
                alert.MessageText = decode.ErrorMessage;
                alert.RunModal();
                return;
            }
            // The decrypted key is stored on the sending account object that the transfer thread
            // receives.
            accountModel.PrivateKeyDecode = decode.StrValue;
            // Checked rows are marked State -1 before the run; later callbacks overwrite each
            // row's state as its result arrives.
            foreach (AccountModel model in accountArray)
            {
                if (model.IsChoice)
                {
                    WillChangeValue("accountModelArray");
                    model.State = -1;
                    DidChangeValue("accountModelArray");
                }
            }
            // The thread gets the whole accountArray, not just the checked rows, plus the sending
            // account, the token contract and the multi-send contract.
            batchTransferByContractThread = new BatchTransferByContractThread(chainModel, contractModel, multiContract, accountModel, BatchTransferType.BatchTransfer, batchTransferByContractDelegate, accountArray);
            // The total is passed as text and parsed; for example "0.3" becomes 0.3m.
            batchTransferByContractThread.transferTotalAmount = decimal.Parse(transferTotalAmount.Description);

            batchTransferByContractThread.start();
        }

        /// <summary>
        /// 批量转账Delegate
        /// </summary>
        /// <param name="batchTransferType"></param>
        /// <param name="resultModel"></param>
        private void batchTransferByContractDelegateProc(BatchTransferType batchTransferType, ChainResultModel resultModel)
        {
            // The fields are copied into a new result before the main-thread hop, so the block
            // below reads this copy.
            ChainResultModel result = new ChainResultModel(resultModel);
            result.Id = resultModel.Id;
            result.TransHash = resultModel.TransHash;
            result.BidType = resultModel.BidType;
            result.DecimalValue = resultModel.DecimalValue;
            result.IsLast = resultModel.IsLast;
            result.CreateTime = resultModel.CreateTime;

            NSApplication.SharedApplication.InvokeOnMainThread(delegate
            {
                if (batchTransferType == BatchTransferType.BatchTransfer)
                {
                    // A result with BidType > 0 is logged. If it is not a success and its state is
                    // -1, the matching row also gets that state and transaction hash.
                    if (result.BidType > 0)
                    {
                        AddChainResult(result);
                        if (result.State != 1)
                        {
                            foreach (AccountModel account in accountArray)
                            {
                                if (result.Id == account.Id && result.State == -1)
                                {
                                    WillChangeValue("accountModelArray");
                                    account.State = result.State;
                                    account.TransHash = result.TransHash;
                                    DidChangeValue("accountModelArray");
                                    return;
                                }
                            }
                        }
                        return;
                    }
                    // A non-last result with BidType 0 is per-account progress: the matching row
                    // takes the state, token balance, hash and time.
                    if (!result.IsLast)
                    {
                        foreach (AccountModel account in accountArray)
                        {
                            if (result.Id == account.Id)
                            {
                                WillChangeValue("accountModelArray");
                                account.State = result.State;
                                account.TokenBalance = new NSDecimalNumber(result.DecimalValue);
                                account.TransHash = result.TransHash;
                                account.CreateTime = result.CreateTime;

                                //刷新列表
                                DidChangeValue("accountModelArray");
                                return;
                            }
                        }
                        return;
                    }
                    else
                    {
                        // The last result clears the thread's run flag.
                        batchTransferByContractThread.isRun = false;
                        return;
                    }
                }

            });
        }

        #endregion

        #region 自定义事件
        /// <summary>
        /// RPC URL更多设置代理
        /// </summary>
        /// <param name="chain"></param>
        public void winMoreRpcDelegateProc(ChainModel chain, ChainModel curRpcChain, bool isChange)
        {
            // The RPC dialog may close without a change; only on a change is the chain updated and
            // refetched.
            if (isChange)
            {
                // The new RPC is copied into the live chain model, so every later fetch uses it;
                // RpcChange then persists it through Conn.
                chainModel.RpcName = chain.RpcName;
                chainModel.RpcUrl = chain.RpcUrl;
                //更新Chain
                ChainModel.RpcChange(Conn, chainModel, chain, curRpcChain);
                //重置Gas
                TextFieldGasPrice.DoubleValue = -1;
                //GasPrice
                ChainAcquisitionThread acquisitionThreadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                // Gas price and chain balance are refetched against the new RPC URL.
                acquisitionThreadGasPrice.start();
                //余额
                ChainAcquisitionThread acquisitionThreadBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
                acquisitionThreadBalance.start();
            }
        }

        #endregion

        #region Custom Actions
        [Export("addAccount:")]
        public void AddAccount(AccountModel account)
        {
            // Wraps the insert in change notifications so the bound table adds the row.
            WillChangeValue("accountModelArray");
            accountArray.Add(account);
            DidChangeValue("accountModelArray");
        }

        [Export("addChainResult:")]
        public void AddChainResult(ChainResultModel chainResult)
        {
            WillChangeValue("chainResultModelArray");
            // Inserting at index 0 keeps the newest result first.
            chainResultArray.Insert(chainResult, 0);
            DidChangeValue("chainResultModelArray");
        }

        /// <summary>
        /// Copies chain balance, token balance and transfer amount onto the row at index, inside
        /// one change notification.
        /// </summary>
        public void UpdateAccount(nuint index, AccountModel account)
        {
            WillChangeValue("accountModelArray");
            accountArray.GetItem<AccountModel>(index).ChainBalance = account.ChainBalance;
            accountArray.GetItem<AccountModel>(index).TokenBalance = account.TokenBalance;
            accountArray.GetItem<AccountModel>(index).TransferAmount = account.TransferAmount;
            DidChangeValue("accountModelArray");
        }
        #endregion

        #region Methods

        public void ShowWindow()
        {
            // Brings the window to the front and makes it key.
            Window.MakeKeyAndOrderFront(this);
        }
        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are connected by name from the WinBatchTranser XIB; ReleaseDesignerOutlets
        /// disposes them.
        /// </summary>
        [Outlet]
        private NSComboBox ComboBoxAccount { get; set; }

        [Outlet]
        private NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        private NSComboBox ComboBoxContract { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressIndicatorBatchChainBalance { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressIndicatorBatchTokenBalance { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressIndicatorBatchTransfer { get; set; }

        [Outlet]
        private NSTableView TableViewAccount { get; set; }

        [Outlet]
        private NSTextField TextFieldChainBalance { get; set; }

        [Outlet]
        private NSTextField TextFieldGasPrice { get; set; }

        [Outlet]
        private NSTextField TextFieldTokenBalance { get; set; }

        [Outlet]
        private NSTextField TextFieldTotalSupply { get; set; }

        [Outlet]
        private NSTextField TextFieldTransferAmount { get; set; }

        [Outlet]
        private NSTextField TextFieldTransferTotalAmount { get; set; }

        [Outlet]
        private NSTextField TextFieldTransferTotalCount { get; set; }

        [Outlet]
        private NSTextField TextFieldUnitDecimal { get; set; }

        #endregion

        #region Actions

        /// <summary>
        /// Toggle: the first press starts a batch over every row, and a press while one is running
        /// aborts it.
        /// </summary>
        [Action("ButtonBatchChainBalance_Action:")]
        private void ButtonBatchChainBalance_Action(NSButton sender)
        {
            if (acquisitionThreadBatchChainBalance == null)
            {
                // Covers the whole accountArray, checked or not; results are matched back by
                // address.
                acquisitionThreadBatchChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountArray);
                acquisitionThreadBatchChainBalance.start();
                ProgressIndicatorBatchChainBalance.Hidden = false;
                ProgressIndicatorBatchChainBalance.StartAnimation(this);
                return;
            }
            acquisitionThreadBatchChainBalance.thread.Abort();
            acquisitionThreadBatchChainBalance = null;
            ProgressIndicatorBatchChainBalance.Hidden = true;
            ProgressIndicatorBatchChainBalance.StopAnimation(this);
        }

        [Action("ButtonBatchTokenBalance_Action:")]
        private void ButtonBatchTokenBalance_Action(NSButton sender)
        {
            // A token batch needs both a contract address and an ABI; otherwise an alert is shown
            // and nothing starts.
            if (string.IsNullOrEmpty(contractModel.Address) || string.IsNullOrEmpty(contractModel.ABI))
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "请确认选择的是合约Token！",
                    InformativeText = "提示",
                };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            // Same start/abort toggle as the chain-balance button.
            if (acquisitionThreadBatchTokenBalance == null)
            {
                acquisitionThreadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, accountArray);
                acquisitionThreadBatchTokenBalance.start();
                ProgressIndicatorBatchTokenBalance.Hidden = false;
                ProgressIndicatorBatchTokenBalance.StartAnimation(this);
                return;
            }
            acquisitionThreadBatchTokenBalance.thread.Abort();
            acquisitionThreadBatchTokenBalance = null;
            ProgressIndicatorBatchTokenBalance.Hidden = true;
            ProgressIndicatorBatchTokenBalance.StopAnimation(this);
        }

        /// <summary>
        /// 点击批量转账按钮
        /// </summary>
        /// <param name="sender"></param>
        [Action("ButtonBatchTransfer_Action:")]
        private void ButtonBatchTransfer_Action(NSButton sender)
        {
            // One alert is reused for whichever check fails first.
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "提示",
            };
            alert.AddButton("OK");

            //非空验证
            if (transferTotalCount <= 0)
            {
                alert.MessageText = "请选择转入的地址！";
                alert.RunModal();
                return;
            }
            // The amount check runs after the count check, so a non-zero count with a zero amount
            // still stops here.
            if (transferTotalAmount.DoubleValue <= 0)
            {
                alert.MessageText = "请确认转出的数量！";
                alert.RunModal();
                return;
            }
            // Rejects the -1 placeholder, so a transfer can't start before a gas price has been
            // fetched.
            double gasPrice = TextFieldGasPrice.DoubleValue;
            if (gasPrice <= 0)
            {
                alert.MessageText = "请确认GasPrice！";
                alert.RunModal();
                return;
            }
            // The decimals check applies only when the contract symbol differs from the chain
            // symbol; a fetched decimals value of -1 or less blocks the transfer.
            if (chainModel.Symbol != contractModel.Symbol)
            {
                if (TextFieldUnitDecimal.IntValue < 0)
                {
                    alert.MessageText = "合约精度有误，请刷新后在试！";
                    alert.RunModal();
                    return;
                }
            }
            // The gas price is stored on chainModel, which the transfer thread receives.
            chainModel.GasPrice = (decimal)gasPrice;

            var aferAlert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "是否批量转账？合约:" + contractModel.Symbol + "数量:" + transferTotalAmount?.ToString()
            };
            aferAlert.MessageText = "提示";
            aferAlert.AddButton("取消");
            aferAlert.AddButton("确认");
            //批量转账
            var returnCode = aferAlert.RunModal();
            // Buttons map in the order added: the first ("取消") returns First, the second ("确认")
            // returns Second. Only Second continues.
            if (returnCode != (int)NSAlertButtonReturn.Second)
            {
                return;
            }
            // The transfer itself starts in passwordAffirmOkProc once this sheet confirms.
            winPasswordAffirmController = new WinPasswordAffirmController(passwordAffirmOk, AffirmOperType.TransferFrom);
            winPasswordAffirmController.ShowWindowSheet(null, Window);
        }

        /// <summary>
        /// 点击余额刷新动作
        /// </summary>
        /// <param name="sender"></param>
        [Action("ButtonChainBalanceRefresh:")]
        private void ButtonChainBalanceRefresh(NSButton sender)
        {
            //GasPrice
            ChainAcquisitionThread acquisitionThreadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
            // Refetches gas price and the sending account's chain balance.
            acquisitionThreadGasPrice.start();
            //余额
            ChainAcquisitionThread acquisitionThreadBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
            acquisitionThreadBalance.start();
        }

        [Action("ButtonLoadAccount_Action:")]
        private void ButtonLoadAccount_Action(NSButton sender)
        {
            // Applies the amount field to every row and recomputes the totals over the checked
            // rows. For example, 0.2 with four checked rows gives a count of 4 and a total of 0.8.
            NSDecimalNumber amount = new NSDecimalNumber(TextFieldTransferAmount.DoubleValue);
            transferTotalAmount = new NSDecimalNumber(0);
            transferTotalCount = 0;
            for (nuint i = 0; i < accountArray.Count; i++)
            {
                AccountModel account = accountArray.GetItem<AccountModel>(i);
                account.TransferAmount = amount;
                if (account.IsChoice)
                {
                    transferTotalCount++;
                    transferTotalAmount = transferTotalAmount.Add(amount);
                }
                //刷新列表
                UpdateAccount(i, account);
            }
            TextFieldTransferTotalAmount.StringValue = transferTotalAmount.StringValue;
            TextFieldTransferTotalCount.IntValue = transferTotalCount;
        }

        /// <summary>
        /// RPC URL 更多
        /// </summary>
        /// <param name="sender"></param>
        [Action("ButtonRpcMore_Action:")]
        private void ButtonRpcMore_Action(NSButton sender)
        {
            WinMoreRpcController winMoreRpc = new WinMoreRpcController(Conn, chainModel, winMoreRpcDelegate);
            winMoreRpc.ShowSheet(Window);
        }

        /// <summary>
        /// Contract余额刷新
        /// </summary>
        /// <param name="sender"></param>
        [Action("ButtonTokenBalanceRefresh:")]
        private void ButtonTokenBalanceRefresh(NSButton sender)
        {
            ChainAcquisitionThread acquisitionThreadUnitDecimal = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel);
            // Refetches contract info and, if an account is loaded, its token balance.
            acquisitionThreadUnitDecimal.start();
            if (accountModel != null && !string.IsNullOrEmpty(accountModel.Address))
            {
                ChainAcquisitionThread acquisitionThreadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, accountModel.Address);
                acquisitionThreadTokenBalance.start();
            }
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        [Action("CheckBoxAllChoice_Action:")]
        private void CheckBoxAllChoice_Action(NSButton sender)
        {
            // Select-all sets IsChoice on every row and rebuilds both totals from each row's own
            // TransferAmount.
            bool isChoice = sender.State == NSCellStateValue.On;
            transferTotalCount = 0;
            transferTotalAmount = new NSDecimalNumber(0);
            foreach (AccountModel account in accountArray)
            {
                // The text fields are updated on every pass while checking, so they end at the
                // full count and sum.
                if (isChoice)
                {
                    transferTotalCount++;
                    transferTotalAmount = transferTotalAmount.Add(account.TransferAmount);
                    TextFieldTransferTotalAmount.StringValue = transferTotalAmount.StringValue;
                    TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
                }
                WillChangeValue("accountModelArray");
                account.IsChoice = isChoice;
                DidChangeValue("accountModelArray");
            }
            // When unchecking, the loop never counts, so the count is already 0; the amount and
            // both fields are reset here.
            if (!isChoice)
            {
                transferTotalAmount = new NSDecimalNumber(0);
                TextFieldTransferTotalAmount.StringValue = transferTotalAmount.StringValue;
                TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
            }
        }

        /// <summary>
        /// Table   事件监听
        /// </summary>
        /// <param name="sender"></param>
        [Action("TableButtonBalance_Action:")]
        private void TableButtonBalance_Action(NSButton sender)
        {
            // The row button's AlternateTitle carries that row's address.
            string addres = sender.AlternateTitle;
            AccountModel account = new AccountModel();
            account.Address = addres;
            NSMutableArray bachTransferAddrs = new NSMutableArray();
            // Only the first row with this address is copied into a one-element list.
            foreach (AccountModel model in accountArray)
            {
                if (account.Address == model.Address)
                {
                    account.Id = model.Id;
                    account.Sequence = model.Sequence;
                    account.NetworkId = model.NetworkId;
                    bachTransferAddrs.Add(account);
                    break;
                }
            }

            // These threads are not stored in the fields, so the toggle buttons don't see them;
            // their results still go through chainAcquisitionDelegateProc, matched by address.
            ChainAcquisitionThread batchChainAcquisitionThread = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, bachTransferAddrs);
            batchChainAcquisitionThread.start();
            ChainAcquisitionThread batchTokenAcquisitionThread = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, bachTransferAddrs);
            batchTokenAcquisitionThread.start();
        }

        [Action("TableButtonTransHashToExplorer_Action:")]
        private void TableButtonTransHashToExplorer_Action(NSButton sender)
        {
            // The row button's AlternateTitle carries the transaction hash.
            string transHash = sender.AlternateTitle;
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "提示",
            };
            alert.AddButton("OK");
            if (!string.IsNullOrEmpty(transHash))
            {
                string url = chainModel.ChainExplorer;
                if (!string.IsNullOrEmpty(url))
                {
                    // The URL is the chain's explorer base followed by "/tx/" and the hash;
                    // Process.Start opens it.
                    url = url + "/tx/" + transHash;
                    System.Diagnostics.Process.Start(url);
                }
                else
                {
                    alert.MessageText = "区块链浏览器URL为空!";
                    alert.RunModal();
                    return;
                }
            }
            else
            {
                alert.MessageText = "哈希值为空!";
                alert.RunModal();
                return;
            }
        }

        /// <summary>
        /// CheckBox处理选择列表
        /// </summary>
        /// <param name="sender"></param>
        [Action("TableCheckBoxChoice_Action:")]
        private void TableCheckBoxChoice_Action(NSButton sender)
        {
            // The row is found with RowForView on the check box, and that row's TransferAmount is
            // added or subtracted. For example, unchecking a 0.1 row takes 3 / 0.3 to 2 / 0.2.
            if (sender.State == NSCellStateValue.On)
            {
                //选中
                transferTotalCount++;
                transferTotalAmount = transferTotalAmount.Add(accountArray.GetItem<AccountModel>((nuint)TableViewAccount.RowForView(sender)).TransferAmount);
            }
            else
            {
                //取消选中
                transferTotalCount--;
                transferTotalAmount = transferTotalAmount.Subtract(accountArray.GetItem<AccountModel>((nuint)TableViewAccount.RowForView(sender)).TransferAmount);
            }
            TextFieldTransferTotalAmount.StringValue = transferTotalAmount.StringValue;
            TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
        }

        #endregion

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks skip any outlet that is
        /// already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ComboBoxAccount != null)
            {
                ComboBoxAccount.Dispose();
                ComboBoxAccount = null;
            }

            if (ComboBoxChain != null)
            {
                ComboBoxChain.Dispose();
                ComboBoxChain = null;
            }

            if (ComboBoxContract != null)
            {
                ComboBoxContract.Dispose();
                ComboBoxContract = null;
            }

            if (ProgressIndicatorBatchChainBalance != null)
            {
                ProgressIndicatorBatchChainBalance.Dispose();
                ProgressIndicatorBatchChainBalance = null;
            }

            if (ProgressIndicatorBatchTokenBalance != null)
            {
                ProgressIndicatorBatchTokenBalance.Dispose();
                ProgressIndicatorBatchTokenBalance = null;
            }

            if (ProgressIndicatorBatchTransfer != null)
            {
                ProgressIndicatorBatchTransfer.Dispose();
                ProgressIndicatorBatchTransfer = null;
            }

            if (TableViewAccount != null)
            {
                TableViewAccount.Dispose();
                TableViewAccount = null;
            }

            if (TextFieldChainBalance != null)
            {
                TextFieldChainBalance.Dispose();
                TextFieldChainBalance = null;
            }

            if (TextFieldGasPrice != null)
            {
                TextFieldGasPrice.Dispose();
                TextFieldGasPrice = null;
            }

            if (TextFieldTokenBalance != null)
            {
                TextFieldTokenBalance.Dispose();
                TextFieldTokenBalance = null;
            }

            if (TextFieldTotalSupply != null)
            {
                TextFieldTotalSupply.Dispose();
                TextFieldTotalSupply = null;
            }

            if (TextFieldTransferAmount != null)
            {
                TextFieldTransferAmount.Dispose();
                TextFieldTransferAmount = null;
            }

            if (TextFieldTransferTotalAmount != null)
            {
                TextFieldTransferTotalAmount.Dispose();
                TextFieldTransferTotalAmount = null;
            }

            if (TextFieldTransferTotalCount != null)
            {
                TextFieldTransferTotalCount.Dispose();
                TextFieldTransferTotalCount = null;
            }

            if (TextFieldUnitDecimal != null)
            {
                TextFieldUnitDecimal.Dispose();
                TextFieldUnitDecimal = null;
            }
        }
    }
}

/*
 * Runs a floating window that moves funds from many accounts into one. The user picks a chain, a
 * token contract and a target account, and every account on that chain's network is listed in a
 * table. Gas price, balances and token info come from ChainAcquisitionThread workers, whose
 * callbacks go through chainAcquisitionDelegateProc on the main thread into text fields or table
 * rows. After checks, a confirmation and a password sheet, passwordAffirmOkProc starts a
 * BatchTransferByContractThread over the checked rows, and batchTransferByContractDelegateProc
 * reports each result. Every change to the shared accountArray is wrapped in Will/DidChangeValue
 * so the bound table redraws.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using ObjCRuntime;
using Web3Tool.DataModel;
using Web3Tool.Enum;
using Mono.Data.Sqlite;
using Web3Tool.Sqlite;
using Web3Tool.FunClass;
using Web3Tool.UIThread;
using System.Data;

namespace Web3Tool.Win
{
    /// <summary>
    /// Makes the class visible to the Objective-C runtime under this name, so nib and runtime code
    /// can create it.
    /// </summary>
    [Register("WinBatchToSingleController")]
    public class WinBatchToSingleController : NSWindowController
    {
        /// <summary>
        /// Chain and contract database, passed in by the constructor. It feeds the chain and
        /// contract data sources, ChainModel, ContractModel and RPC changes.
        /// </summary>
        SqliteConnection Conn;
        /// <summary>
        /// Account database, obtained in AwakeFromNib. LoadSelectedChain opens and closes it
        /// explicitly around its account query.
        /// </summary>
        SqliteConnection AccountConn;
        /// <summary>
        /// The selected token contract. It starts empty, so the address and ABI check in
        /// ButtonBatchTokenBalance_Action fails until a chain load or contract selection replaces
        /// it.
        /// </summary>
        ContractModel contractModel = new ContractModel();
        /// <summary>
        /// Contract that carries out the batch transfer. Its ABI is read once in AwakeFromNib, and
        /// its address and type are reset for each chain in LoadSelectedChain.
        /// </summary>
        ContractModel multiContract = new ContractModel();
        ChainModel chainModel;
        AccountModel accountModel;
        NSMutableArray chainArray = new NSMutableArray();
        /// <summary>
        /// Table rows, one AccountModel per account of the current network. The same instance is
        /// shared with the table delegate, the batch balance threads and the transfer thread.
        /// </summary>
        NSMutableArray accountArray = new NSMutableArray();
        /// <summary>
        /// Transfer results, newest first, exposed to bindings as chainResultModelArraySingle.
        /// </summary>
        NSMutableArray chainResultArray = new NSMutableArray();

        /// <summary>
        /// Running batch balance threads. Null means none is running; a non-null value makes the
        /// matching button stop the thread instead of starting another.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchChainBalance;
        ChainAcquisitionThread acquisitionThreadBatchTokenBalance;
        ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
        BatchTransferByContractThread.BatchTransferByContractDelegate batchTransferByContractDelegate;
        WinPasswordAffirmController winPasswordAffirmController;
        WinPasswordAffirmController.PasswordAffirmOk passwordAffirmOk;
        NSDecimalNumber transferAmount;
        /// <summary>
        /// Number of checked table rows, kept by the two checkbox actions and reset to 0 on each
        /// chain load. The transfer is refused while it is 0 or less.
        /// </summary>
        int transferTotalCount = 0;
        BatchTransferByContractThread batchTransferByContractThread;
        Delegate.BatchTransferTableDelegate batchTransferTableDelegate;

        /// <summary>
        /// These three values are read from the form when the transfer is confirmed, then handed to
        /// the transfer thread and the rows.
        /// </summary>
        bool isAllBatchToSingle = false;
        decimal batchToSingleLimit = 0;
        decimal batchToSingleAmount = 0;
        /// <summary>
        /// Set after the first chain load so the contract and account combo box handlers are
        /// attached only once.
        /// </summary>
        bool isComboBoxActionAdded = false;

        /// <summary>
        /// Callback given to WinMoreRpcController. It is set to winMoreRpcDelegateProc in
        /// AwakeFromNib.
        /// </summary>
        public WinMoreRpcController.WinMoreRpcDelegate winMoreRpcDelegate;

        #region Constructors

        // Called when created from unmanaged code
        public WinBatchToSingleController(nint handle) : base(handle)
        {
           
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public WinBatchToSingleController(NSCoder coder) : base(coder)
        {

        }

        /// <summary>
        /// AwakeFromNib reads Conn. The window controller loads its nib only after construction,
        /// when the window is first needed, so Conn is already set by then.
        /// </summary>
        public WinBatchToSingleController(SqliteConnection conn) : base("WinBatchToSingle")
        {
            this.Conn = conn;
        }

        #endregion

        public new WinBatchToSingle Window
        {
            // Casts the base window to the nib's own window class.
            get { return (WinBatchToSingle)base.Window; }
        }

        public Web3Tool.DataSource.ComboBoxDataSource DataSource
        {
            get
            {
                // The as-cast yields null if the combo box holds any other kind of data source.
                return ComboBoxChain.DataSource as Web3Tool.DataSource.ComboBoxDataSource;
            }
        }
        public Web3Tool.DataSource.ComboBoxDataSource ContractDataSource
        {
            get
            {
                return ComboBoxContract.DataSource as Web3Tool.DataSource.ComboBoxDataSource;
            }
        }
        public Web3Tool.DataSource.ComboBoxDataSource AccountDataSource
        {
            get
            {
                return ComboBoxAccount.DataSource as Web3Tool.DataSource.ComboBoxDataSource;
            }
        }

       

        /// <summary>
        /// Exported for key-value observing. The setter sends change notifications around the
        /// assignment so bound controls update.
        /// </summary>
        [Export("Chain")]
        public Web3Tool.DataModel.ChainModel Chain
        {
            get
            {
                return this.chainModel;
            }
            set
            {
                this.WillChangeValue("Chain");
                this.chainModel = value;
                this.DidChangeValue("Chain");
            }
        }

        /// <summary>
        /// Returns the live mutable array. Every change to it must be wrapped in
        /// Will/DidChangeValue on this key, or bindings will not refresh.
        /// </summary>
        [Export("accountModelArray")]
        public NSArray AccountArray
        {
            get
            {
                return accountArray;
            }
        }

        [Export("chainResultModelArraySingle")]
        public NSArray ChainResultArray
        {
            get
            {
                return chainResultArray;
            }
        }

        [Export("addChainResult:")]
        public void AddChainResult(ChainResultModel chainResult)
        {
            this.WillChangeValue("chainResultModelArraySingle");
            // Inserting at index 0 keeps the newest result at the top of the list.
            chainResultArray.Insert(chainResult, 0);
            this.DidChangeValue("chainResultModelArraySingle");
        }

        public Web3Tool.DataModel.ContractModel Contract
        {
            get
            {
                return this.contractModel;
            }
            set
            {
                this.WillChangeValue("Contract");
                this.contractModel = value;
                this.DidChangeValue("Contract");
            }
        }
        public Web3Tool.DataModel.AccountModel Account
        {
            get
            {
                return this.accountModel;
            }
            set
            {
                this.WillChangeValue("Account");
                this.accountModel = value;
                this.DidChangeValue("Account");
            }
        }

        /// <summary>
        /// Setup order matters here. The three callbacks are assigned before any worker thread is
        /// created, and the handlers are attached before the first LoadSelectedChain, which starts
        /// the threads that report back through them.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            winMoreRpcDelegate = this.winMoreRpcDelegateProc;

            // Chain names come from Conn. Entries are looked up by value or by index to get the
            // row id that LoadSelectedChain expects.
            ComboBoxChain.DataSource = new Web3Tool.DataSource.ComboBoxDataSource(Conn, "Chain", "Name");
            AccountConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);
            var multiSendDbConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.MultiSend);
            chainAcquisitionDelegate = chainAcquisitionDelegateProc;
            passwordAffirmOk = passwordAffirmOkProc;
            batchTransferByContractDelegate = batchTransferByContractDelegateProc;

            ProgressIndicatorBatchChainBalance.Hidden = true;
            ProgressIndicatorBatchTokenBalance.Hidden = true;

            // The table delegate gets the same accountArray instance, so it always sees the
            // current rows.
            batchTransferTableDelegate = new Delegate.BatchTransferTableDelegate(accountArray);
            TableViewAccount.Delegate = batchTransferTableDelegate;

            // The limit starts at 0, which leaves it out of the confirmation text. The per-account
            // amount starts at 0.1.
            TextFieldBatchToSingleLimit.DoubleValue = 0;
            batchToSingleLimit = (decimal)TextFieldBatchToSingleLimit.DoubleValue;

            TextFieldBatchSingleAmount.DoubleValue = 0.1;
            batchToSingleAmount = (decimal)TextFieldBatchSingleAmount.DoubleValue;

            // Only the first multisend contract row of type '0' is used. If there is none,
            // multiContract.ABI stays unset.
            string sql = "select * from multisendcontract where type='0'";
            DataSet ds = Web3Tool.Sqlite.SqliteHelper.ExecuteDataSet(multiSendDbConn, sql, null);
            if (ds.Tables[0].Rows.Count > 0)
            {
                multiContract.ABI = ds.Tables[0].Rows[0]["ABI"].ToString();
            }

            // Changed fires when text is typed. IDForValue maps the typed name to an id.
            // LoadSelectedChain still empties the table when the id is "", but skips loading the
            // rest.
            ComboBoxChain.Changed += (object sender, EventArgs e) =>
            {
                var id = DataSource.IDForValue(ComboBoxChain.StringValue);

                LoadSelectedChain(id);
            };
            // A picked chain also aborts both batch balance threads, because their results would
            // target the previous chain's rows.
            ComboBoxChain.SelectionChanged += (object sender, EventArgs e) =>
            {
                var id = DataSource.IDForIndex(ComboBoxChain.SelectedIndex);

                LoadSelectedChain(id);

                if (acquisitionThreadBatchChainBalance != null)
                {
                    acquisitionThreadBatchChainBalance.thread.Abort();
                    acquisitionThreadBatchChainBalance = null;
                }
                ProgressIndicatorBatchChainBalance.Hidden = true;
                ProgressIndicatorBatchChainBalance.StopAnimation(this);
                if (acquisitionThreadBatchTokenBalance != null)
                {
                    acquisitionThreadBatchTokenBalance.thread.Abort();
                    acquisitionThreadBatchTokenBalance = null;
                }
                ProgressIndicatorBatchTokenBalance.Hidden = true;
                ProgressIndicatorBatchTokenBalance.StopAnimation(this);
            };

            // Shows and loads the first chain so the window opens fully populated.
            ComboBoxChain.StringValue = DataSource.ValueForIndex(0);
            Chain = new ChainModel(Conn, DataSource.IDForIndex(0));

            LoadSelectedChain(Chain.Id);

            // Floating level keeps this window above normal document windows.
            this.Window.Level = NSWindowLevel.Floating;
        }

        /// <summary>
        /// Always empties the table first. Everything else runs only for a non-empty id: chain
        /// model, multisend address, gas price, contract list, account list and the reloaded rows.
        /// </summary>
        void LoadSelectedChain(string id)
        {
            if (accountArray.Count > 0)
            {
                this.WillChangeValue("accountModelArray");
                accountArray.RemoveAllObjects();
                this.DidChangeValue("accountModelArray");
            }

            if (id != "")
            {
                Chain = new ChainModel(Conn, id);
                // The multisend contract is looked up per network, so its address and type follow
                // the chain.
                Web3Tool.DataModel.ContractModel multiSendContract = Web3Tool.FunClass.CoreFunUtils.GetMultiSendAddress(chainModel.NetworkId);
                multiContract.Address = multiSendContract.Address;
                multiContract.Type = multiSendContract.Type;

                // -1 is a placeholder until the gas price thread reports. The transfer rejects a
                // gas price of 0 or less, so it stays blocked until a real price arrives.
                TextFieldGasPrice.StringValue = "-1";

                // The table is rebuilt below, so the checked count restarts at 0.
                transferTotalCount = 0;
                TextFieldTransferTotalCount.IntValue = transferTotalCount;

                var threadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, this.chainModel.RpcUrl, this.chainAcquisitionDelegate);
                threadGasPrice.start();

                // Lists only contracts whose NetworkId matches the selected chain.
                ComboBoxContract.DataSource = new Web3Tool.DataSource.ComboBoxDataSource(Conn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());

                //下拉框动作只在第一次加载链时注册, 切换链时不再重复注册
                if (!isComboBoxActionAdded)
                {
                    // The handler reads ContractDataSource when the event fires, so it follows the
                    // data source that is replaced on each chain load.
                    ComboBoxContract.Changed += (object sender, EventArgs e) =>
                    {
                        var id2 = ContractDataSource.IDForValue(ComboBoxContract.StringValue);

                        LoadSelectedContract(id2);
                    };
                    // Picking another contract also aborts a running batch token balance thread,
                    // whose results belong to the old contract.
                    ComboBoxContract.SelectionChanged += (object sender, EventArgs e) =>
                    {
                        var id2 = ContractDataSource.IDForIndex(ComboBoxContract.SelectedIndex);

                        LoadSelectedContract(id2);

                        if (acquisitionThreadBatchTokenBalance != null)
                        {
                            acquisitionThreadBatchTokenBalance.thread.Abort();
                            acquisitionThreadBatchTokenBalance = null;
                        }
                        ProgressIndicatorBatchTokenBalance.Hidden = true;
                        ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                    };
                }

                ComboBoxContract.StringValue = ContractDataSource.ValueForIndex(0);
                // Assigns the field directly, bypassing the Contract setter. That sends no change
                // notification and starts no contract info thread; LoadSelectedAccount below still
                // uses this contract for the token balance.
                this.contractModel = new Web3Tool.DataModel.ContractModel(Conn, ContractDataSource.IDForIndex(0));

                // Accounts come from AccountConn and are filtered by the chain's NetworkId.
                ComboBoxAccount.DataSource = new Web3Tool.DataSource.ComboBoxDataSource(AccountConn, "Account", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());

                if (!isComboBoxActionAdded)
                {
                    ComboBoxAccount.Changed += (object sender, EventArgs e) =>
                    {
                        var id2 = AccountDataSource.IDForValue(ComboBoxAccount.StringValue);

                        LoadSelectedAccount(id2);
                    };
                    ComboBoxAccount.SelectionChanged += (object sender, EventArgs e) =>
                    {
                        var id2 = AccountDataSource.IDForIndex(ComboBoxAccount.SelectedIndex);

                        LoadSelectedAccount(id2);
                    };
                    isComboBoxActionAdded = true;
                }

                ComboBoxAccount.SelectItem(0);
                var id1 = AccountDataSource.IDForIndex(0);

                // Loads the first account as the collection target and starts its chain and token
                // balance lookups.
                LoadSelectedAccount(id1);

                AccountConn.Open();
                using (SqliteCommand command = AccountConn.CreateCommand())
                {
                    // The network id is passed as a parameter rather than built into the SQL text.
                    command.CommandText = "SELECT * FROM [Account] WHERE NETWORKID = @COL1";
                    command.Parameters.AddWithValue("@COL1", chainModel.NetworkId);

                    using (SqliteDataReader rdr = command.ExecuteReader())
                    {

                        // Rows are numbered 1, 2, 3… in reader order. With three matching
                        // accounts, their Sequence values are 1, 2 and 3.
                        int seq = 1;
                        while (rdr.Read())
                        {
                            AccountModel account = new AccountModel(rdr["Id"].ToString(), rdr["Name"].ToString(), rdr["Address"].ToString(), rdr["PrivateKey"].ToString(), rdr["Remark"].ToString(), rdr["CreateTime"].ToString());
                            account.Sequence = seq;
                            account.TransferAmount = transferAmount;
                            seq++;
                            // AddAccount sends change notifications for each row, so the table
                            // grows as rows are read.
                            AddAccount(account);
                        }
                    }
                }
                AccountConn.Close();

                NSIndexSet indexSet = NSIndexSet.FromIndex(0);
            }
        }

        /// <summary>
        /// Ignores an empty id. Otherwise it loads the contract and sets total supply, token
        /// balance and decimals to -1 until the contract info thread reports. A decimals value of
        /// -1 later blocks the transfer for tokens whose symbol differs from the chain's.
        /// </summary>
        void LoadSelectedContract(string id)
        {
            if (id != "")
            {
                Contract = new Web3Tool.DataModel.ContractModel(Conn, id);

                TextFieldTotalSupply.StringValue = "-1";
                TextFieldTokenBalance.StringValue = "-1";
                TextFieldUnitDecimal.IntValue = -1;

                var threadContractInfo = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, this.contractModel);
                threadContractInfo.start();

                // The token balance is fetched only once an account with an address is loaded.
                if (accountModel != null && !String.IsNullOrEmpty(accountModel.Address))
                {
                    var threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, this.contractModel, accountModel.Address);
                    threadTokenBalance.start();
                }
            }
        }

        /// <summary>
        /// Needs chainModel to be loaded, because both threads use its RpcUrl. The token balance
        /// uses whatever contractModel is current.
        /// </summary>
        void LoadSelectedAccount(string id)
        {
            if (id != "")
            {
                Account = new AccountModel(AccountConn, id);

                TextFieldChainBalance.StringValue = "-1";
                var threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, accountModel.Address);
                threadChainBalance.start();

                TextFieldTokenBalance.StringValue = "-1";
                var threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, this.contractModel, accountModel.Address);
                threadTokenBalance.start();
            }
        }

        /// <summary>
        /// Worker threads call this. The body is marshalled to the main thread because AppKit
        /// controls and the bound array must only be touched there. In the batch cases, a result
        /// updates every row whose address matches, so duplicate addresses all change. IsLast stops
        /// and hides the matching progress indicator.
        /// </summary>
        private void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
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
                        TextFieldUnitDecimal.StringValue = resultModel.IntValue.ToString();
                        break;
                    case ChainAcquisitionType.BatchChainBalance:
                        for (var i = 0; i < (int)accountArray.Count; i++)
                        {
                            var childAccountModel = accountArray.GetItem<AccountModel>((nuint)i);
                            // Rows are matched by address, not by index, so results can arrive in
                            // any order.
                            if (childAccountModel.Address == resultModel.Address)
                            {
                                childAccountModel.ChainBalance = new NSDecimalNumber(resultModel.DecimalValue);
                                UpdateAccount((nuint)i, childAccountModel);
                            }
                        }

                        // Only the result flagged IsLast ends the progress display. Earlier
                        // results leave the indicator running.
                        if (resultModel.IsLast)
                        {
                            ProgressIndicatorBatchChainBalance.StopAnimation(this);
                            ProgressIndicatorBatchChainBalance.Hidden = true;
                        }
                        break;
                    case ChainAcquisitionType.BatchTokenBalance:
                        for (var i = 0; i < (int)accountArray.Count; i++)
                        {
                            var childAccountModel = accountArray.GetItem<AccountModel>((nuint)i);
                            if (childAccountModel.Address == resultModel.Address)
                            {
                                childAccountModel.TokenBalance = new NSDecimalNumber(resultModel.DecimalValue);
                                UpdateAccount((nuint)i, childAccountModel);
                            }
                        }

                        if (resultModel.IsLast)
                        {
                            ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                            ProgressIndicatorBatchTokenBalance.Hidden = true;
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Runs after the password sheet succeeds. Each checked row's stored key is decrypted with
        /// the user's password into PrivateKeyDecode, and its Amount is set to the batch amount. A
        /// decryption State of 1 sets the row's State to -1; any other State is copied to the row,
        /// so a failed row keeps its failure code.
        /// </summary>
        private void passwordAffirmOkProc(bool isValid, AffirmOperType affirmOper)
        {
            NSAlert alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Informational;
            alert.InformativeText = "提示";
            alert.AddButton("OK");
            foreach (AccountModel item in accountArray)
            {
                if (item.IsChoice == true)
                {
                    var resultModel = Web3Tool.FunClass.AESHelper.AesDecrypt(item.PrivateKey, Web3Tool.FunClass.CoreFunType.userInfoEntity.Password);
                    var state = -1;
                    if (resultModel.State != 1)
                    {
                        state = resultModel.State;
                    }
                    item.PrivateKeyDecode = resultModel.StrValue;

                    this.WillChangeValue("accountModelArray");
                    item.Amount = batchToSingleAmount;
                    item.State = state;
                    this.DidChangeValue("accountModelArray");
                }
            }
            // accountModel is the single receiving account. All rows go to the thread, checked or
            // not, and the row Amount, limit and "all" flag decide how much moves.
            batchTransferByContractThread = new BatchTransferByContractThread(chainModel, contractModel, multiContract, accountModel, BatchTransferType.BatchToSingle, this.batchTransferByContractDelegate, accountArray);
            batchTransferByContractThread.isAllAmountBatchToSingle = isAllBatchToSingle;
            batchTransferByContractThread.batchToSingleLimit = batchToSingleLimit;
            batchTransferByContractThread.start();
        }

        /// <summary>
        /// Builds a separate ChainResultModel with Id, TransHash and BidType copied before
        /// switching threads, so the main-thread block uses its own object rather than the
        /// worker's.
        /// </summary>
        void batchTransferByContractDelegateProc(BatchTransferType batchTransferType, ChainResultModel resultModel)
        {
            ChainResultModel result = new ChainResultModel(resultModel);
            result.Id = resultModel.Id;
            result.TransHash = resultModel.TransHash;
            result.BidType = resultModel.BidType;
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                if (batchTransferType == BatchTransferType.BatchToSingle)
                {
                    // Results with BidType above 0 go into the result log. They change a row only
                    // when State is -1; results with BidType of 0 or less update the matching
                    // row's state and hash for any state.
                    if (result.BidType > 0)
                    {
                        AddChainResult(result);
                        if (result.State != 1)
                        {
                            foreach (AccountModel item in accountArray)
                            {
                                if (result.Id == item.Id && result.State == -1)
                                {
                                    this.WillChangeValue("accountModelArray");
                                    item.State = result.State;
                                    item.TransHash = result.TransHash;
                                    this.DidChangeValue("accountModelArray");
                                    // Returns after the first matching row, so only one row per Id
                                    // is updated.
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (AccountModel item in accountArray)
                        {
                            if (result.Id == item.Id)
                            {
                                this.WillChangeValue("accountModelArray");
                                item.State = result.State;
                                item.TransHash = result.TransHash;
                                this.DidChangeValue("accountModelArray");
                                return;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Called by the RPC sheet. When isChange is true, it copies the new RPC name and URL into
        /// the current chain, saves them with ChainModel.RpcChange, and refetches gas price and
        /// chain balance from the new URL. A false isChange does nothing.
        /// </summary>
        public void winMoreRpcDelegateProc(ChainModel chain, ChainModel curRpcChain, bool isChange)
        {
            if (isChange)
            {
                chainModel.RpcName = chain.RpcName;
                chainModel.RpcUrl = chain.RpcUrl;
                ChainModel.RpcChange(Conn, chainModel, chain, curRpcChain);

                var threadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, this.chainModel.RpcUrl, this.chainAcquisitionDelegate);
                threadGasPrice.start();
                var threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, accountModel.Address);
                threadChainBalance.start();
            }
        }

        [Export("addAccount:")]
        public void AddAccount(AccountModel account)
        {
            this.WillChangeValue("accountModelArray");
            accountArray.Add(account);
            this.DidChangeValue("accountModelArray");
        }

        /// <summary>
        /// Copies only the two balances and the transfer amount into the stored row at index. The
        /// change notifications make the bound table redraw that data.
        /// </summary>
        public void UpdateAccount(nuint index, AccountModel account)
        {
            this.WillChangeValue("accountModelArray");

            accountArray.GetItem<AccountModel>(index).ChainBalance = account.ChainBalance;
            accountArray.GetItem<AccountModel>(index).TokenBalance = account.TokenBalance;
            accountArray.GetItem<AccountModel>(index).TransferAmount = account.TransferAmount;

            this.DidChangeValue("accountModelArray");
        }

        public void ShowWindow()
        {
            // Brings the window to the front and makes it key.
            Window.MakeKeyAndOrderFront(this);
        }

        [Outlet]
        NSButton ButtonIsAllChecked { get; set; }

        [Outlet]
        NSComboBox ComboBoxAccount { get; set; }

        [Outlet]
        NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        NSComboBox ComboBoxContract { get; set; }

        [Outlet]
        NSProgressIndicator ProgressIndicatorBatchChainBalance { get; set; }

        [Outlet]
        NSProgressIndicator ProgressIndicatorBatchTokenBalance { get; set; }

        [Outlet]
        NSTableView TableViewAccount { get; set; }

        [Outlet]
        NSTextField TextFieldBatchSingleAmount { get; set; }

        [Outlet]
        NSTextField TextFieldBatchToSingleLimit { get; set; }

        [Outlet]
        NSTextField TextFieldChainBalance { get; set; }

        [Outlet]
        NSTextField TextFieldGasPrice { get; set; }

        [Outlet]
        NSTextField TextFieldTokenBalance { get; set; }

        [Outlet]
        NSTextField TextFieldTotalSupply { get; set; }

        [Outlet]
        NSTextField TextFieldTransferTotalCount { get; set; }

        [Outlet]
        NSTextField TextFieldUnitDecimal { get; set; }

        [Action("ButtonBalanceRefresh_Action:")]
        void ButtonBalanceRefresh_Action(NSButton sender)
        {
            // Refreshes both balances of the selected target account against the current contract.
            var threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, accountModel.Address);
            threadChainBalance.start();

            var threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, this.contractModel, accountModel.Address);
            threadTokenBalance.start();

        }

        /// <summary>
        /// Toggles the batch chain balance lookup. The first click starts it over all rows and
        /// shows the spinner; a click while the field is set aborts the thread and clears it.
        /// </summary>
        [Action("ButtonBatchChainBalance_Action:")]
        void ButtonBatchChainBalance_Action(NSButton sender)
        {
            if (acquisitionThreadBatchChainBalance == null)
            {
                acquisitionThreadBatchChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, accountArray);
                acquisitionThreadBatchChainBalance.start();
                ProgressIndicatorBatchChainBalance.Hidden = false;
                ProgressIndicatorBatchChainBalance.StartAnimation(this);
            }
            else
            {
                acquisitionThreadBatchChainBalance.thread.Abort();
                acquisitionThreadBatchChainBalance = null;
                ProgressIndicatorBatchChainBalance.Hidden = true;
                ProgressIndicatorBatchChainBalance.StopAnimation(this);
            }
        }

        [Action("ButtonBatchTokenBalance_Action:")]
        void ButtonBatchTokenBalance_Action(NSButton sender)
        {
            // Without both an address and an ABI, the batch token lookup cannot run, so the user
            // is alerted and nothing starts.
            if (String.IsNullOrEmpty(this.contractModel.Address) || String.IsNullOrEmpty(this.contractModel.ABI))
            {
                NSAlert alert = new NSAlert();
                alert.AlertStyle = NSAlertStyle.Informational;
                alert.MessageText = "请确认选择的是合约Token！";
                alert.InformativeText = "提示";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            if (acquisitionThreadBatchTokenBalance == null)
            {

                acquisitionThreadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, contractModel, accountArray);
                acquisitionThreadBatchTokenBalance.start();
                ProgressIndicatorBatchTokenBalance.Hidden = false;
                ProgressIndicatorBatchTokenBalance.StartAnimation(this);
            }
            else
            {
                acquisitionThreadBatchTokenBalance.thread.Abort();
                acquisitionThreadBatchTokenBalance = null;
                ProgressIndicatorBatchTokenBalance.Hidden = true;
                ProgressIndicatorBatchTokenBalance.StopAnimation(this);
            }
        }

        /// <summary>
        /// Checks run in this order: at least one checked row; a positive amount unless "all" is
        /// checked; a gas price above 0; and decimals of 0 or more when the contract symbol differs
        /// from the chain's. Example: while the gas field still shows -1, DoubleValue is -1 and the
        /// alert stops the transfer.
        /// </summary>
        [Action("ButtonBatchToSingle_Action:")]
        void ButtonBatchToSingle_Action(NSButton sender)
        {
            NSAlert alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Informational;
            alert.InformativeText = "提示";
            alert.AddButton("OK");
            if (transferTotalCount <= 0)
            {
                alert.MessageText = "请选择转入的地址！";
                alert.RunModal();
                return;
            }
            if (ButtonIsAllChecked.State == NSCellStateValue.On)
            {
                isAllBatchToSingle = true;
            }
            else
            {
                // The amount is re-read from the field on each attempt. With the box unchecked, an
                // entry of 0 fails here.
                batchToSingleAmount = (decimal)TextFieldBatchSingleAmount.DoubleValue;
                if (batchToSingleAmount <= 0)
                {
                    alert.MessageText = "请输入正确的归集数量！";
                    alert.RunModal();
                    return;
                }
                isAllBatchToSingle = false;
            }


            var gasPrice = TextFieldGasPrice.DoubleValue;
            if (gasPrice <= 0)
            {
                alert.MessageText = "请确认GasPrice！";
                alert.RunModal();
                return;
            }
            else
            {
                if (chainModel.Symbol != contractModel.Symbol && TextFieldUnitDecimal.IntValue < 0)
                {
                    alert.MessageText = "合约精度有误，请刷新后在试！";
                    alert.RunModal();
                    return;
                }
            }

            // A limit of 0 or less is left out of the confirmation text. It is still passed to the
            // transfer thread later.
            batchToSingleLimit = (decimal)TextFieldBatchToSingleLimit.DoubleValue;

            // The gas price shown in the field becomes the chain's gas price for the transfer.
            this.chainModel.GasPrice = (decimal)gasPrice;

            var alert2 = new NSAlert();
            alert2.AlertStyle = NSAlertStyle.Warning;
            alert2.MessageText = "提示";
            string message = "是否要批量归集？合约:" + contractModel.Symbol + "地址数量:" + transferTotalCount.ToString();
            if (batchToSingleLimit > 0)
            {
                message = message + "最小限制数量:" + batchToSingleLimit.ToString();
            }
            if (isAllBatchToSingle)
            {
                message += "全部归集";
            }
            else
            {
                message = message + "归集数量:" + batchToSingleAmount.ToString();
            }


            alert2.InformativeText = message;
            alert2.AddButton("取消");
            alert2.AddButton("确认");

            // The buttons were added cancel first, confirm second, so Second means confirm. Only
            // then does the password sheet open; its callback is passwordAffirmOkProc.
            if (alert2.RunModal() == (int)NSAlertButtonReturn.Second)
            {
                winPasswordAffirmController = new WinPasswordAffirmController(passwordAffirmOk, AffirmOperType.TransferFrom);
                winPasswordAffirmController.ShowWindowSheet(null, Window);
            }
        }


        [Action("ButtonContractRefresh_Action:")]
        void ButtonContractRefresh_Action(NSButton sender)
        {
            // Refetches total supply and decimals for the current contract.
            var threadContractInfo = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, this.contractModel);
            threadContractInfo.start();

        }

        [Action("ButtonGasRefresh_Action:")]
        void ButtonGasRefresh_Action(NSButton sender)
        {
            var threadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, this.chainModel.RpcUrl, this.chainAcquisitionDelegate);
            threadGasPrice.start();
        }

        [Action("ButtonRpcMore_Action:")]
        void ButtonRpcMore_Action(NSButton sender)
        {
            // Opens the RPC selection sheet for the current chain. Changes come back through
            // winMoreRpcDelegate.
            var winMoreRpc = new WinMoreRpcController(Conn, chainModel, this.winMoreRpcDelegate);
            winMoreRpc.ShowSheet(Window);
        }

        //全选
        [Action("CheckBoxAllChoice_Action:")]
        void CheckBoxAllChoice_Action(NSButton sender)
        {
            // Recounts from 0. Selecting sets every row and counts them, so 3 rows give 3;
            // deselecting clears every row and leaves 0. The field is written inside the loop when
            // selecting and once after the loop when deselecting.
            bool isSelect = (sender.State == NSCellStateValue.On ? true : false);
            transferTotalCount = 0;
            foreach (AccountModel item in accountArray)
            {
                if (isSelect)
                {
                    transferTotalCount++;
                    TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
                }
                this.WillChangeValue("accountModelArray");
                item.IsChoice = isSelect;
                this.DidChangeValue("accountModelArray");
            }
            if (!isSelect)
            {
                TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
            }
        }

        //余额刷新
        [Action("TableButtonBalance_Action:")]
        void TableButtonBalance_Action(NSButton sender)
        {
            // The row's address is carried in the button's AlternateTitle.
            var address = sender.AlternateTitle;
            // Builds a one-item list holding a fresh model with the first matching row's address,
            // Id, Sequence and NetworkId. If no row matches, the list is empty.
            AccountModel accountModelItem = new AccountModel();
            accountModelItem.Address = address;
            NSMutableArray childAccountArray = new NSMutableArray();
            foreach (AccountModel item in accountArray)
            {
                if (accountModelItem.Address == item.Address)
                {
                    accountModelItem.Id = item.Id;
                    accountModelItem.Sequence = item.Sequence;
                    accountModelItem.NetworkId = item.NetworkId;
                    childAccountArray.Add(accountModelItem);
                    break;
                }
            }
            // These threads are not stored, so the toggle buttons cannot stop them. Their results
            // reach the row through the address match in chainAcquisitionDelegateProc.
            var threadBatchChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, childAccountArray);
            threadBatchChainBalance.start();
            var threadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, this.chainModel.RpcUrl, this.chainAcquisitionDelegate, contractModel,childAccountArray);
            threadBatchTokenBalance.start();
        }

        //交易查询浏览器
        [Action("TableButtonTransHashToExplorer_Action:")]
        void TableButtonTransHashToExplorer_Action(NSButton sender)
        {
            // The transaction hash is carried in the button's AlternateTitle.
            var transHash = sender.AlternateTitle;

            NSAlert alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Informational;
            alert.InformativeText = "提示";
            alert.AddButton("OK");
            if (!String.IsNullOrEmpty(transHash))
            {
                var chainExplorer = chainModel.ChainExplorer;
                if (!String.IsNullOrEmpty(chainExplorer))
                {
                    // The link is the explorer base followed by "/tx/" and the hash. Process.Start
                    // opens it with the system's default handler.
                    chainExplorer = chainExplorer + "/tx/" + transHash;
                    System.Diagnostics.Process.Start(chainExplorer);
                }
                else
                {
                    alert.MessageText = "区块链浏览器URL为空!";
                    alert.RunModal();
                }
            }
            else
            {
                alert.MessageText = "哈希值为空!";
                alert.RunModal();
            }
        }

        //选中
        [Action("TableCheckBoxChoice_Action:")]
        void TableCheckBoxChoice_Action(NSButton sender)
        {
            // Each row checkbox moves the count by one. The count is never recomputed from the
            // rows, so it stays right only if every toggle comes through here or through
            // select-all.
            if (sender.State == NSCellStateValue.On)
            {
                transferTotalCount++;
            }
            else
            {
                transferTotalCount--;
            }

            TextFieldTransferTotalCount.StringValue = transferTotalCount.ToString();
        }

        /// <summary>
        /// Disposes each designer outlet and sets it to null. The null checks make a second call do
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ButtonIsAllChecked != null)
            {
                ButtonIsAllChecked.Dispose();
                ButtonIsAllChecked = null;
            }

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

            if (TableViewAccount != null)
            {
                TableViewAccount.Dispose();
                TableViewAccount = null;
            }

            if (TextFieldBatchSingleAmount != null)
            {
                TextFieldBatchSingleAmount.Dispose();
                TextFieldBatchSingleAmount = null;
            }

            if (TextFieldBatchToSingleLimit != null)
            {
                TextFieldBatchToSingleLimit.Dispose();
                TextFieldBatchToSingleLimit = null;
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

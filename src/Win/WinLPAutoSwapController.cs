/*
 * Drives a window for placing automated buy and sell swap orders against a DEX liquidity pool for
 * one or more accounts. Choosing a chain reloads the DEX, token A, token B and account pickers
 * from three SQLite connections and starts ChainAcquisitionThread queries for gas price, token
 * decimals and balances. Their results return through delegate callbacks that run on the main
 * thread. The pool-view button creates the pool-info thread, which finds the pool address and then
 * its price, and two swap threads, one for buys and one for sells. The put-up buttons build one
 * order per market account and append it both to a swap thread's queue and to lPPutUpArray, the
 * table's backing list. Callbacks edit that list under lPPutUpEntityArrLock and locate rows by
 * Sequence - 1, so the pool must be viewed before orders are put up, and orders put up before a
 * thread is started.
 */
using System;
using System.IO;
using System.Data;
using System.Threading;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.Enum;
using Web3Tool.Delegate;
using Web3Tool.UIThread;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Web3Tool.FunClass;

namespace Web3Tool.Win
{
    [Register ("WinLPAutoSwapController")]
    public partial class WinLPAutoSwapController : NSWindowController
    {
        /// <summary>
        /// Passed in by the constructor and read by the chain picker's data source, so it must be
        /// set before AwakeFromNib runs. Chain rows, token A contracts and RPC changes all use it.
        /// </summary>
        private SqliteConnection Conn;
        /// <summary>
        /// Obtained in AwakeFromNib. LoadSelectedChain opens and closes it explicitly around its
        /// account query.
        /// </summary>
        private SqliteConnection AccountConn;
        /// <summary>
        /// Supplies the LPContract rows that hold the router, factory and pair data, and also the
        /// token B contract list.
        /// </summary>
        private SqliteConnection DexConn;
        /// <summary>
        /// Backing field for Chain. Nearly every background query reads its RpcUrl, and the put-up
        /// buttons overwrite its GasPrice from the gas-price text fields.
        /// </summary>
        private ChainModel chainModel;
        /// <summary>
        /// Backing field for Account, the single selected account. Its Address is the target of
        /// every single-account balance query.
        /// </summary>
        private AccountModel accountModel;
        /// <summary>
        /// Handed to both swap threads when they are created. Nothing in this class assigns to it.
        /// </summary>
        LPInfoModel lPInfoModel = new LPInfoModel();
        /// <summary>
        /// Backing field for ContractA. A UnitDecimal of -1 means the decimals are still being
        /// fetched, and balance queries wait until it turns positive.
        /// </summary>
        ContractModel contractAModel = new ContractModel();
        ContractModel contractBModel = new ContractModel();
        /// <summary>
        /// On each chain load, Address and Type are copied into this existing instance from
        /// CoreFunUtils.GetMultiSendAddress.
        /// </summary>
        ContractModel multiContract = new ContractModel();
        /// <summary>
        /// Filled in place from the selected LPContract row. Its Address is the spender in
        /// allowance and approve queries and the key for the factory and pair lookups.
        /// </summary>
        private ContractModel contractRouter = new ContractModel();
        /// <summary>
        /// The ABI comes from the type '1' row in ButtonLPInfo_Action, and the Address comes from
        /// the pool-address callback.
        /// </summary>
        private ContractModel contractLP = new ContractModel();
        /// <summary>
        /// The ABI and Address come from the type '2' row found under the router's address.
        /// </summary>
        private ContractModel contractFactory = new ContractModel();

        NSMutableArray chainArray = new NSMutableArray();
        /// <summary>
        /// Exported to bindings as chainResultModelArray. AddChainResult inserts at index 0, so the
        /// newest result always comes first.
        /// </summary>
        NSMutableArray chainResultArray = new NSMutableArray();
        /// <summary>
        /// Exported as accountModelArray. Each chain load empties it and refills it with accounts
        /// numbered from 1 in read order.
        /// </summary>
        NSMutableArray accountArray = new NSMutableArray();
        /// <summary>
        /// The accounts that orders and batch queries are built for. Selecting an account reduces
        /// it to that one account, and the market-account window can replace it with its own list.
        /// </summary>
        NSMutableArray marketAccountArray = new NSMutableArray();

        /// <summary>
        /// Backing list for the orders table. An order's Sequence is Count + 1 at the time it is
        /// appended, and rows are only ever removed all at once, so the row with Sequence n always
        /// sits at index n - 1.
        /// </summary>
        NSMutableArray lPPutUpArray = new NSMutableArray();
        /// <summary>
        /// Guards writes to lPPutUpArray. AddLPPutUpModelArray, UpdateLPPutUpModelArray and
        /// UpdateLPPutUpAliveTime take it themselves, so callers must not already hold it: a
        /// default ReaderWriterLockSlim rejects recursive entry. UpdateLPPutUpBalance and
        /// UpdateLPPutUpState do not take it, so callers wrap them.
        /// </summary>
        public System.Threading.ReaderWriterLockSlim lPPutUpEntityArrLock = new ReaderWriterLockSlim();

        WinMarketAccountController winMarketAccountController;

        /// <summary>
        /// The delegate fields are assigned in AwakeFromNib, before any thread that is handed one
        /// gets created.
        /// </summary>
        private LPInfoThread.LPInfoDelegate lPInfoDelegate;
        WinMarketAccountController.WinMarketAccountDelegate winMarketAccountDelegate;
        /// <summary>
        /// A non-null value means the pool view is active. ButtonLPInfo_Action uses it as its
        /// on/off state, and both put-up buttons refuse to run while it is null.
        /// </summary>
        LPInfoThread lPInfoThread;
        /// <summary>
        /// Created and started by the pool-address callback once a pool has been found.
        /// </summary>
        LPInfoThread lPInfoPriceThread;
        /// <summary>
        /// Created by ButtonLPInfo_Action. Buy orders are queued in its lPBuyPutUpEntityArr, and it
        /// is started by ButtonPutUpBuyStart_Action.
        /// </summary>
        LPSwapThread lPSwapThreadBuy;
        /// <summary>
        /// The sell counterpart. Sell orders are queued in its lPSellPutUpEntityArr.
        /// </summary>
        LPSwapThread lPSwapThreadSell;
        LPSwapThread.LPSwapDelegate lPSwapDelegate;
        /// <summary>
        /// Given lPPutUpArray itself, with arrayType 1, so it reads the same list the put-up and
        /// update methods change.
        /// </summary>
        BatchTransferTableDelegate batchTransferTableDelegate;
        /// <summary>
        /// Token returned by AddObserver. It is kept so WindowWillClose can unregister the same
        /// observation.
        /// </summary>
        NSObject textFieldObserver;

        /// <summary>
        /// For the chain-balance and token-balance batches, a non-null field means a run is in
        /// progress. The button then aborts it, and the final (IsLast) callback sets the field back
        /// to null.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchChainBalance;
        /// <summary>
        /// Shared by the token A and token B balance buttons, so pressing either one while a run is
        /// in progress stops that run rather than starting a second one.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchTokenBalance;
        /// <summary>
        /// The allowance and approve fields are overwritten on each press and are never used as
        /// in-progress flags.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchAllowanceA;
        ChainAcquisitionThread acquisitionThreadBatchAllowanceB;
        ChainAcquisitionThread acquisitionThreadBatchApproveA;
        ChainAcquisitionThread acquisitionThreadBatchApproveB;
        /// <summary>
        /// Shared by every ChainAcquisitionThread this class creates. Its handler tells results
        /// apart by acquisition type and by contract or account address.
        /// </summary>
        private ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
        /// <summary>
        /// Public because WinMoreRpcController receives it from ButtonRpcMore_Action and calls it
        /// back after an RPC is chosen.
        /// </summary>
        public WinMoreRpcController.WinMoreRpcDelegate winMoreRpcDelegate;

        #region Constructors
        // Called when created from unmanaged code
        public WinLPAutoSwapController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public WinLPAutoSwapController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the WinLPAutoSwap nib. The connection stored here must be usable when AwakeFromNib
        /// builds the chain picker.
        /// </summary>
        public WinLPAutoSwapController(SqliteConnection conn) : base("WinLPAutoSwap")
        {
            Conn = conn;
        }

        /// <summary>
        /// Key-value-coded collection that a nib binding reads. Changes are announced through
        /// WillChangeValue and DidChangeValue under this key.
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

        #endregion
        /// <summary>
        /// Assigns the delegates first, because the LoadSelectedChain call at the end already
        /// starts threads that need chainAcquisitionDelegate. Each picker gets two handlers:
        /// Changed resolves typed text by value, and SelectionChanged resolves a picked item by
        /// index.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            winMoreRpcDelegate = winMoreRpcDelegateProc;
            winMarketAccountDelegate = winMarketAccountDelegateProc;
            chainAcquisitionDelegate = chainAcquisitionDelegateProc;
            lPInfoDelegate = lPInfoDelegateProc;
            lPSwapDelegate = lPSwapDelegateProc;
            // The table delegate wraps the same list object that the KVO methods below change, so
            // row updates show up in the table.
            batchTransferTableDelegate = new BatchTransferTableDelegate(lPPutUpArray);
            batchTransferTableDelegate.arrayType = 1;
            TableViewLPPutUp.Delegate = batchTransferTableDelegate;
            this.ProgressIndicatorBatchChainBalance.Hidden = true;
            this.ProgressIndicatorBatchTokenBalance.Hidden = true;
            this.ProgressIndicatorBatchTokenAllowance.Hidden = true;
            // Removing the observer on close keeps the notification center from calling back into
            // a closed window.
            Window.WillClose += WindowWillClose;
            // Observes text changes of TextFieldSellAmountA only. The handler just writes the new
            // text to the console.
            textFieldObserver = NSNotificationCenter.DefaultCenter.AddObserver( new NSString("NSTextFieldTextDidChangeNotification"),(notification)=>TextFieldDidChange(notification),TextFieldSellAmountA);
            ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");
            // Connections for the Account and Dex databases, obtained before any handler or loader
            // below uses them.
            AccountConn = Web3Tool.Sqlite.SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);
            DexConn = Web3Tool.Sqlite.SqliteConnLoad.GetDatabaseConnection(DbFileType.Dex);
            // Typed text is mapped back to a row id through the data source's value lookup; the
            // selection handler below uses the index lookup instead.
            ComboBoxChain.Changed += (object sender, EventArgs e) =>
            {
                string id = ChainDataSource.IDForValue(ComboBoxChain.StringValue);
                LoadSelectedChain(id);
            };
            ComboBoxChain.SelectionChanged += (object sender, EventArgs e) =>
            {
                string id = ChainDataSource.IDForIndex(ComboBoxChain.SelectedIndex);
                LoadSelectedChain(id);
            };
            ComboBoxDex.Changed += (object sender, EventArgs e) =>
            {
                string dexId = DexDataSource.IDForValue(ComboBoxDex.StringValue);
                LoadSelectedDex(dexId);
            };
            ComboBoxDex.SelectionChanged += (object sender, EventArgs e) =>
            {
                string dexId = DexDataSource.IDForIndex(ComboBoxDex.SelectedIndex);
                LoadSelectedDex(dexId);
            };
            ComboBoxContractA.Changed += (object sender, EventArgs e) =>
            {
                string idA = ContractADataSource.IDForValue(ComboBoxContractA.StringValue);
                LoadSelectedContractA(idA);
            };
            ComboBoxContractA.SelectionChanged += (object sender, EventArgs e) =>
            {
                string idA = ContractADataSource.IDForIndex(ComboBoxContractA.SelectedIndex);
                LoadSelectedContractA(idA);
            };
            ComboBoxContractB.Changed += (object sender, EventArgs e) =>
            {
                string idB = ContractBDataSource.IDForValue(ComboBoxContractB.StringValue);
                LoadSelectedContractB(idB);
            };
            ComboBoxContractB.SelectionChanged += (object sender, EventArgs e) =>
            {
                string idB = ContractBDataSource.IDForIndex(ComboBoxContractB.SelectedIndex);
                LoadSelectedContractB(idB);
            };
            ComboBoxAccount.Changed += (object sender, EventArgs e) =>
            {
                string idA = AccountDataSource.IDForValue(ComboBoxAccount.StringValue);
                LoadSelectedAccount(idA);
            };
            ComboBoxAccount.SelectionChanged += (object sender, EventArgs e) =>
            {
                string idA = AccountDataSource.IDForIndex(ComboBoxAccount.SelectedIndex);
                LoadSelectedAccount(idA);
            };
            // Starts with the first chain. Chain is set here so that chainModel is not null during
            // the load, and LoadSelectedChain then builds a fresh ChainModel from the same id.
            ComboBoxChain.StringValue = ChainDataSource.ValueForIndex(0);
            Chain = new ChainModel(Conn, ChainDataSource.IDForIndex(0));
            LoadSelectedChain(Chain.Id);
            // A floating level keeps this window above ordinary document windows.
            Window.Level = NSWindowLevel.Floating;
        }

        /// <summary>
        /// Paired with the AddObserver call in AwakeFromNib.
        /// </summary>
        void WindowWillClose(object sender, EventArgs e)
        {
            NSNotificationCenter.DefaultCenter.RemoveObserver(textFieldObserver);
        }
        /// <summary>
        /// 加载选中的链信息
        /// </summary>
        /// <param name="id">公链ID</param>
        private void LoadSelectedChain(string id)
        {
            #region 加载选中的链id
            // Clears the account list inside KVO notifications so bindings drop the old chain's
            // accounts before new ones arrive. If id is empty, the list stays empty.
            if (accountArray.Count > 0)
            {
                WillChangeValue("accountModelArray");
                accountArray.RemoveAllObjects();
                DidChangeValue("accountModelArray");
            }
            // An empty id leaves every other field and picker as it was.
            if(id != "")
            {
                // Goes through the Chain setter, so observers of "Chain" are notified and
                // chainModel is replaced before anything below reads it.
                this.Chain = new ChainModel(Conn,id);
                ContractModel tempMultiContract = CoreFunUtils.GetMultiSendAddress(chainModel.NetworkId);
                multiContract.Address = tempMultiContract.Address;
                multiContract.Type = tempMultiContract.Type;
                // -1 marks the gas price as pending. The GasPrice callback only overwrites it with
                // a value above zero, so a failed fetch leaves -1, which the put-up buttons
                // reject.
                TextFieldBuyGasPrice.StringValue = "-1";
                TextFieldSellGasPrice.StringValue = "-1";
                chainModel.GasPrice = -1;
                // Gas price is fetched from the new chain's RPC in the background, and the result
                // arrives in chainAcquisitionDelegateProc.
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                thread.start();

                // DEX list: LPContract rows from the Dex database, filtered on this network id and
                // on Type equal to the given value. The first entry is loaded into contractRouter
                // right away.
                ComboBoxDex.DataSource = new ComboBoxDataSource(DexConn, "LPContract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString(), "Type","100000");
                ComboBoxDex.StringValue = DexDataSource.ValueForIndex(0);
                string tempId = DexDataSource.IDForIndex(0);
                LoadSelectedDex(tempId);

                // Token A entries come from Conn, while token B entries below come from DexConn,
                // so the two pickers can list different contracts.
                ComboBoxContractA.DataSource = new ComboBoxDataSource(Conn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                ComboBoxContractA.StringValue = ContractADataSource.ValueForIndex(0);
                // This starts the decimals fetch; the line after it then replaces contractAModel
                // with a fresh object. The UnitDecimal callback matches by address, not by object,
                // so the result still lands on the replacement.
                LoadSelectedContractA(ContractADataSource.IDForIndex(0));
                contractAModel = new ContractModel(Conn, ContractADataSource.IDForIndex(0));

                // Same sequence as token A, reading the Dex database. Selecting the first entry
                // triggers a decimals fetch, and a fresh model is then loaded for the same id.
                ComboBoxContractB.DataSource = new ComboBoxDataSource(DexConn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                ComboBoxContractB.StringValue = ContractBDataSource.ValueForIndex(0);
                LoadSelectedContractB(ContractBDataSource.IDForIndex(0));
                contractBModel = new ContractModel(DexConn, ContractBDataSource.IDForIndex(0));

                // Selecting index 0 programmatically may not raise SelectionChanged, so the first
                // account is loaded explicitly.
                ComboBoxAccount.DataSource = new ComboBoxDataSource(AccountConn, "Account", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                ComboBoxAccount.SelectItem(0);
                string accountId = AccountDataSource.IDForIndex(0);
                LoadSelectedAccount(accountId);

                // The list query below fills accountArray with every account on this network,
                // independent of the single account just selected.
                AccountConn.Open();
                using (SqliteCommand cmd = AccountConn.CreateCommand())
                {
                    // The network id is bound as a parameter, not formatted into the text.
                    cmd.CommandText = @"SELECT * FROM [Account] WHERE NETWORKID = @COL1";
                    cmd.Parameters.AddWithValue("@COL1", chainModel.NetworkId);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // Sequence starts at 1 and follows reader order. With three rows, the
                        // accounts get 1, 2 and 3.
                        int i = 1;
                        while (rdr.Read())
                        {
                            AccountModel account = new AccountModel(rdr["Id"].ToString(), rdr["Name"].ToString(), rdr["Address"].ToString(), rdr["PrivateKey"].ToString(), rdr["Remark"].ToString(), rdr["CreateTime"].ToString());
                            account.Sequence = i;
                            i++;
                            // AddAccount wraps each insert in KVO notifications, so the binding is
                            // refreshed once per account.
                            this.AddAccount(account);
                        }
                    }
                }
                AccountConn.Close();
            }
            #endregion
        }

        /// <summary>
        /// 加载选中的Token信息
        /// </summary>
        /// <param name="id">ContractModel的Id</param>
        private void LoadSelectedContractA(string id)
        {
            // Goes through the ContractA setter, so the -1 written on the next lines marks the new
            // object. The UnitDecimal callback later fills in the decimals and then requests token
            // A's balance for the selected account.
            if(id != "")
            {
                ContractA = new ContractModel(Conn, id);
                TextFieldUnitDecimalA.IntValue = -1;
                contractAModel.UnitDecimal = -1;
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate,ContractA);
                thread.start();
            }
        }
        private void LoadSelectedContractB(string id)
        {
            #region 加载选中的Token信息
            // Mirrors LoadSelectedContractA, but reads the contract from DexConn and uses the B
            // fields.
            if(id != "")
            {
                ContractB = new ContractModel(DexConn, id);
                TextFieldUnitDecimalB.IntValue = -1;
                contractBModel.UnitDecimal = -1;
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, ContractB);
                thread.start();
            }
            #endregion
        }

        /// <summary>
        /// 加载选中的账户信息
        /// </summary>
        /// <param name="id">id等于0时是所有账户显示，反之是显示指定账户</param>
        private void LoadSelectedAccount(string id)
        {
            #region 加载选中的账户
            // The single selected account replaces any list loaded through the market-account
            // window, so one order per put-up is created after this.
            if (id != "")
            {
                Account = new AccountModel(AccountConn, id);
                marketAccountArray.RemoveAllObjects();
                marketAccountArray.Add(Account);
                TextFieldTotalAccountCount.IntValue = (int)marketAccountArray.Count;
                TextFieldTokenBalance.DoubleValue = -1;
                // -1 marks both balances as pending. The callbacks only accept values of zero or
                // more.
                accountModel.TokenAmount = -1;
                accountModel.ChainAmount = -1;
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
                thread.start();
                // Token balances are queried here only if the decimals are already known. During a
                // chain load the decimals are still -1, so the UnitDecimal callback issues these
                // queries once the decimals arrive.
                if (contractAModel.UnitDecimal > 0)
                {
                    ChainAcquisitionThread threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel, accountModel.Address);
                    threadTokenBalance.start();
                }
                if(contractBModel.UnitDecimal > 0)
                {
                    ChainAcquisitionThread threadTokenBBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, accountModel.Address);
                    threadTokenBBalance.start();
                }
            }
            #endregion
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: O'Neil
        /// becomes O''Neil. A null value stays null, and string.Format then inserts an empty
        /// string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 加载选中的路由合约
        /// </summary>
        /// <param name="id">DEX ID</param>
        private void LoadSelectedDex(string id)
        {
            // Only the first matching row is used. If no row matches, contractRouter keeps the
            // values of the previous DEX.
            if (id != "")
            {
                string cmdText = string.Format("select * from lpcontract where id='{0}'", EscapeSqlText(id));
                DataSet dsLPInfo = Web3Tool.Sqlite.SqliteHelper.ExecuteDataSet(DexConn, cmdText, null);
                if (dsLPInfo.Tables[0].Rows.Count > 0)
                {
                    contractRouter.Id = dsLPInfo.Tables[0].Rows[0]["Id"].ToString();
                    contractRouter.Name = dsLPInfo.Tables[0].Rows[0]["Name"].ToString();
                    contractRouter.Address = dsLPInfo.Tables[0].Rows[0]["Address"].ToString();
                    contractRouter.ABI = dsLPInfo.Tables[0].Rows[0]["ABI"].ToString();
                }
            }
        }

        /// <summary>
        /// LPInfo委托方法
        /// </summary>
        /// <param name="lPInfoType">操作类型</param>
        /// <param name="chainResult">链操作返回结果</param>
        void lPInfoDelegateProc(LPInfoType lPInfoType, ChainResultModel chainResult)
        {
            // Pool-info threads call this from the background. All UI and model updates are made
            // inside the main-thread block.
            NSApplication.SharedApplication.InvokeOnMainThread((() =>
            {
                switch (lPInfoType)
                {
                    case LPInfoType.LPAddress:
                        // State 1 means the factory returned a pool address. Only then is the
                        // price thread started with that address stored in contractLP.
                        if (chainResult.State == 1)
                        {
                            TextFieldLPAddress.StringValue = chainResult.Address;
                            contractLP.Address = chainResult.Address;
                            lPInfoPriceThread = new LPInfoThread(lPInfoDelegate, LPInfoType.LPPrice, chainModel, contractRouter, contractFactory, contractLP, ContractA, ContractB);
                            lPInfoPriceThread.start();
                            TextFieldTokenAPriceLbl.StringValue = contractAModel.Symbol;
                            TextFieldTokenBPriceLbl.StringValue = contractBModel.Symbol;
                            TextFieldTokenAReserveLbl.StringValue = contractAModel.Symbol;
                            TextFieldTokenBReserveLbl.StringValue = contractBModel.Symbol;
                            // ButtonLPInfo_Action creates lPSwapThreadBuy before starting the
                            // thread whose result arrives here, so the buy thread exists when the
                            // pool address is passed to it.
                            lPSwapThreadBuy.setLPAddress(contractLP.Address);
                        }
                        else
                        {
                            // No pool: the address field shows the error text in red, and the
                            // refresh time marks when the answer came in.
                            TextFieldLPAddress.StringValue = "未创建池子";
                            TextFieldLPAddress.TextColor = NSColor.Red;
                            TextFieldPriceRefreshTime.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }
                        break;
                    case LPInfoType.LPPrice:
                        // A negative TokenAReserves means the price read failed, and the displayed
                        // figures are then left unchanged.
                        if (chainResult.TokenAReserves >= 0)
                        {
                            TextFieldTokenAPrice.StringValue = chainResult.TokenAPrice.ToString();
                            // Both order-price fields are overwritten with the current pool price
                            // each time, so a new order starts from the latest price unless the
                            // user edits it after the refresh.
                            TextFieldBuyPriceA.StringValue = chainResult.TokenAPrice.ToString();
                            TextFieldSellPriceA.StringValue = chainResult.TokenAPrice.ToString();
                            TextFieldTokenBPrice.StringValue = chainResult.TokenBPrice.ToString();
                            TextFieldTokenAReserves.StringValue = chainResult.TokenAReserves.ToString();
                            TextFieldTokenBReserves.StringValue = chainResult.TokenBReserves.ToString();
                            TextFieldPriceRefreshTime.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            // Gives the buy thread the same price and reserve figures that are
                            // shown on screen.
                            lPSwapThreadBuy.setPriceReserves(chainResult.TokenAPrice, chainResult.TokenBPrice, chainResult.TokenAReserves, chainResult.TokenBReserves);
                        }
                        break;
                }
            }));
        }
        /// <summary>
        /// chainAcquisition委托方法
        /// </summary>
        /// <param name="acquisitionType">行为类型</param>
        /// <param name="resultModel">链操作结果</param>
        void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
            // Every ChainAcquisitionThread reports here from its own thread. The work is moved to
            // the main thread so that UI fields and the lock-protected order list are changed in
            // one place.
            NSApplication.SharedApplication.InvokeOnMainThread((() =>
            {
                switch (acquisitionType)
                {
                    case ChainAcquisitionType.GasPrice:
                        // Only a positive gas price is accepted. One fetch feeds both the buy and
                        // the sell field, and chainModel.
                        if (resultModel.DecimalValue > 0.0M)
                        {
                            TextFieldBuyGasPrice.StringValue = resultModel.DecimalValue.ToString();
                            TextFieldSellGasPrice.StringValue = resultModel.DecimalValue.ToString();
                            chainModel.GasPrice = resultModel.DecimalValue;
                        }
                        break;
                    case ChainAcquisitionType.ChainBalance:
                        if (resultModel.DecimalValue >= 0)
                        {
                            TextFieldChainBalance.StringValue = resultModel.DecimalValue.ToString();
                            accountModel.ChainAmount = resultModel.DecimalValue;
                        }
                        break;
                    // Balances are routed by contract address. If token A and token B are the same
                    // contract, only the token A branch runs, and a token B result only updates
                    // its field.
                    case ChainAcquisitionType.TokenBalance:
                        if (resultModel.DecimalValue >= 0)
                        {
                            if(resultModel.ContractAddress == contractAModel.Address)
                            {
                                TextFieldTokenBalance.StringValue = resultModel.DecimalValue.ToString();
                                accountModel.TokenAmount = resultModel.DecimalValue;
                            }
                            else if(resultModel.ContractAddress == contractBModel.Address)
                            {
                                TextFieldTokenBBalance.StringValue = resultModel.DecimalValue.ToString();
                            }
                        }
                        break;
                    case ChainAcquisitionType.UnitDecimal:
                        // Compares resultModel.Address with each contract's address. The checks
                        // are independent, so a token chosen as both A and B updates both. Each
                        // match starts that token's balance query, which completes the chain of
                        // selection, then decimals, then balance.
                        if (resultModel.IntValue >= 0)
                        {
                            if (contractAModel.Address == resultModel.Address)
                            {
                                contractAModel.UnitDecimal = resultModel.IntValue;
                                TextFieldUnitDecimalA.IntValue = resultModel.IntValue;
                                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel, accountModel.Address);
                                thread.start();
                            }
                            if (contractBModel.Address == resultModel.Address)
                            {
                                contractBModel.UnitDecimal = resultModel.IntValue;
                                TextFieldUnitDecimalB.IntValue = resultModel.IntValue;
                                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, accountModel.Address);
                                thread.start();
                            }   
                        }
                        break;
                    case ChainAcquisitionType.BatchChainBalance:
                        // One account can own several rows, such as one buy and one sell order.
                        // Every row whose Address matches receives the value. UpdateLPPutUpBalance
                        // does not lock, so holding the write lock here is allowed.
                        lPPutUpEntityArrLock.EnterWriteLock();
                        for (nuint i = 0; i < lPPutUpArray.Count; i++)
                        {
                            LPPutUpModel lPPutUp = lPPutUpArray.GetItem<LPPutUpModel>(i);
                            if (resultModel.DecimalValue >= 0 && lPPutUp.Address == resultModel.Address)
                            {
                                lPPutUp.Balance = new NSDecimalNumber(resultModel.DecimalValue);
                                UpdateLPPutUpBalance(lPPutUp);
                            }
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        // IsLast marks the final account of the batch. Setting the field to null
                        // lets the next button press start a new run instead of aborting one.
                        if (resultModel.IsLast)
                        {
                            ProgressIndicatorBatchChainBalance.StopAnimation(this);
                            ProgressIndicatorBatchChainBalance.Hidden = true;
                            acquisitionThreadBatchChainBalance = null;
                        }
                        break;
                    case ChainAcquisitionType.BatchTokenBalance:
                        lPPutUpEntityArrLock.EnterWriteLock();
                        for (nuint i = 0; i < lPPutUpArray.Count; i++)
                        {
                            LPPutUpModel lPPutUp = lPPutUpArray.GetItem<LPPutUpModel>(i);
                            if (lPPutUp.Address == resultModel.Address && resultModel.DecimalValue >= 0)
                            {
                                // Any contract address other than token A's is written to the
                                // token B column.
                                if (contractAModel.Address == resultModel.ContractAddress)
                                {
                                    lPPutUp.TokenABalance = new NSDecimalNumber(resultModel.DecimalValue);
                                }
                                else
                                {
                                    lPPutUp.TokenBBalance = new NSDecimalNumber(resultModel.DecimalValue);
                                }
                                UpdateLPPutUpBalance(lPPutUp);
                            }
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        if (resultModel.IsLast)
                        {
                            ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                            ProgressIndicatorBatchTokenBalance.Hidden = true;
                            acquisitionThreadBatchTokenBalance = null;
                        }
                        break;
                    case ChainAcquisitionType.BatchAllowance:
                        // The same row-matching rule as the batch balances. The allowance lands in
                        // the A or B column depending on which contract was queried.
                        lPPutUpEntityArrLock.EnterWriteLock();
                        for (nuint i = 0; i < lPPutUpArray.Count; i++)
                        {
                            LPPutUpModel lPPutUp = lPPutUpArray.GetItem<LPPutUpModel>(i);
                            if (lPPutUp.Address == resultModel.Address && resultModel.DecimalValue >= 0)
                            {
                                if (contractAModel.Address == resultModel.ContractAddress)
                                {
                                    lPPutUp.TokenAAllowance = new NSDecimalNumber(resultModel.DecimalValue);
                                }
                                else 
                                {
                                    lPPutUp.TokenBAllowance = new NSDecimalNumber(resultModel.DecimalValue);
                                }
                                UpdateLPPutUpBalance(lPPutUp);
                            }
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        // A and B allowance runs share one progress indicator, and it is hidden
                        // when whichever run ends first reports IsLast.
                        if (resultModel.IsLast)
                        {
                            ProgressIndicatorBatchTokenAllowance.Hidden = true;
                            ProgressIndicatorBatchTokenAllowance.StopAnimation(this);
                        }
                        break;
                    case ChainAcquisitionType.Approve:
                        // An approve result is written whatever its sign, and progress indicators
                        // and thread fields are not touched.
                        lPPutUpEntityArrLock.EnterWriteLock();
                        for (nuint i = 0; i < lPPutUpArray.Count; i++)
                        {
                            LPPutUpModel lPPutUp = lPPutUpArray.GetItem<LPPutUpModel>(i);
                            if (lPPutUp.Address == resultModel.Address)
                            {
                                if (contractAModel.Address == resultModel.ContractAddress)
                                {
                                    lPPutUp.TokenAAllowance = new NSDecimalNumber(resultModel.DecimalValue);
                                }
                                else
                                {
                                    lPPutUp.TokenBAllowance = new NSDecimalNumber(resultModel.DecimalValue);
                                }
                                UpdateLPPutUpBalance(lPPutUp);
                            }
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        break;
                    // These acquisition types need no handling in this window.
                    case ChainAcquisitionType.Allowance:
                        break;
                    case ChainAcquisitionType.ContractErc20Info:
                        break;
                    case ChainAcquisitionType.ContractErc721Info:
                        break;
                }
            }));
        }
        /// <summary>
        /// lPSwap委托方法
        /// </summary>
        /// <param name="lPSwapType">操作类型</param>
        /// <param name="chainResult">链操作返回结果</param>
        /// <param name="lPPutUp">操作实体模型</param>
        void lPSwapDelegateProc(LPSwapType lPSwapType, ChainResultModel chainResult, LPPutUpModel lPPutUp)
        {
            // Swap threads report from the background. Table and result-list changes are moved to
            // the main thread.
            NSApplication.SharedApplication.InvokeOnMainThread((() =>
            {
                switch (lPSwapType)
                {
                    case LPSwapType.AliveTime:
                        // Only the row's alive-time text changes, and the row is found by
                        // chainResult.Sequence.
                        UpdateLPPutUpAliveTime(chainResult);
                        break;
                    case LPSwapType.GrabLPSwapBuy:
                        // A positive BidType marks an event that goes to the result log (newest
                        // first). Anything else is a status change copied onto the order's table
                        // row.
                        if (chainResult.BidType > 0)
                        {
                            AddChainResult(chainResult);
                        }
                        else
                        {
                            UpdateLPPutUpModelArray(chainResult, lPPutUp);
                        }
                        break;
                    case LPSwapType.GrabLPSwapSell:
                        if (chainResult.BidType > 0)
                        {
                            AddChainResult(chainResult);
                        }
                        else
                        {
                            UpdateLPPutUpModelArray(chainResult, lPPutUp);
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// 更新市场账户
        /// </summary>
        /// <param name="accountArray">查询到的市场账户，里面的账户都是有代币余额的账号，不一定有链币</param>
        void winMarketAccountDelegateProc(NSMutableArray accountArray)
        {
            // Replaces the contents rather than the object, so the list stays the same instance
            // that later put-ups and batch queries iterate.
            marketAccountArray.RemoveAllObjects();
            foreach (AccountModel account in accountArray)
            {
                marketAccountArray.Add(account);
            }
            TextFieldTotalAccountCount.IntValue = (int)marketAccountArray.Count;
        }
        /// <summary>
        /// Fires for the sell-amount field only, as registered in AwakeFromNib. It only writes the
        /// text to the console.
        /// </summary>
        private void TextFieldDidChange(NSNotification notification)
        {
            NSTextField textField = (NSTextField)notification.Object;
            string text = textField.StringValue;

            Console.WriteLine("Text changed: " + text);
        }

        /// <summary>
        /// RPC更多的委托方法
        /// </summary>
        /// <param name="chain">更新后的链信息</param>
        /// <param name="curRpcChain">当前RPC的链信息</param>
        /// <param name="isChange">RPC是否改变了</param>
        public void winMoreRpcDelegateProc(ChainModel chain, ChainModel curRpcChain,bool isChange)
        {
            // Only an actual RPC change updates chainModel, stores the change through
            // ChainModel.RpcChange, and refetches the gas price and the selected account's native
            // balance from the new URL. Token balances are not queried again here.
            if (isChange)
            {
                chainModel.RpcName = chain.RpcName;
                chainModel.RpcUrl = chain.RpcUrl;
                ChainModel.RpcChange(Conn, chainModel, chain, curRpcChain);
                TextFieldBuyGasPrice.DoubleValue = -1;
                TextFieldSellGasPrice.DoubleValue = -1;
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                thread.start();
                ChainAcquisitionThread threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
                threadChainBalance.start();
            }
        }

        /// <summary>
        /// Exported so nib bindings can observe the selected chain under the key "Chain".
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
        /// ContractA and ContractB both announce the key "Contract", so an observer of that key
        /// cannot tell which token changed.
        /// </summary>
        public ContractModel ContractA
        {
            get { return contractAModel; }
            set
            {
                WillChangeValue("Contract");
                contractAModel = value;
                DidChangeValue("Contract");
            }
        }
        public ContractModel ContractB
        {
            get { return contractBModel; }
            set
            {
                WillChangeValue("Contract");
                contractBModel = value;
                DidChangeValue("Contract");
            }
        }

        /// <summary>
        /// Setting Account raises the "Account" KVO notifications around the swap.
        /// </summary>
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
        [Export("addAccount:")]
        public void AddAccount(AccountModel account)
        {
            WillChangeValue("accountModelArray");
            accountArray.Add(account);
            DidChangeValue("accountModelArray");
        }
        /// <summary>
        /// Inserting at index 0 keeps the log newest-first.
        /// </summary>
        [Export("addChainResult:")]
        public void AddChainResult(ChainResultModel chainResult)
        {
            WillChangeValue("chainResultModelArray");
            chainResultArray.Insert(chainResult,0);
            DidChangeValue("chainResultModelArray");
        }
        /// <summary>
        /// Uses a 0-based index, unlike the order-row methods below, which take a 1-based Sequence.
        /// It changes fields on the existing item instead of replacing it.
        /// </summary>
        public void UpdateAccount(nuint index, AccountModel account)
        {
            WillChangeValue("accountModelArray");
            accountArray.GetItem<AccountModel>(index).ChainBalance = account.ChainBalance;
            accountArray.GetItem<AccountModel>(index).TokenBalance = account.TokenBalance;
            accountArray.GetItem<AccountModel>(index).TransferAmount = account.TransferAmount;
            DidChangeValue("accountModelArray");
        }
        /// <summary>
        /// Exported collection for the orders table binding.
        /// </summary>
        [Export("lPPutUpModelArray")]
        public NSArray LPPutUpModelArray
        {
            get { return lPPutUpArray; }
        }
        /// <summary>
        /// 添加挂单数据
        /// </summary>
        /// <param name="lPPutUp">挂单信息</param>
        [Export("addLPPutUpModelArray:")]
        public void AddLPPutUpModelArray(LPPutUpModel lPPutUp)
        {
            // Takes the write lock itself, so the put-up loops call it without holding the lock.
            lPPutUpEntityArrLock.EnterWriteLock();
            WillChangeValue("lPPutUpModelArray");
            lPPutUpArray.Add(lPPutUp);
            DidChangeValue("lPPutUpModelArray");
            lPPutUpEntityArrLock.ExitWriteLock();
        }
        /// <summary>
        /// 更新挂单数据
        /// </summary>
        /// <param name="chainResult">链结果数据</param>
        /// <param name="lPPutUp">挂单信息</param>
        public void UpdateLPPutUpModelArray(ChainResultModel chainResult,LPPutUpModel lPPutUp)
        {
            // An empty list means there is no row to update. Otherwise the row is found at
            // Sequence - 1: an order with Sequence 3 updates index 2.
            if(lPPutUpArray.Count <= 0)
            {
                return;
            }
            // Takes the write lock itself. lPSwapDelegateProc calls it from the main thread
            // without holding the lock.
            lPPutUpEntityArrLock.EnterWriteLock();
            WillChangeValue("lPPutUpModelArray");
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).State = lPPutUp.State;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).AliveTime = lPPutUp.AliveTime;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).DealTime = lPPutUp.DealTime;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TranHash = lPPutUp.TranHash;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).LoopedSwapCount = lPPutUp.LoopedSwapCount;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).LoopSwapCount = lPPutUp.LoopSwapCount;
            DidChangeValue("lPPutUpModelArray");
            lPPutUpEntityArrLock.ExitWriteLock();
        }
        /// <summary>
        /// 更新授权或两个代币余额
        /// </summary>
        /// <param name="lPPutUp">挂单信息</param>
        public void UpdateLPPutUpBalance(LPPutUpModel lPPutUp)
        {
            // Does not lock. Every caller in this class already holds lPPutUpEntityArrLock for
            // writing.
            if(lPPutUpArray.Count <= 0)
            {
                return;
            }
            WillChangeValue("lPPutUpModelArray");
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenABalance = lPPutUp.TokenABalance;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenBBalance = lPPutUp.TokenBBalance;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).Balance = lPPutUp.Balance;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenAAllowance = lPPutUp.TokenAAllowance;
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenBAllowance = lPPutUp.TokenBAllowance;
            DidChangeValue("lPPutUpModelArray");
        }
        /// <summary>
        /// Does not lock. The cancel paths enter the write lock around their calls, with the same
        /// Sequence - 1 indexing.
        /// </summary>
        public void UpdateLPPutUpState(int sequence, int state)
        {
            if (lPPutUpArray.Count <= 0)
            {
                return;
            }
            WillChangeValue("lPPutUpModelArray");
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)sequence - 1).State = state;
            DidChangeValue("lPPutUpModelArray");
        }
        /// <summary>
        /// 更新挂单时间信息
        /// </summary>
        /// <param name="chainResult"></param>
        [Export("UpdateLPPutUpAliveTime:")]
        public void UpdateLPPutUpAliveTime(ChainResultModel chainResult)
        {
            // Row lookup uses chainResult.Sequence, and the alive time is the result's StrValue
            // text.
            if (lPPutUpArray.Count <= 0)
            {
                return;
            }
            lPPutUpEntityArrLock.EnterWriteLock();
            WillChangeValue("lPPutUpModelArray");
            lPPutUpArray.GetItem<LPPutUpModel>((nuint)chainResult.Sequence - 1).AliveTime = chainResult.StrValue;
            DidChangeValue("lPPutUpModelArray");
            lPPutUpEntityArrLock.ExitWriteLock();
        }

        /// <summary>
        /// Returns null if the picker's data source is not a ComboBoxDataSource, so these are only
        /// used after AwakeFromNib assigns the data sources.
        /// </summary>
        public Web3Tool.DataSource.ComboBoxDataSource ChainDataSource
        {
            get { return this.ComboBoxChain.DataSource as Web3Tool.DataSource.ComboBoxDataSource; }
        }
        public Web3Tool.DataSource.ComboBoxDataSource DexDataSource
        {
            get { return this.ComboBoxDex.DataSource as Web3Tool.DataSource.ComboBoxDataSource; }
        }
        public Web3Tool.DataSource.ComboBoxDataSource ContractADataSource
        {
            get { return this.ComboBoxContractA.DataSource as Web3Tool.DataSource.ComboBoxDataSource; }
        }
        public Web3Tool.DataSource.ComboBoxDataSource ContractBDataSource
        {
            get { return this.ComboBoxContractB.DataSource as Web3Tool.DataSource.ComboBoxDataSource; }
        }

        public Web3Tool.DataSource.ComboBoxDataSource AccountDataSource
        {
            get { return this.ComboBoxAccount.DataSource as Web3Tool.DataSource.ComboBoxDataSource; }
        }

        /// <summary>
        /// Hides the base property and casts the window to the nib's WinLPAutoSwap class.
        /// </summary>
        public new WinLPAutoSwap Window
        {
            get { return (WinLPAutoSwap)base.Window; }
        }
        public void ShowWindow()
        {
            Window.MakeKeyAndOrderFront(this);
        }
        #region 按钮实现
        /// <summary>
        /// 全部挂单取消
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonAllPutUpDelete_Action(NSButton sender)
        {
            // With no orders there is nothing to delete, and no confirmation is shown.
            if (lPPutUpArray.Count <= 0)
            {
                return;
            }
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示"
            };
            nSAlert.AddButton("取消");
            nSAlert.AddButton("确认");
            nSAlert.InformativeText = "挂单运行中是否全部取消吗？";
            // The confirming button is the second one added, so RunModal must return
            // NSAlertButtonReturn.Second to continue.
            if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
            {
                return;
            }
            // Both swap threads are stopped and their queues emptied. The thread objects are kept,
            // so later put-ups can still queue into them.
            if (lPSwapThreadSell != null)
            {
                if (lPSwapThreadSell.thread != null)
                {
                    lPSwapThreadSell.thread.Abort();
                }
                lPSwapThreadSell.lPSellPutUpEntityArr.Clear();
            }
            if (lPSwapThreadBuy != null)
            {
                if (lPSwapThreadBuy.thread != null)
                {
                    lPSwapThreadBuy.thread.Abort();
                }
                lPSwapThreadBuy.lPBuyPutUpEntityArr.RemoveAllObjects();
            }
            // Removing every row at once lets Sequence restart at 1 for the next put-up, which
            // keeps the Sequence - 1 indexing valid.
            lPPutUpEntityArrLock.EnterWriteLock();
            WillChangeValue("lPPutUpModelArray");
            lPPutUpArray.RemoveAllObjects();
            DidChangeValue("lPPutUpModelArray");
            lPPutUpEntityArrLock.ExitWriteLock();
        }
        /// <summary>
        /// 批量查余额
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBatchChainBalance_Action(NSObject sender)
        {
            // The batch runs over marketAccountArray, not over the rows, and results are matched
            // to rows by address. It refuses to start when there are no rows to receive them.
            if (lPPutUpArray.Count <= 0)
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "没有任何挂单！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }
            
            // Acts as a toggle: the first press starts a run, and a press during a run aborts it
            // and hides the indicator.
            if (acquisitionThreadBatchChainBalance == null)
            {
                acquisitionThreadBatchChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, marketAccountArray);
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
        /// <summary>
        /// 批量查A授权
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBatchTokenAAllowance_Action(NSObject sender)
        {
            // Not a toggle. Each press starts a new run with the router as spender and passes the
            // whole chainModel instead of just its RPC URL.
            if (lPPutUpArray.Count <= 0)
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "没有任何挂单！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }
            ProgressIndicatorBatchTokenAllowance.Hidden = false;
            ProgressIndicatorBatchTokenAllowance.StartAnimation(this);
            acquisitionThreadBatchAllowanceA = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractAModel, marketAccountArray, contractRouter.Address);
            acquisitionThreadBatchAllowanceA.start();
        }
        /// <summary>
        /// 批量查A余额
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBatchTokenABalance_Action(NSObject sender)
        {
            // Balance queries need both a contract address and an ABI. An entry lacking either is
            // refused with an alert.
            if(contractAModel.Address == null || contractAModel.Address == "" || contractAModel.ABI == null || contractAModel.ABI == "")
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "请确认选择的是合约Token！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }
            if (lPPutUpArray.Count <= 0)
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "没有任何挂单！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }
            
            // Uses the token-balance field that the token B button also uses, so pressing either
            // button during a run of the other aborts that run.
            if (acquisitionThreadBatchTokenBalance == null)
            {
                acquisitionThreadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel, marketAccountArray);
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
        /// 批量查B授权
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBatchTokenBAllowance_Action(NSObject sender)
        {
            if (lPPutUpArray.Count <= 0)
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "没有任何挂单！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }
            ProgressIndicatorBatchTokenAllowance.Hidden = false;
            ProgressIndicatorBatchTokenAllowance.StartAnimation(this);
            acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, marketAccountArray, contractRouter.Address);
            acquisitionThreadBatchAllowanceB.start();
        }
        /// <summary>
        /// 批量查B余额
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBatchTokenBBalance_Action(NSObject sender)
        {
            // The same address and ABI check as for token A, written with string.IsNullOrEmpty.
            if (string.IsNullOrEmpty(contractBModel.Address) || string.IsNullOrEmpty(contractBModel.ABI))
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "请确认选择的是合约Token！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }
            if (lPPutUpArray.Count <= 0)
            {
                NSAlert nSAlert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "没有任何挂单！",
                    InformativeText = "提示"
                };
                nSAlert.AddButton("OK");
                nSAlert.RunModal();
                return;
            }

            if (acquisitionThreadBatchTokenBalance == null)
            {
                acquisitionThreadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, marketAccountArray);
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
        /// 批量买入取消
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBuyAllCancel_Action(NSButton sender)
        {
            // Confirms first, then aborts the buy thread but keeps its queue, so its entries are
            // still there if the thread is started again.
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示"
            };
            nSAlert.AddButton("取消");
            nSAlert.AddButton("确认");
            nSAlert.InformativeText = "您确定要全部取消删除吗？";
            if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
            {
                return;
            }
            if (lPSwapThreadBuy != null)
            {
                if (lPSwapThreadBuy.thread != null)
                {
                    lPSwapThreadBuy.thread.Abort();
                }
            }
            // Buy orders never set IsBuy in this class, so they are picked out here by the model's
            // default value, while sell orders set it to false. UpdateLPPutUpState does not lock,
            // so it is called under the lock held here.
            lPPutUpEntityArrLock.EnterWriteLock();
            foreach (LPPutUpModel lPPutUp in lPPutUpArray)
            {
                if(lPPutUp.IsBuy)
                    UpdateLPPutUpState(lPPutUp.Sequence, (int)TransState.UserExit);
            }
            lPPutUpEntityArrLock.ExitWriteLock();
        }
        /// <summary>
        /// 刷新买入Gas价
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonBuyGasPriceRefresh_Action(NSButton sender)
        {
            // The result fills both the buy and the sell gas fields, because the callback writes
            // both.
            ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
            thread.start();
        }
        /// <summary>
        /// 刷新代币的精度值
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonContractInfoRefresh_Action(NSButton sender)
        {
            // Only tokens whose decimals are still negative (pending or failed) are queried again.
            if(contractAModel.UnitDecimal < 0)
            {
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel);
                thread.start();
            }
            if(contractBModel.UnitDecimal < 0)
            {
                ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel);
                thread.start();
            }
        }
        /// <summary>
        /// 加载账户
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonLoadMarketAccount_Action(NSButton sender)
        {
            // Passes the current market list. The chosen accounts come back through
            // winMarketAccountDelegateProc.
            winMarketAccountController = new WinMarketAccountController(Chain,contractAModel,marketAccountArray, winMarketAccountDelegate);
            winMarketAccountController.ShowWindow();
        }
        /// <summary>
        /// 查看挂单池子地址及代币兑换价格信息
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonLPInfo_Action(NSButton sender)
        {
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示",
            };
            nSAlert.AddButton("取消");
            nSAlert.AddButton("确认");

            // A running pool view makes this button a stop: after confirmation it aborts the info
            // and price threads, and each swap thread whose thread is set, then clears the pool
            // fields.
            if (lPInfoThread != null)
            {
                nSAlert.InformativeText = "您确定要停止吗？";
                if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
                {
                    return;
                }
                lPInfoThread.thread.Abort();
                lPInfoThread = null;
                if(lPInfoPriceThread != null)
                {
                    if(lPInfoPriceThread.thread != null)
                    {
                        lPInfoPriceThread.thread.Abort();
                    }
                    lPInfoPriceThread = null;
                }
                // Swap threads are only aborted and released when their thread is set. Threads
                // that were never started stay assigned along with their queues.
                if (lPSwapThreadBuy.thread != null)
                {
                    lPSwapThreadBuy.thread.Abort();
                    lPSwapThreadBuy = null;
                }
                if (lPSwapThreadSell.thread != null)
                {
                    lPSwapThreadSell.thread.Abort();
                    lPSwapThreadSell = null;
                }
                TextFieldLPAddress.StringValue = "";
                TextFieldTokenAPrice.DoubleValue = 0;
                TextFieldTokenBPrice.DoubleValue = 0;
                TextFieldTokenAReserves.DoubleValue = 0;
                TextFieldTokenBReserves.DoubleValue = 0;
                return;
            }
            // Factory and pair rows are looked up by the router's address in the contractaddress
            // column: type '2' gives the factory's ABI and address, type '1' only the pair ABI,
            // since the pair address comes from the callback.
            string cmdText = string.Format("select * from lpcontract where contractaddress='{0}' and type='2'", EscapeSqlText(contractRouter.Address));
            DataSet dsLPInfo = Web3Tool.Sqlite.SqliteHelper.ExecuteDataSet(DexConn, cmdText, null);
            if (dsLPInfo.Tables[0].Rows.Count > 0)
            {
                contractFactory.ABI = dsLPInfo.Tables[0].Rows[0]["ABI"].ToString();
                contractFactory.Address = dsLPInfo.Tables[0].Rows[0]["Address"].ToString();
            }
            cmdText = string.Format("select * from lpcontract where contractaddress='{0}' and type='1'", EscapeSqlText(contractRouter.Address));
            dsLPInfo = Web3Tool.Sqlite.SqliteHelper.ExecuteDataSet(DexConn, cmdText, null);
            if (dsLPInfo.Tables[0].Rows.Count > 0)
            {
                contractLP.ABI = dsLPInfo.Tables[0].Rows[0]["ABI"].ToString();
            }
            TextFieldLPAddress.StringValue = "池子查看...";
            // Fresh swap threads with empty queues are created on every start. Orders already in
            // the table are not copied into them. They are created before lPInfoThread starts,
            // because its callback passes data to the buy thread.
            lPSwapThreadBuy = new LPSwapThread(LPSwapType.GrabLPSwapBuy, lPSwapDelegate, chainModel, contractRouter, lPInfoModel, ContractA, ContractB);
            lPSwapThreadSell = new LPSwapThread(LPSwapType.GrabLPSwapSell, lPSwapDelegate, chainModel, contractRouter, lPInfoModel, ContractA, ContractB);
            lPInfoThread = new LPInfoThread(lPInfoDelegate, LPInfoType.LPAddress, chainModel, contractRouter, contractFactory, contractLP, ContractA, ContractB);
            lPInfoThread.start();

            // Headers are changed by position among the visible columns, so the nib's column order
            // decides which header shows which symbol, and hiding a column shifts the positions.
            NSObject[] cols = TableViewPutUp.AccessibilityVisibleColumns;
            (cols[3] as NSTableColumn).Title = contractAModel.Symbol;
            (cols[4] as NSTableColumn).Title = contractBModel.Symbol;
            (cols[8] as NSTableColumn).Title = contractAModel.Symbol+"(余额)";
            (cols[9] as NSTableColumn).Title = contractBModel.Symbol+"(余额)";
            (cols[10] as NSTableColumn).Title =chainModel.Symbol+"(余额)";
            (cols[12] as NSTableColumn).Title = ContractA.Symbol + "(授权)";
            (cols[13] as NSTableColumn).Title = contractBModel.Symbol + "(授权)";
            TextFieldBuyAmountALbl.StringValue = contractAModel.Symbol + ":";
            TextFieldSellAmountALbl.StringValue = contractAModel.Symbol + ":";
            TextFieldTokenABalanceLbl.StringValue = contractAModel.Symbol + "余额:";
            TextFieldTokenBBalanceLbl.StringValue = contractBModel.Symbol + "余额:";
            TableViewPutUp.NeedsLayout = true;
            TableViewPutUp.Layout();
            TableViewPutUp.ReloadData();
            // Index 0 is token B's symbol and index 1 the chain's native symbol. The put-up code
            // treats any selection whose text equals the native symbol as a native-currency swap,
            // even at index 0.
            ComboBoxBuyTokenB.RemoveAll();
            ComboBoxBuyTokenB.Add(NSObject.FromObject(contractBModel.Symbol));
            ComboBoxBuyTokenB.Add(NSObject.FromObject(Chain.Symbol));
            ComboBoxBuyTokenB.SelectItem(0);

            ComboBoxSellTokenB.RemoveAll();
            ComboBoxSellTokenB.Add(NSObject.FromObject(contractBModel.Symbol));
            ComboBoxSellTokenB.Add(NSObject.FromObject(Chain.Symbol));
            ComboBoxSellTokenB.SelectItem(0);
        }
        /// <summary>
        /// 挂买单
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonPutUpBuy_Action(NSButton sender)
        {
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "提示",
            };
            nSAlert.AddButton("OK");
            // Checked in order: the pool view is active, the gas price is above zero, and the
            // spend amount is above zero. The first failure shows its alert and stops.
            if (lPInfoThread == null)
            {
                nSAlert.MessageText = "请点击查看池子后下单！";
                nSAlert.RunModal();
                return;
            }
            if(TextFieldBuyGasPrice.DoubleValue <= 0)
            {
                nSAlert.MessageText = "请确认GasPrice值！";
                nSAlert.RunModal();
                return;
            }
            chainModel.GasPrice = (decimal)TextFieldBuyGasPrice.DoubleValue;
            // For a buy, the entered amount is how much token B to spend.
            decimal amount = (decimal)TextFieldBuyAmountB.DoubleValue;
            if (amount <= 0)
            {
                TextFieldBuyAmountB.BecomeFirstResponder();
                TextFieldBuyAmountB.TextColor = NSColor.Red;
                nSAlert.MessageText = "请输入买入数量！";
                nSAlert.RunModal();
                return;
            }
            // With an empty market list, nothing below runs and no alert is shown.
            if (marketAccountArray.Count > 0)
            {
                decimal tokenAPrice = (decimal)TextFieldBuyPriceA.DoubleValue;
                if(tokenAPrice <= 0)
                {
                    TextFieldBuyAmountA.StringValue = "0";
                }
                else
                {
                    // Estimated token A received is spend / price: 100 of token B at price 0.5
                    // gives 200 of A. A price of zero or less gives "0" instead of dividing.
                    TextFieldBuyAmountA.StringValue = (amount / tokenAPrice).ToString();
                }
                
                bool isPlatformCurrency = false;
                string curText = ComboBoxBuyTokenB.GetItemObject(ComboBoxBuyTokenB.SelectedIndex).ToString();
                string tokenBAddress = "";
                if(curText == chainModel.Symbol)
                {
                    isPlatformCurrency = true;
                    // A native-currency swap needs the network's entry in dicChainTokenAddress. If
                    // there is none, or its address is empty, no order is created.
                    if(CoreFunType.dicChainTokenAddress.ContainsKey(chainModel.NetworkId))
                    {
                        tokenBAddress = CoreFunType.dicChainTokenAddress[chainModel.NetworkId].Address;
                    }
                    if (string.IsNullOrEmpty(tokenBAddress))
                    {
                        nSAlert.MessageText = "该链暂不支持平台币交易，如有需求请联系运维人员！";
                        nSAlert.RunModal();
                        return;
                    }
                }
                
                // A gas limit of 0 is used unless the estimate box is ticked, in which case the
                // typed limit is used.
                int gasLimit = 0;
                if (CheckBoxBuyIsEstimate.State == NSCellStateValue.On)
                {
                    gasLimit = TextFieldBuyEstimate.IntValue;
                }
                chainModel.GasPrice = (decimal)TextFieldBuyGasPrice.DoubleValue;
                foreach (AccountModel account in marketAccountArray)
                {
                    LPPutUpModel lPPutUp = new LPPutUpModel();
                    lPPutUp.Name = account.Name;
                    lPPutUp.Address = account.Address;
                    lPPutUp.Account = new AccountModel();
                    lPPutUp.Account.Address = account.Address;
                    if (CheckBoxBuyIsEstimate.State == NSCellStateValue.On)
                    {
                        lPPutUp.SwapEntity.IsEstimateLimit = true;
                    }
                    lPPutUp.Slippage = TextFieldBuySlippage.DoubleValue;
                    // Max slippage sets both the order's slippage and its SwapEntity slippage to
                    // 100. Otherwise only the order's Slippage takes the typed value.
                    if (CheckBoxBuyMaxSlippage.State == NSCellStateValue.On)
                    {
                        lPPutUp.Slippage = 100;
                        lPPutUp.SwapEntity.Slippage = 100;
                    }
                    // The stored key is decrypted with the logged-in user's password. On failure
                    // the decrypt result's State is stored on the order, and the start buttons
                    // look at State.
                    ChainResultModel chainResult = AESHelper.AesDecrypt(account.PrivateKey, CoreFunType.userInfoEntity.Password);
                    if (chainResult.State == 1)
                    {
                        lPPutUp.Account.PrivateKeyDecode = chainResult.StrValue;
                    }
                    else
                    {
                        lPPutUp.State = chainResult.State;
                    }
                    // Buy paths run from what is spent to token A: either the network's
                    // wrapped-native address then A with swapExactEthForTokens, or B then A with
                    // swapExactTokensForTokens.
                    if (isPlatformCurrency)
                    {
                        lPPutUp.SwapType = CoreFunType.swapExactEthForTokens;
                        lPPutUp.SwapEntity.Path[0] = tokenBAddress;
                        lPPutUp.SwapEntity.Path[1] = contractAModel.Address;
                    }
                    else
                    {
                        lPPutUp.SwapType = CoreFunType.swapExactTokensForTokens;
                        lPPutUp.SwapEntity.Path[0] = contractBModel.Address;
                        lPPutUp.SwapEntity.Path[1] = contractAModel.Address;
                    }
                    
                    lPPutUp.SwapEntity.GasLimit = gasLimit;
                    lPPutUp.SwapEntity.To = account.Address;
                    lPPutUp.SwapEntity.GasPrice = chainModel.GasPrice;
                    lPPutUp.Account.PrivateKey = account.PrivateKey;
                    lPPutUp.BuyOrSell = "买";
                    // A ticked market-order box makes a fast buy. Otherwise the order is a
                    // stop-limit at the price field's value.
                    lPPutUp.OrderType = CheckBoxBuyMarketOrder.State == NSCellStateValue.On ? (int)LPOrderType.LPFastBuy : (int)LPOrderType.LPStopLimit;
                    lPPutUp.PriceA = new NSDecimalNumber(TextFieldBuyPriceA.DoubleValue);
                    lPPutUp.BuyPrice = (decimal)TextFieldBuyPriceA.DoubleValue;
                    lPPutUp.AmountB = new NSDecimalNumber(amount);
                    // Parsed from the text just written above, so AmountA matches the estimate
                    // shown to the user.
                    lPPutUp.AmountA = new NSDecimalNumber(TextFieldBuyAmountA.StringValue);

                    lPPutUp.LoopSwapCount = TextFieldBuyLoopSwapCount.IntValue;
                    // Count is read before AddLPPutUpModelArray appends, so the n-th row gets
                    // Sequence n. With two existing rows, the next three accounts get 3, 4 and 5.
                    lPPutUp.Sequence = (int)lPPutUpArray.Count + 1;
                    lPPutUp.PutUpId = lPPutUp.Sequence.ToString();
                    lPPutUp.CreateTime = DateTime.Now.ToString("G");
                    // The same order object goes into the buy queue and the table list, so either
                    // reference sees changes made through the other.
                    lPSwapThreadBuy.lPBuyPutUpEntityArr.Add(lPPutUp);
                    AddLPPutUpModelArray(lPPutUp);
                }
                // After the buy orders, token B's allowance toward the router is queried for every
                // market account. This runs even for native-currency buys, and the results fill
                // the token B allowance column.
                acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, marketAccountArray, contractRouter.Address);
                acquisitionThreadBatchAllowanceB.start();
            }
        }
        /// <summary>
        /// 挂买单开始
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonPutUpBuyStart_Action(NSButton sender)
        {
            // Nothing happens before the pool view has created the buy thread. Otherwise there are
            // three cases: running (stop on confirmation), stopped with a thread reference
            // (restart if a Ready entry exists), or never started (start if the queue has
            // entries).
            if (lPSwapThreadBuy != null)
            {
                if (lPSwapThreadBuy.thread != null)
                {
                    if (lPSwapThreadBuy.isRun)
                    {
                        NSAlert nSAlert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            MessageText = "提示"
                        };
                        nSAlert.AddButton("取消");
                        nSAlert.AddButton("确认");
                        nSAlert.InformativeText = "挂单运行中是否全部取消吗？";
                        if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
                        {
                            return;
                        }
                        // Stopping leaves the queue intact but marks every buy row as user-exited
                        // in the table.
                        lPSwapThreadBuy.thread.Abort();
                        lPPutUpEntityArrLock.EnterWriteLock();
                        foreach (LPPutUpModel lPPutUp in lPPutUpArray)
                        {
                            if (lPPutUp.IsBuy)
                                UpdateLPPutUpState(lPPutUp.Sequence, (int)TransState.UserExit);
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        lPSwapThreadBuy.thread = null;
                    }
                    else
                    {
                        if (lPSwapThreadBuy.lPBuyPutUpEntityArr.Count <= 0)
                        {
                            NSAlert nSAlert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                InformativeText = "提示"
                            };
                            nSAlert.AddButton("OK");
                            nSAlert.MessageText = "请先挂买单！";
                            nSAlert.RunModal();
                            return;
                        }
                        // A restart needs at least one entry in the Ready state. Entries that
                        // already finished or failed do not count.
                        bool hasState = false;
                        foreach(LPPutUpModel lPPutUp in lPSwapThreadBuy.lPBuyPutUpEntityArr)
                        {
                            if(lPPutUp.State == (int)TransState.Ready)
                            {
                                hasState = true;
                                break;
                            }
                        }
                        if (!hasState)
                        {
                            NSAlert nSAlert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                InformativeText = "提示"
                            };
                            nSAlert.AddButton("OK");
                            nSAlert.MessageText = "请先挂买单！";
                            nSAlert.RunModal();
                            return;
                        }
                        // The old thread reference is cleared before start() is called again.
                        lPSwapThreadBuy.thread = null;
                        lPSwapThreadBuy.start();
                    }
                }
                else
                {
                    // On a first start only the queue size is checked, not the entries' states.
                    if (lPSwapThreadBuy.lPBuyPutUpEntityArr.Count <= 0)
                    {
                        NSAlert nSAlert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Informational,
                            InformativeText = "提示"
                        };
                        nSAlert.AddButton("OK");
                        nSAlert.MessageText = "请先挂买单！";
                        nSAlert.RunModal();
                        return;
                    }
                    lPSwapThreadBuy.start();
                }
            }
        }
        /// <summary>
        /// 挂卖单
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonPutUpSell_Action(NSObject sender)
        {
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "提示"
            };
            nSAlert.AddButton("OK");
            // The same checks as the buy side, in the same order, except that the amount is token
            // A to sell.
            if (lPInfoThread == null)
            {
                nSAlert.MessageText = "请点击查看池子后下单！";
                nSAlert.RunModal();
                return;
            }
            if (TextFieldSellGasPrice.DoubleValue <= 0)
            {
                nSAlert.MessageText = "请确认GasPrice值！";
                nSAlert.RunModal();
                return;
            }
            decimal amount = (decimal)TextFieldSellAmountA.DoubleValue;
            if (amount <= 0)
            {
                nSAlert.MessageText = "请输入卖出量！";
                TextFieldSellAmountA.TextColor = NSColor.Red;
                TextFieldSellAmountA.BecomeFirstResponder();
                nSAlert.RunModal();
                return;
            }
            chainModel.GasPrice = (decimal)TextFieldSellGasPrice.DoubleValue;
            if (marketAccountArray.Count > 0)
            {
                decimal tokenAPrice = (decimal)TextFieldSellPriceA.DoubleValue;
                if (tokenAPrice <= 0)
                {
                    TextFieldSellAmountB.StringValue = "0";
                }
                else
                {
                    // Estimated token B received is amount × price: selling 200 of A at price 0.5
                    // gives 100 of B. A price of zero or less gives "0".
                    TextFieldSellAmountB.StringValue = (amount * tokenAPrice).ToString();
                }

                bool isPlatformCurrency = false;
                string curText = ComboBoxSellTokenB.GetItemObject(ComboBoxSellTokenB.SelectedIndex).ToString();
                string tokenBAddress = "";
                if (curText == chainModel.Symbol)
                {
                    isPlatformCurrency = true;
                    if (CoreFunType.dicChainTokenAddress.ContainsKey(chainModel.NetworkId))
                    {
                        tokenBAddress = CoreFunType.dicChainTokenAddress[chainModel.NetworkId].Address;
                    }
                    if (string.IsNullOrEmpty(tokenBAddress))
                    {
                        nSAlert.MessageText = "该链不支持平台币买卖！";
                        nSAlert.RunModal();
                        return;
                    }
                }

                int gasLimit = 0;
                if (CheckBoxSellIsEstimate.State == NSCellStateValue.On)
                {
                    gasLimit = TextFieldSellEstimate.IntValue;
                }
                chainModel.GasPrice = (decimal)TextFieldSellGasPrice.DoubleValue;
                foreach (AccountModel account in marketAccountArray)
                {
                    LPPutUpModel lPPutUp = new LPPutUpModel();
                    // Set explicitly so the sell-side cancel and stop loops, which test !IsBuy,
                    // find this row.
                    lPPutUp.IsBuy = false;
                    lPPutUp.Name = account.Name;
                    lPPutUp.Address = account.Address;
                    lPPutUp.Account = new AccountModel();
                    lPPutUp.Account.Address = account.Address;
                    if (CheckBoxSellIsEstimate.State == NSCellStateValue.On)
                    {
                        lPPutUp.SwapEntity.IsEstimateLimit = true;
                    }
                    lPPutUp.Slippage = TextFieldSellSlippage.DoubleValue;
                    if (CheckBoxSellMaxSlippage.State == NSCellStateValue.On)
                    {
                        lPPutUp.Slippage = 100;
                        lPPutUp.SwapEntity.Slippage = 100;
                    }
                    ChainResultModel chainResult = AESHelper.AesDecrypt(account.PrivateKey, CoreFunType.userInfoEntity.Password);
                    if (chainResult.State == 1)
                    {
                        lPPutUp.Account.PrivateKeyDecode = chainResult.StrValue;
                    }
                    else
                    {
                        lPPutUp.State = chainResult.State;
                    }
                    // Sell paths start from token A: A then the wrapped-native address (SwapType
                    // 1), or A then B (SwapType 0).
                    if (isPlatformCurrency)
                    {
                        lPPutUp.SwapType = 1;
                        lPPutUp.SwapEntity.Path[0] = contractAModel.Address;
                        lPPutUp.SwapEntity.Path[1] = tokenBAddress;
                    }
                    else
                    {
                        lPPutUp.SwapType = 0;
                        lPPutUp.SwapEntity.Path[0] = contractAModel.Address;
                        lPPutUp.SwapEntity.Path[1] = contractBModel.Address;
                    }
                    lPPutUp.SwapEntity.GasLimit = gasLimit;
                    lPPutUp.SwapEntity.To = account.Address;
                    lPPutUp.SwapEntity.GasPrice = chainModel.GasPrice;
                    lPPutUp.Account.PrivateKey = account.PrivateKey;
                    lPPutUp.BuyOrSell = "卖";
                    lPPutUp.OrderType = CheckBoxSellMarketOrder.State == NSCellStateValue.On ? (int)LPOrderType.LPFastSell : (int)LPOrderType.LPStopLimit;
                    lPPutUp.PriceA = new NSDecimalNumber(TextFieldSellPriceA.DoubleValue);
                    lPPutUp.SellPrice = (decimal)TextFieldSellPriceA.DoubleValue;
                    lPPutUp.AmountB = new NSDecimalNumber(TextFieldSellAmountB.StringValue);
                    lPPutUp.AmountA = new NSDecimalNumber(TextFieldSellAmountA.StringValue);
                    // The sell loop count comes from TextFieldLoopSwapCount, a different field
                    // from the buy side's TextFieldBuyLoopSwapCount.
                    lPPutUp.LoopSwapCount = TextFieldLoopSwapCount.IntValue;
                    lPPutUp.Sequence = (int)lPPutUpArray.Count + 1;
                    lPPutUp.PutUpId = lPPutUp.Sequence.ToString();
                    lPPutUp.CreateTime = DateTime.Now.ToString("G");
                    lPSwapThreadSell.lPSellPutUpEntityArr.Add(lPPutUp);
                    AddLPPutUpModelArray(lPPutUp);
                }
                // After the sell orders, token A's allowance toward the router is queried for
                // every market account.
                acquisitionThreadBatchAllowanceA = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractAModel, marketAccountArray, contractRouter.Address);
                acquisitionThreadBatchAllowanceA.start();
            }
        }
        /// <summary>
        /// 挂卖单开始
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonPutUpSellStart_Action(NSObject sender)
        {
            // Same three-case logic as the buy start, applied to the sell thread, its queue and
            // the rows with IsBuy false.
            if (lPSwapThreadSell != null)
            {
                if (lPSwapThreadSell.thread != null)
                {
                    if (lPSwapThreadSell.isRun)
                    {
                        NSAlert nSAlert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            MessageText = "提示"
                        };
                        nSAlert.AddButton("取消");
                        nSAlert.AddButton("确认");
                        nSAlert.InformativeText = "挂单运行中是否全部取消吗？";
                        if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
                        {
                            return;
                        }
                        lPSwapThreadSell.thread.Abort();
                        lPPutUpEntityArrLock.EnterWriteLock();
                        foreach (LPPutUpModel lPPutUp in lPPutUpArray)
                        {
                            if (!lPPutUp.IsBuy)
                                UpdateLPPutUpState(lPPutUp.Sequence, (int)TransState.UserExit);
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        lPSwapThreadSell.thread = null;
                    }
                    else
                    {
                        if (lPSwapThreadSell.lPSellPutUpEntityArr.Count <= 0)
                        {
                            NSAlert nSAlert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                InformativeText = "提示"
                            };
                            nSAlert.AddButton("OK");
                            nSAlert.MessageText = "请先挂卖单！";
                            nSAlert.RunModal();
                            return;
                        }
                        bool hasState = false;
                        foreach (LPPutUpModel lPPutUp in lPSwapThreadSell.lPSellPutUpEntityArr)
                        {
                            if (lPPutUp.State == (int)TransState.Ready)
                            {
                                hasState = true;
                                break;
                            }
                        }
                        if (!hasState)
                        {
                            NSAlert nSAlert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                InformativeText = "提示"
                            };
                            nSAlert.AddButton("OK");
                            nSAlert.MessageText = "请先挂卖单！";
                            nSAlert.RunModal();
                            return;
                        }
                        lPSwapThreadSell.thread = null;
                        lPSwapThreadSell.start();
                    }
                }
                else
                {
                    if (lPSwapThreadSell.lPSellPutUpEntityArr.Count <= 0)
                    {
                        NSAlert nSAlert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Informational,
                            InformativeText = "提示"
                        };
                        nSAlert.AddButton("OK");
                        nSAlert.MessageText = "请先挂卖单！";
                        nSAlert.RunModal();
                        return;
                    }
                    lPSwapThreadSell.start();
                }
            }
        }

        partial void ButtonRpcMore_Action(NSButton sender)
        {
            // Shown as a sheet on this window. The chosen RPC comes back through
            // winMoreRpcDelegateProc.
            WinMoreRpcController moreRpc = new WinMoreRpcController(Conn, chainModel, winMoreRpcDelegate);
            moreRpc.ShowSheet(Window);
        }
        /// <summary>
        /// 批量卖出取消
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonSellAllCancel_Action(NSObject sender)
        {
            // While the sell thread runs, cancelling asks for confirmation, aborts it and clears
            // its reference under the lock.
            if (lPSwapThreadSell != null)
            {
                if (lPSwapThreadSell.thread != null)
                {
                    if (lPSwapThreadSell.isRun)
                    {
                        NSAlert nSAlert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            MessageText = "提示"
                        };
                        nSAlert.AddButton("取消");
                        nSAlert.AddButton("确认");
                        nSAlert.InformativeText = "挂单运行中是否全部取消吗？";
                        if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
                        {
                            return;
                        }
                        lPSwapThreadSell.thread.Abort();
                        lPPutUpEntityArrLock.EnterWriteLock();
                        foreach (LPPutUpModel lPPutUp in lPPutUpArray)
                        {
                            if (!lPPutUp.IsBuy)
                                UpdateLPPutUpState(lPPutUp.Sequence, (int)TransState.UserExit);
                        }
                        lPPutUpEntityArrLock.ExitWriteLock();
                        lPSwapThreadSell.thread = null;
                    }
                }
            }
            // This loop runs in every case, so when no sell thread is running the sell rows are
            // marked user-exited without any confirmation.
            foreach(LPPutUpModel lPPutUp in lPPutUpArray)
            {
                if (!lPPutUp.IsBuy)
                    UpdateLPPutUpState(lPPutUp.Sequence, (int)TransState.UserExit);
            }
        }
        /// <summary>
        /// 刷新卖出的GasPrice值
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonSellGasPriceRefresh_Action(NSObject sender)
        {
            ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
            thread.start();
        }
        /// <summary>
        /// 刷新当前账户TokenA的余额
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonTokenBalanceRefresh_Action(NSButton sender)
        {
            // Shows -1 in the three fields as a pending marker until each of the three queries
            // reports back.
            if (!string.IsNullOrEmpty(accountModel.Address))
            {
                TextFieldChainBalance.StringValue = "-1";
                TextFieldTokenBalance.StringValue = "-1";
                TextFieldTokenBBalance.StringValue = "-1";
                ChainAcquisitionThread threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel, accountModel.Address);
                threadTokenBalance.start();
                ChainAcquisitionThread threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
                threadChainBalance.start();
                ChainAcquisitionThread threadTokenBBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, accountModel.Address);
                threadTokenBBalance.start();
            }
        }

        /// <summary>
        /// 挂单取消
        /// </summary>
        /// <param name="sender"></param>
        partial void TableButtonCancel_Action(NSButton sender)
        {
            // The table's row buttons carry their order's Sequence as text in AlternateTitle. An
            // empty title does nothing, and non-numeric text makes Convert.ToInt32 throw.
            string strIndex = sender.AlternateTitle;
            if (string.IsNullOrEmpty(strIndex))
            {
                return;
            }
            int index = Convert.ToInt32(strIndex);
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示",
            };
            nSAlert.AddButton("取消");
            nSAlert.AddButton("确认");
            nSAlert.InformativeText = "您确定要取消吗？";
            if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
            {
                return;
            }
            // Only the row's State changes. Whatever a swap thread does with a user-exited row
            // happens on its side.
            lPPutUpEntityArrLock.EnterWriteLock();
            UpdateLPPutUpState(index, (int)TransState.UserExit);
            lPPutUpEntityArrLock.ExitWriteLock();
        }
        /// <summary>
        /// TokenA授权
        /// </summary>
        /// <param name="sender"></param>
        partial void TableButtonTokenAApprove_Action(NSButton sender)
        {
            string strIndex = sender.AlternateTitle;
            if (string.IsNullOrEmpty(strIndex))
            {
                return;
            }
            int index = Convert.ToInt32(strIndex);
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示",
            };
            nSAlert.AddButton("取消");
            nSAlert.AddButton("确认");

            nSAlert.InformativeText = "您确定要对Dex路由合约进行授权吗？";
            if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
            {
                return;
            }
            NSMutableArray accountArray = new NSMutableArray();
            // The row at Sequence - 1 supplies its own account, including the decrypted key and
            // address set at put-up, as a one-element list.
            accountArray.Add(lPPutUpArray.GetItem<LPPutUpModel>((nuint)index-1).Account);
            // Approves the router to spend token A for that one account. The Approve case of the
            // callback writes the resulting allowance to the row.
            acquisitionThreadBatchApproveA = new ChainAcquisitionThread(ChainAcquisitionType.Approve, chainModel, chainAcquisitionDelegate, contractAModel, accountArray, contractRouter.Address);
            acquisitionThreadBatchApproveA.start();
        }
        /// <summary>
        /// TokenB授权
        /// </summary>
        /// <param name="sender"></param>
        partial void TableButtonTokenBApprove_Action(NSButton sender)
        {
            string strIndex = sender.AlternateTitle;
            if (string.IsNullOrEmpty(strIndex))
            {
                return;
            }
            int index = Convert.ToInt32(strIndex);
            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示",
            };
            nSAlert.AddButton("取消");
            nSAlert.AddButton("确认");

            nSAlert.InformativeText = "您确定要对Dex路由合约进行授权吗？";
            if (nSAlert.RunModal() != (int)NSAlertButtonReturn.Second)
            {
                return;
            }
            NSMutableArray accountArray = new NSMutableArray();
            accountArray.Add(lPPutUpArray.GetItem<LPPutUpModel>((nuint)index-1).Account);
            // The same approve flow for token B, with the B contract and the B allowance column.
            acquisitionThreadBatchApproveB = new ChainAcquisitionThread(ChainAcquisitionType.Approve, chainModel, chainAcquisitionDelegate, contractBModel, accountArray, contractRouter.Address);
            acquisitionThreadBatchApproveB.start();
        }
        /// <summary>
        /// 交易哈希点击跳转
        /// </summary>
        /// <param name="sender"></param>
        partial void TableButtonTransHashToExplorer_Action(NSButton sender)
        {
            string strHash = sender.AlternateTitle;

            NSAlert nSAlert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "提示",

            };
            nSAlert.AddButton("OK");
            if (!string.IsNullOrEmpty(strHash))
            {
                string strWeb = chainModel.ChainExplorer;

                if (!string.IsNullOrEmpty(strWeb))
                {
                    // The explorer base URL plus "/tx/" plus the hash forms the transaction page
                    // address that is opened.
                    strWeb = strWeb + "/tx/" + strHash;
   
                    System.Diagnostics.Process.Start(strWeb);
                }
                else
                {
                    nSAlert.MessageText = "区块链浏览器URL为空!";
                    nSAlert.RunModal();
                }
            }
            else
            {
                nSAlert.MessageText = "哈希值为空!";
                nSAlert.RunModal();
            }
        }
        /// <summary>
        /// 查看是否授权
        /// </summary>
        /// <param name="sender"></param>
        partial void TableButtonViewApprove_Action(NSButton sender)
        {
            string strIndex = sender.AlternateTitle;
            if (string.IsNullOrEmpty(strIndex))
            {
                return;
            }
            int index = Convert.ToInt32(strIndex);
            // Queries the row account's allowance for both tokens toward the router. The shared
            // allowance indicator is not shown for this query.
            NSMutableArray accountArray = new NSMutableArray();
            accountArray.Add(lPPutUpArray.GetItem<LPPutUpModel>((nuint)index-1).Account);
            acquisitionThreadBatchAllowanceA = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance,chainModel,chainAcquisitionDelegate,contractAModel,accountArray,contractRouter.Address);
            acquisitionThreadBatchAllowanceA.start();
            acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, accountArray, contractRouter.Address);
            acquisitionThreadBatchAllowanceB.start();
        }
        #endregion
    }
}

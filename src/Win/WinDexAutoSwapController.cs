/*
 * A macOS window controller for batch token swaps on a DEX pool. The user picks a chain, DEX
 * router, token A, token B and account, and each pick is loaded from one of three SQLite
 * connections: Conn for chains and token A, DexConn for DEX entries and token B, AccountConn for
 * accounts. Network lookups run on ChainAcquisitionThread or LPInfoThread workers and come back
 * through delegate procs that hop to the main thread. Orders are queued into a buy or sell
 * LPSwapThread and also appended to lPPutUpArray, the table's backing array, which is guarded by
 * lPPutUpEntityArrLock and announced through KVO. The pool must be looked up before orders can be
 * placed, because that lookup creates both swap threads.
 */
using System;
using System.Threading;
using System.IO;
using System.Globalization;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.FunClass;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Web3Tool.Enum;
using Web3Tool.Sqlite;
using Web3Tool.UIThread;
using Web3Tool.Delegate;

namespace Web3Tool.Win
{
    [Register("WinDexAutoSwapController")]
	public class WinDexAutoSwapController : NSWindowController
	{
		#region COMPLEX VARIABLE & METHOD

		/// <summary>
		/// 数据库连接 SQLITE连接池
		/// </summary>
		SqliteConnection Conn;
		
		/// <summary>
		/// Account database. LoadSelectedChain opens it only around its own query; the account
		/// combo box and AccountModel loads also use it.
		/// </summary>
		SqliteConnection AccountConn;
		/// <summary>
		/// DEX database. It holds the lpcontract rows (router, factory and pair entries) and the
		/// Contract rows offered as token B.
		/// </summary>
		SqliteConnection DexConn;
		/// <summary>
		/// Backing field of Chain. Every acquisition thread takes its RpcUrl, and its GasPrice is
		/// -1 until a gas lookup returns a positive value or an order button copies the gas field
		/// into it.
		/// </summary>
		ChainModel chainModel;
		/// <summary>
		/// Passed to both swap threads when the pool is looked up. Nothing else in this class reads
		/// or writes it.
		/// </summary>
		LPInfoModel lPInfoModel = new LPInfoModel();
		/// <summary>
		/// Token A. It is loaded from Conn and is the output of buy orders and the input of sell
		/// orders. Results are matched to it by Address, not by object, so it can be replaced
		/// freely.
		/// </summary>
		ContractModel contractAModel = new ContractModel();
		/// <summary>
		/// Token B. It is loaded from DexConn and is the input of buy orders unless the chain coin
		/// is chosen, and the output of sell orders.
		/// </summary>
		ContractModel contractBModel = new ContractModel();
		/// <summary>
		/// Address and Type are copied from CoreFunUtils.GetMultiSendAddress for the network each
		/// time a chain is loaded.
		/// </summary>
		ContractModel multiContract = new ContractModel();
		/// <summary>
		/// The selected DEX row from lpcontract. LoadSelectedDex fills it in place. Its Address is
		/// the spender in allowance and approve lookups and the key for finding the factory and
		/// pair rows.
		/// </summary>
		ContractModel contractRouter = new ContractModel();
		/// <summary>
		/// Pool contract. Its ABI comes from the type '1' lpcontract row and its Address from the
		/// LPAddress lookup result.
		/// </summary>
		ContractModel contractLP = new ContractModel();
		/// <summary>
		/// Factory contract, taken from the type '2' lpcontract row that shares the router's
		/// address.
		/// </summary>
		ContractModel contractFactory = new ContractModel();
		/// <summary>
		/// Backing field of Account. This is the single selected account whose chain and token
		/// balances fill the balance text fields.
		/// </summary>
		AccountModel accountModel;
		NSMutableArray chainArray = new NSMutableArray();
		/// <summary>
		/// Swap result log, exposed as chainResultModelArray. AddChainResult inserts at index 0, so
		/// the newest result comes first.
		/// </summary>
		NSMutableArray chainResultArray = new NSMutableArray();
		/// <summary>
		/// Every account of the current chain, exposed to bindings as accountModelArray. It is
		/// emptied and refilled on each chain load.
		/// </summary>
		NSMutableArray accountArray = new NSMutableArray();
		/// <summary>
		/// The market account picker opened last. Its results come back through
		/// winMarketAccountDelegateProc.
		/// </summary>
		WinMarketAccountController winMarketAccountController;

		/// <summary>
		/// The accounts orders are placed for. Picking an account resets it to just that account,
		/// and the picker replaces its contents. The same instance is handed to batch threads and
		/// to the picker, so it is only ever mutated in place.
		/// </summary>
		NSMutableArray marketAccountArray = new NSMutableArray();

		/// <summary>
		/// Every order placed, buys and sells together. A new order gets Sequence = Count + 1
		/// before it is appended, and rows are only appended or cleared, so a row always sits at
		/// index Sequence - 1. For example, the third order has Sequence 3 and is found at index 2.
		/// </summary>
		NSMutableArray lPPutUpArray = new NSMutableArray();
		/// <summary>
		/// Write-locked around mutations of lPPutUpArray. ReaderWriterLockSlim does not allow
		/// recursion by default. AddLPPutUpModelArray, UpdateLPPutUpModelArray and
		/// UpdateLPPutUpAliveTime take the lock themselves and must not be called while it is held.
		/// UpdateLPPutUpBalance and UpdateLPPutUpState take no lock, so their callers hold it.
		/// </summary>
		public System.Threading.ReaderWriterLockSlim lPPutUpEntityArrLock = new System.Threading.ReaderWriterLockSlim();

        LPInfoThread.LPInfoDelegate lPInfoDelegate;
        WinMarketAccountController.WinMarketAccountDelegate winMarketAccountDelegate;
        /// <summary>
        /// Non-null once a pool lookup has been started. The order buttons refuse to queue orders
        /// until it is set, and ButtonLPInfo_Action uses it to choose between start and stop.
        /// </summary>
        LPInfoThread lPInfoThread;
		/// <summary>
		/// Polls the pool price. It is started only after the LPAddress result reports a pool.
		/// </summary>
		LPInfoThread lPInfoPriceThread;

        /// <summary>
        /// Buy queue and runner. ButtonLPInfo_Action creates it, the buy buttons append to its
        /// lPBuyPutUpEntityArr, and the buy start button starts or aborts it.
        /// </summary>
        LPSwapThread lPSwapThreadBuy;
        /// <summary>
        /// Sell queue and runner. It mirrors the buy thread but uses
        /// lPSwapThreadSell.lPSellPutUpEntityArr.
        /// </summary>
        LPSwapThread lPSwapThreadSell;
        LPSwapThread.LPSwapDelegate lPSwapDelegate;

        /// <summary>
        /// Table delegate built on the same lPPutUpArray instance, so rows added through
        /// AddLPPutUpModelArray appear without handing it a new array.
        /// </summary>
        BatchTransferTableDelegate batchTransferTableDelegate;

        /// <summary>
        /// Also serves as a running flag for the chain balance toggle button. It is cleared on
        /// abort or when the last result arrives.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchChainBalance;
        /// <summary>
        /// Running flag shared by the token A and token B balance buttons. A click on either button
        /// while one batch runs aborts it instead of starting another.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchTokenBalance;
        /// <summary>
        /// The allowance and approve fields below only keep a reference to the last thread started.
        /// Those buttons start a new thread on every click.
        /// </summary>
        ChainAcquisitionThread acquisitionThreadBatchAllowanceA;
        ChainAcquisitionThread acquisitionThreadBatchAllowanceB;
        ChainAcquisitionThread acquisitionThreadBatchApproveA;
        ChainAcquisitionThread acquisitionThreadBatchApproveB;
        ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
        /// <summary>
        /// Handed to WinMoreRpcController, which reports an RPC switch through
        /// winMoreRpcDelegateProc.
        /// </summary>
        public WinMoreRpcController.WinMoreRpcDelegate winMoreRpcDelegate;

        public WinDexAutoSwapController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public WinDexAutoSwapController (NSCoder coder) : base (coder)
		{
		}

        /// <summary>
        /// Loads the "WinDexAutoSwap" window. Conn is the chain and contract database used by the
        /// chain combo box and by the model loads in AwakeFromNib.
        /// </summary>
        public WinDexAutoSwapController(SqliteConnection conn) : base("WinDexAutoSwap")
        {
            Conn = conn;
        }

		/// <summary>
		/// 在窗体控制器从nib文件加载后被调用
		/// </summary>
		public override void AwakeFromNib ()
		{
            base.AwakeFromNib ();

            // All delegates are built first, because LoadSelectedChain at the end of this method
            // starts worker threads that need them.
            winMoreRpcDelegate = new WinMoreRpcController.WinMoreRpcDelegate(winMoreRpcDelegateProc);
            winMarketAccountDelegate = new WinMarketAccountController.WinMarketAccountDelegate(winMarketAccountDelegateProc);
            chainAcquisitionDelegate = new ChainAcquisitionThread.ChainAcquisitionDelegate(chainAcquisitionDelegateProc);
            lPInfoDelegate = new LPInfoThread.LPInfoDelegate(lPInfoDelegateProc);
            lPSwapDelegate = new LPSwapThread.LPSwapDelegate(lPSwapDelegateProc);

            // arrayType 1 tells BatchTransferTableDelegate which kind of rows the shared array
            // holds.
            batchTransferTableDelegate = new BatchTransferTableDelegate(lPPutUpArray);
            batchTransferTableDelegate.arrayType = 1;
            TableViewLPPutUp.Delegate = batchTransferTableDelegate;

            // The batch spinners stay hidden until a batch button starts a thread.
            ProgressIndicatorBatchChainBalance.Hidden = true;
            ProgressIndicatorBatchTokenBalance.Hidden = true;
            ProgressIndicatorBatchTokenAllowance.Hidden = true;

            Window.WillClose += WindowWillClose;
			// Both start-time fields are prefilled in the exact "yyyy-MM-dd HH:mm:ss" format that
			// the order buttons parse with TryParseExact. Any other format is rejected there.
			TextFieldBuyStartTime.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			TextFieldSellStartTime.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            ComboBoxChain.DataSource = new ComboBoxDataSource(Conn,"Chain","Name");
			// Both connections must be obtained before the chain is loaded below, because
			// LoadSelectedChain builds data sources on them and queries AccountConn.
			AccountConn = SqliteConnLoad.GetDatabaseConnection (DbFileType.Account);
			DexConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Dex);
            // Each combo box reloads on both events. Changed covers typed text, so the ID is
            // looked up by value; SelectionChanged covers a pick from the list, so it is looked up
            // by index.
            ComboBoxChain.Changed += (sender, e) =>
			{
				var chainId = ChainDataSource.IDForValue(ComboBoxChain.StringValue);
				LoadSelectedChain(chainId);
			};
            ComboBoxChain.SelectionChanged += (sender, e) =>
			{
				var chainId = ChainDataSource.IDForIndex(ComboBoxChain.SelectedIndex);
				LoadSelectedChain(chainId);
			};
            ComboBoxDex.Changed += (sender, e) =>
            {
                var dexId = DexDataSource.IDForValue(ComboBoxDex.StringValue);
                LoadSelectedDex(dexId);
            };
            ComboBoxDex.SelectionChanged += (sender, e) =>
            {
                var dexId = DexDataSource.IDForIndex(ComboBoxDex.SelectedIndex);
                LoadSelectedDex(dexId);
            };
            ComboBoxContractA.Changed += (sender, e) =>
            {
                var contractId = ContractADataSource.IDForValue(ComboBoxContractA.StringValue);
                LoadSelectedContractA(contractId);
            };
            ComboBoxContractA.SelectionChanged += (sender, e) =>
            {
                var contractId = ContractADataSource.IDForIndex(ComboBoxContractA.SelectedIndex);
                LoadSelectedContractA(contractId);
            };
            ComboBoxContractB.Changed += (sender, e) =>
            {
                var contractId = ContractBDataSource.IDForValue(ComboBoxContractB.StringValue);
                LoadSelectedContractB(contractId);
            };
            ComboBoxContractB.SelectionChanged += (sender, e) =>
            {
                var contractId = ContractBDataSource.IDForIndex(ComboBoxContractB.SelectedIndex);
                LoadSelectedContractB(contractId);
            };
            ComboBoxAccount.Changed += (sender, e) =>
            {
                var accountId = AccountDataSource.IDForValue(ComboBoxAccount.StringValue);
                LoadSelectedAccount(accountId);
            };
            ComboBoxAccount.SelectionChanged += (sender, e) =>
            {
                var accountId = AccountDataSource.IDForIndex(ComboBoxAccount.SelectedIndex);
                LoadSelectedAccount(accountId);
            };
			// Starts on the first chain row. Chain is set here and then rebuilt by
			// LoadSelectedChain, which also cascades to the DEX, both tokens and the first
			// account.
			ComboBoxChain.StringValue = ChainDataSource.ValueForIndex (0);
			Chain = new ChainModel (Conn, ChainDataSource.IDForIndex (0));
			LoadSelectedChain (Chain.Id);
            // The floating level keeps this window above ordinary windows.
            Window.Level = NSWindowLevel.Floating;
        }
        #region methods

        /// <summary>
        /// Loads the selected chain.
        /// </summary>
        /// <param name="id">Identifier.</param>
        void LoadSelectedChain(String id)
		{
			//清除之前钱包
			if (accountArray.Count > 0) 
			{
				// Bracketed with KVO notifications so views bound to accountModelArray drop the
				// old chain's accounts.
				this.WillChangeValue ("accountModelArray");
				accountArray.RemoveAllObjects();
				this.DidChangeValue ("accountModelArray");
			}
			// An empty id means the lookup found no row. Nothing is reloaded then, and the
			// previous chain's models stay in place.
			if (id != "") 
			{
				Chain = new ChainModel (Conn, id);
				ContractModel tContract = CoreFunUtils.GetMultiSendAddress (chainModel.NetworkId);
				multiContract.Address = tContract.Address;
				multiContract.Type = tContract.Type;
				// -1 marks the gas price as not loaded. The GasPrice handler overwrites it only
				// with a positive result, and the order buttons reject a gas price of 0 or below,
				// so a failed lookup blocks orders until a refresh succeeds.
				TextFieldBuyGasPrice.StringValue = "-1";//重置gas
				TextFieldSellGasPrice.StringValue = "-1";
				chainModel.GasPrice = -1;
                //加载GasPrice
                var thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                thread.start();

                // DEX entries are limited to the chain's network id, with an extra filter on their
                // Type column.
                ComboBoxDex.DataSource = new ComboBoxDataSource(DexConn, "LPContract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString(), "Type", "100000");

                // The first DEX is selected so contractRouter is filled before any pool lookup.
                ComboBoxDex.StringValue = DexDataSource.ValueForIndex(0);
                var dexId = DexDataSource.IDForIndex(0);
                LoadSelectedDex(dexId);

                // Token A entries come from Conn and token B entries come from DexConn. Both lists
                // are limited to the same network id.
                ComboBoxContractA.DataSource = new ComboBoxDataSource(Conn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());

                ComboBoxContractA.StringValue = ContractADataSource.ValueForIndex(0);
                LoadSelectedContractA(ContractADataSource.IDForIndex(0));
                 // contractAModel is replaced with a new instance of the same row after
                 // LoadSelectedContractA. Later results still reach it because they are matched by
                 // Address.
                 contractAModel = new ContractModel(Conn, ContractADataSource.IDForIndex(0));

                ComboBoxContractB.DataSource = new ComboBoxDataSource(DexConn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());

                ComboBoxContractB.StringValue = ContractBDataSource.ValueForIndex(0);
                LoadSelectedContractB(ContractBDataSource.IDForIndex(0));
                contractBModel = new ContractModel(DexConn, ContractBDataSource.IDForIndex(0));

                ComboBoxAccount.DataSource = new ComboBoxDataSource(AccountConn, "Account", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());

                // The first account is selected, and LoadSelectedAccount starts its balance
                // lookups and resets marketAccountArray to that account.
                ComboBoxAccount.SelectItem(0);
                var firstAccountId = AccountDataSource.IDForIndex(0);
                LoadSelectedAccount(firstAccountId);
                string sqlCmd = "";
				AccountModel accountModel;
                // The connection is opened only for this query and closed afterwards. The accounts
                // get a 1-based Sequence in reader order.
                AccountConn.Open();
				sqlCmd = "SELECT * FROM [Account] WHERE NETWORKID = @COL1";
				using (SqliteCommand cmd = AccountConn.CreateCommand())
				{
					cmd.CommandText = sqlCmd;
					cmd.Parameters.AddWithValue ("@COL1", chainModel.NetworkId);
					using (SqliteDataReader r = cmd.ExecuteReader())
					{
						int index = 1;
						while (r.Read ()) 
						{
							accountModel = new AccountModel (r ["Id"].ToString (),r ["Name"].ToString (),r ["Address"].ToString (),r ["PrivateKey"].ToString (),r ["Remark"].ToString (),r["CreateTime"].ToString());
							accountModel.Sequence = index;
							index ++;
							this.AddAccount (accountModel);
						}
					}
				}
                AccountConn.Close();
            }
		}

		/// <summary>
		/// Loads token A from Conn and marks its decimals as pending with -1. It then starts a
		/// UnitDecimal lookup, whose handler stores the decimals and fetches the account's token A
		/// balance. Token balances need the decimals first.
		/// </summary>
		void LoadSelectedContractA(String id)
		{
			if (id != "")
			{
				ContractA = new ContractModel (Conn, id);
                TextFieldUnitDecimalA.IntValue = -1;
                contractAModel.UnitDecimal = -1;
                var thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, ContractA);
                thread.start();
            }
        }
		
		/// <summary>
		/// Same as LoadSelectedContractA but for token B, which is read from DexConn.
		/// </summary>
		void LoadSelectedContractB(String id)
		{
			if (id != "")
			{
				ContractB = new ContractModel (DexConn, id);
                TextFieldUnitDecimalB.IntValue = -1;
                contractBModel.UnitDecimal = -1;
                var thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, ContractB);
                thread.start();
            }
		}

		/// <summary>
		/// Makes the chosen account the selected one and the only market account. It shows -1 for
		/// its balances until lookups return. The chain balance is always requested. A token
		/// balance is requested only if that token's decimals are already known (greater than 0);
		/// otherwise the UnitDecimal handler requests it later.
		/// </summary>
		void LoadSelectedAccount(String id)
		{
			if (id != "")
			{
				Account = new AccountModel (AccountConn, id);
				marketAccountArray.RemoveAllObjects ();
				//加临时账户
				marketAccountArray.Add(Account);
				TextFieldTotalAccountCount.IntValue = (int)marketAccountArray.Count;
				TextFieldTokenBalance.DoubleValue = -1;
				accountModel.TokenAmount = -1;
				accountModel.ChainAmount = -1;
				var thread = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance,chainModel.RpcUrl, chainAcquisitionDelegate,accountModel.Address);
				thread.start();
				if (contractAModel.UnitDecimal > 0)
				{
					thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance,chainModel.RpcUrl, chainAcquisitionDelegate,contractAModel,accountModel.Address);
					thread.start();
				}
				if (contractBModel.UnitDecimal > 0)
				{
					thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance,chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, accountModel.Address);
					thread.start();
				}
			}
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a single-quoted SQL literal; null
		/// becomes empty. For example, a'b becomes a''b.
		/// </summary>
		static string SqlQuote(string value)
		{
			return (value ?? "").Replace("'", "''");
		}

		/// <summary>
		/// Loads the selected dex.
		/// </summary>
		/// <param name="id">Identifier.</param>
		void LoadSelectedDex(String id)
		{
            if (id != "")
            {
                string sqlCmd = "select * from lpcontract where id='" + SqlQuote(id) + "'";
                var ds = SqliteHelper.ExecuteDataSet(DexConn, sqlCmd, null);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    contractRouter.Id = ds.Tables[0].Rows[0]["Id"].ToString();
                    contractRouter.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                    contractRouter.Address = ds.Tables[0].Rows[0]["Address"].ToString();
					contractRouter.ABI = ds.Tables[0].Rows[0]["ABI"].ToString();
                }
            }
		}

		/// <summary>
		/// Receives results from every ChainAcquisitionThread on worker threads and applies each
		/// one on the main thread. Negative values mean failure and are skipped, except in the
		/// Approve case, which writes the value as received.
		/// </summary>
		void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
			NSApplication.SharedApplication.InvokeOnMainThread(() =>
				{
					switch (acquisitionType)
					{
						case ChainAcquisitionType.GasPrice:
							// Only a positive gas price replaces the -1 placeholder, in both text
							// fields and in chainModel.
							if (resultModel.DecimalValue > 0)
							{
								TextFieldBuyGasPrice.StringValue = resultModel.DecimalValue.ToString();//加载成功后显示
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
						case ChainAcquisitionType.TokenBalance:
							if (resultModel.DecimalValue >= 0)
							{
								// Token balances are routed by contract address. Only token A's
								// balance is stored on accountModel; token B's is only displayed.
								if (resultModel.ContractAddress == contractAModel.Address )
								{
									TextFieldTokenBalance.StringValue = resultModel.DecimalValue.ToString();
									accountModel.TokenAmount = resultModel.DecimalValue;
								}
								else if (resultModel.ContractAddress == contractBModel.Address)
                                {
									TextFieldTokenBBalance.StringValue = resultModel.DecimalValue.ToString();

								}
							}
							break;
						case ChainAcquisitionType.UnitDecimal:
							if (resultModel.IntValue >= 0)
							{
								// Both checks run independently, so if A and B share an address,
								// both sides are updated. A fresh token balance lookup follows,
								// because the balance shown depends on the decimals just learned.
								if (contractAModel.Address == resultModel.Address)
								{
									contractAModel.UnitDecimal = resultModel.IntValue;
									TextFieldUnitDecimalA.IntValue = resultModel.IntValue;
									//单位修改后用账户重新查询缓存，如果切换账户时保证币种不同单位也不同
									ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel,accountModel.Address);
									thread.start();
								}
								if (contractBModel.Address == resultModel.Address)
								{
									contractBModel.UnitDecimal = resultModel.IntValue;
									TextFieldUnitDecimalB.IntValue = resultModel.IntValue;
									//单位修改后用账户重新查询缓存，如果切换账户时保证币种不同单位也不同
									ChainAcquisitionThread thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, accountModel.Address);
									thread.start();
								}

							}
							break;
						case ChainAcquisitionType.BatchChainBalance:
							// Results are matched to rows by account address. Every matching row
							// is updated, and one address can appear in several rows when the
							// count-based buy reuses accounts. The write lock is held here because
							// UpdateLPPutUpBalance does not take it.
							lPPutUpEntityArrLock.EnterWriteLock();
							for (nuint ii = 0; ii < lPPutUpArray.Count; ii++)
							{
								LPPutUpModel entity = lPPutUpArray.GetItem<LPPutUpModel>(ii);
								if (resultModel.DecimalValue >= 0 && entity.Address == resultModel.Address)
								{
									entity.Balance = new NSDecimalNumber(resultModel.DecimalValue);
									UpdateLPPutUpBalance(entity);
								}
							}
							lPPutUpEntityArrLock.ExitWriteLock();

							// The batch ends only with the result flagged IsLast. Clearing the
							// field lets the toggle button start a new batch.
							if (resultModel.IsLast)
							{
								ProgressIndicatorBatchChainBalance.StopAnimation(this);
								ProgressIndicatorBatchChainBalance.Hidden = true;
								acquisitionThreadBatchChainBalance = null;
							}
							break;
						case ChainAcquisitionType.BatchTokenBalance:
							lPPutUpEntityArrLock.EnterWriteLock();
							for (nuint ii = 0; ii < lPPutUpArray.Count; ii++)
							{
								LPPutUpModel entity = lPPutUpArray.GetItem<LPPutUpModel>(ii);
								if (entity.Address == resultModel.Address)
								{
									if (resultModel.DecimalValue >= 0)
									{
										// Any contract address other than token A's is treated as
										// token B.
										if (contractAModel.Address == resultModel.ContractAddress)
										{
											entity.TokenABalance = new NSDecimalNumber(resultModel.DecimalValue);
										}
										else
										{
											entity.TokenBBalance = new NSDecimalNumber(resultModel.DecimalValue);
										}
										UpdateLPPutUpBalance(entity);
									}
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
						// Token A and token B allowance batches share one spinner, so whichever
						// batch finishes first hides it.
						case ChainAcquisitionType.BatchAllowance:
							lPPutUpEntityArrLock.EnterWriteLock();
							for (nuint ii = 0; ii < lPPutUpArray.Count; ii++)
							{
								LPPutUpModel entity = lPPutUpArray.GetItem<LPPutUpModel>(ii);
								if (entity.Address == resultModel.Address)
								{
									if (resultModel.DecimalValue >= 0)
									{
										if (contractAModel.Address == resultModel.ContractAddress)
										{
											entity.TokenAAllowance = new NSDecimalNumber(resultModel.DecimalValue);
										}
										else
										{
											entity.TokenBAllowance = new NSDecimalNumber(resultModel.DecimalValue);
										}
										UpdateLPPutUpBalance(entity);
									}
								}
							}
							lPPutUpEntityArrLock.ExitWriteLock();

							if (resultModel.IsLast)
							{
								ProgressIndicatorBatchTokenAllowance.Hidden = true;
								ProgressIndicatorBatchTokenAllowance.StopAnimation(this);
							}
							break;
						// Approve results update the allowance column without the non-negative
						// check that the other batch cases apply.
						case ChainAcquisitionType.Approve:
							lPPutUpEntityArrLock.EnterWriteLock();
							for (nuint ii = 0; ii < lPPutUpArray.Count; ii++)
							{
								LPPutUpModel entity = lPPutUpArray.GetItem<LPPutUpModel>(ii);
								if (entity.Address == resultModel.Address)
								{
									if (contractAModel.Address == resultModel.ContractAddress)
									{
										entity.TokenAAllowance = new NSDecimalNumber(resultModel.DecimalValue);
									}
									else
									{
										entity.TokenBAllowance = new NSDecimalNumber(resultModel.DecimalValue);
									}
									UpdateLPPutUpBalance(entity);
								}
							}
							lPPutUpEntityArrLock.ExitWriteLock();
							break;
						case ChainAcquisitionType.Allowance:
							break;
						case ChainAcquisitionType.ContractErc20Info:
							break;
						case ChainAcquisitionType.ContractErc721Info:
							break;
						default:
							break;
					}
				});
        }

		/// <summary>
		/// Receives LPInfoThread results on the main thread. A LPAddress result with State 1 means
		/// a pool exists. Its address is stored, the price thread is started with the same
		/// contracts, and the address is given to the buy thread. Any other state shows a red
		/// notice in the address field.
		/// </summary>
		void lPInfoDelegateProc(LPInfoType lPInfoType, ChainResultModel chainResult)
		{
			NSApplication.SharedApplication.InvokeOnMainThread(() =>
				{
					switch (lPInfoType)
					{
						case LPInfoType.LPAddress:
							if (chainResult.State == 1)
							{
								TextFieldLPAddress.StringValue = chainResult.Address;
								contractLP.Address = chainResult.Address;
								lPInfoPriceThread = new LPInfoThread(lPInfoDelegate, LPInfoType.LPPrice, chainModel, contractRouter, contractFactory,contractLP,ContractA,ContractB);
								lPInfoPriceThread.start();
								TextFieldTokenAPriceLbl.StringValue = contractAModel.Symbol;
								TextFieldTokenBPriceLbl.StringValue = contractBModel.Symbol;

								TextFieldTokenAReservesLbl.StringValue = contractAModel.Symbol;
								TextFieldTokenBReservesLbl.StringValue = contractBModel.Symbol;
								//设置买入线程对应池子
								lPSwapThreadBuy.setLPAddress(contractLP.Address);
							}
							else
							{
								TextFieldLPAddress.StringValue = "未创建池子";
								TextFieldLPAddress.TextColor = NSColor.Red;
								TextFieldPriceRefreshTime.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
							}
							break;
						case LPInfoType.LPPrice:
							// A price result is accepted when token A reserves are non-negative.
							// The token A price is copied into the buy and sell price fields,
							// which the order buttons read for PriceA and for converting amounts.
							if (chainResult.TokenAReserves >= 0)
							{
								TextFieldTokenAPrice.StringValue = chainResult.TokenAPrice.ToString();
								TextFieldBuyPriceA.StringValue = chainResult.TokenAPrice.ToString();
								TextFieldSellPriceA.StringValue = chainResult.TokenAPrice.ToString();
								TextFieldTokenBPrice.StringValue = chainResult.TokenBPrice.ToString();
								TextFieldTokenAReserves.StringValue = chainResult.TokenAReserves.ToString();
								TextFieldTokenBReserves.StringValue = chainResult.TokenBReserves.ToString();
								TextFieldPriceRefreshTime.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
							}
							break;
						default:
							break;
					}
				});
		}

        /// <summary>
        /// Receives LPSwapThread results on the main thread and stores a new ChainResultModel built
        /// from each result. A positive BidType adds an entry to the result log; otherwise the
        /// order row at Sequence - 1 is refreshed from lPPutUp.
        /// </summary>
        void lPSwapDelegateProc(LPSwapType lPSwapType, ChainResultModel chainResult, LPPutUpModel lPPutUp)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
				ChainResultModel chainResultNew = new ChainResultModel(chainResult);
				switch (lPSwapType)
				{
					case LPSwapType.AliveTime:
						UpdateLPPutUpAliveTime(chainResultNew);
						break;
					case LPSwapType.DexAutoLPSwapBuy:
						if (chainResultNew.BidType > 0)
						{
							AddChainResult(chainResultNew);
						}
						else
						{
							UpdateLPPutUpModelArray(chainResultNew, lPPutUp);
						}
						break;
					case LPSwapType.DexAutoLPSwapSell:
						if (chainResultNew.BidType > 0)
						{
							AddChainResult(chainResultNew);
						}
						else
						{
							UpdateLPPutUpModelArray(chainResultNew, lPPutUp);
						}
						break;
					default:
						break;
				}
			});
        }

        /// <summary>
        /// Called by WinMoreRpcController. It acts only when isChange is true. It copies the new
        /// RPC name and URL onto chainModel, persists the switch with ChainModel.RpcChange, resets
        /// both gas fields to -1, and reloads the gas price and the selected account's chain
        /// balance from the new RPC.
        /// </summary>
        public void winMoreRpcDelegateProc(ChainModel chain, ChainModel curRpcChain, Boolean isChange)
		{
			if (isChange)
			{
				chainModel.RpcName = chain.RpcName;
				chainModel.RpcUrl = chain.RpcUrl;
				ChainModel.RpcChange(Conn, chainModel, chain, curRpcChain);
				//重新加载GAS
				TextFieldBuyGasPrice.DoubleValue = -1;
				TextFieldSellGasPrice.DoubleValue = -1;
				//重新加载Gas
				var thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice,chainModel.RpcUrl, chainAcquisitionDelegate);
                thread.start();
				thread = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance,chainModel.RpcUrl, chainAcquisitionDelegate,accountModel.Address);
                thread.start();
			}
		}

        /// <summary>
        /// Replaces the contents of marketAccountArray in place with the picked accounts, keeping
        /// the instance that other threads and windows already hold, and shows the new count.
        /// </summary>
        void winMarketAccountDelegateProc(NSMutableArray accountArray)
		{
			marketAccountArray.RemoveAllObjects();
			foreach (AccountModel accountModel in accountArray)
			{
				marketAccountArray.Add(accountModel);
			}
			TextFieldTotalAccountCount.IntValue = (int)marketAccountArray.Count;
        }
		#endregion

		#region db connection about
		/// <summary>
		/// KVC/KVO-exposed chain. The setter raises change notifications for "Chain".
		/// </summary>
		[Export("Chain")]
		public ChainModel Chain
        {
			get{ return chainModel;}
			set
				{ 
					this.WillChangeValue ("Chain");
					this.chainModel = value;
					this.DidChangeValue ("Chain");
				}
		}

		[Export ("accountModelArray")]
		public NSArray AccountArray 
		{
			get {return accountArray;}
		}

		[Export ("chainResultModelArray")]
		public NSArray ChainResultArray
		{
			get {return chainResultArray;}
		}

		/// <summary>
		/// Both token setters raise notifications under the single key "Contract".
		/// </summary>
		public ContractModel ContractA{
			get{return contractAModel;}
			set
            { 
					this.WillChangeValue ("Contract");
					this.contractAModel = value;
					this.DidChangeValue ("Contract");
            }
        }

        public ContractModel ContractB
        {
            get { return contractBModel; }
            set
            {
                this.WillChangeValue("Contract");
                this.contractBModel = value;
                this.DidChangeValue("Contract");
            }
        }

        public AccountModel Account
        {
            get { return accountModel; }
            set
            {
                this.WillChangeValue("Account");
                this.accountModel = value;
                this.DidChangeValue("Account");
            }
        }

        /// <summary>
        /// Appends one account between KVO notifications for accountModelArray.
        /// </summary>
        [Export("addAccount:")]
		public void AddAccount(AccountModel account)
		{
			this.WillChangeValue ("accountModelArray");
			accountArray.Add (account);
			this.DidChangeValue ("accountModelArray");
		}

		/// <summary>
		/// Inserts at index 0 so the result log lists the newest entry first.
		/// </summary>
		[Export("addChainResult:")]
		public void AddChainResult(ChainResultModel chainResult)
		{
			this.WillChangeValue ("chainResultModelArray");
			chainResultArray.Insert(chainResult,0);
			this.DidChangeValue ("chainResultModelArray");
		}
		
		/// <summary>
		/// Copies the chain balance, token balance and transfer amount into the existing account at
		/// index, inside KVO notifications. The index must be within accountArray.
		/// </summary>
		public void UpdateAccount(nuint index,AccountModel account)
		{
			this.WillChangeValue ("accountModelArray");
			accountArray.GetItem<AccountModel> (index).ChainBalance = account.ChainBalance;
			accountArray.GetItem<AccountModel> (index).TokenBalance = account.TokenBalance;
			accountArray.GetItem<AccountModel> (index).TransferAmount = account.TransferAmount;
			this.DidChangeValue ("accountModelArray");
		}

		#endregion

		[Export("lPPutUpModelArray")]
		public NSArray LPPutUpModelArray => lPPutUpArray;

		/// <summary>
		/// Takes the write lock itself, so it must be called without the lock held.
		/// ButtonPutUpBuy_Action and the other order builders call it once per order after setting
		/// Sequence.
		/// </summary>
		[Export("addLPPutUpModelArray:")]
		public void AddLPPutUpModelArray(LPPutUpModel lPPutUp)
		{
			lPPutUpEntityArrLock.EnterWriteLock();
			this.WillChangeValue("lPPutUpModelArray");
			//更新父级NSArray
			lPPutUpArray.Add(lPPutUp);
			this.DidChangeValue("lPPutUpModelArray");
			lPPutUpEntityArrLock.ExitWriteLock();
		}

		/// <summary>
		/// Copies a swap thread's view of an order onto the table row at Sequence - 1. This covers
		/// state, alive and deal times, hash, loop counters and the three balances. It returns
		/// early on an empty table, for example after all orders have been deleted, and it takes
		/// the write lock itself.
		/// </summary>
		public void UpdateLPPutUpModelArray(ChainResultModel chainResult, LPPutUpModel lPPutUp)
		{
			if (lPPutUpArray.Count <= 0)
				return;
			lPPutUpEntityArrLock.EnterWriteLock();
			this.WillChangeValue("lPPutUpModelArray");
			//更新父级NSArray
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).State = lPPutUp.State;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).AliveTime = lPPutUp.AliveTime;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).DealTime = lPPutUp.DealTime;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TranHash = lPPutUp.TranHash;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).LoopedSwapCount = lPPutUp.LoopedSwapCount;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).LoopSwapCount = lPPutUp.LoopSwapCount;

			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenABalance = lPPutUp.TokenABalance;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenBBalance = lPPutUp.TokenBBalance;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).Balance = lPPutUp.Balance;
			this.DidChangeValue("lPPutUpModelArray");
			lPPutUpEntityArrLock.ExitWriteLock();
		}

		/// <summary>
		/// Copies the balances and allowances onto the row at Sequence - 1 and raises KVO. It takes
		/// no lock, so the caller holds the write lock. In the batch cases the entity is the row
		/// itself, and the call is still what raises the notification.
		/// </summary>
		public void UpdateLPPutUpBalance(LPPutUpModel lPPutUp)
		{
			if (lPPutUpArray.Count <= 0)
				return;
			this.WillChangeValue("lPPutUpModelArray");
			//更新父级NSArray
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenABalance = lPPutUp.TokenABalance;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenBBalance = lPPutUp.TokenBBalance;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).Balance = lPPutUp.Balance;

			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenAAllowance = lPPutUp.TokenAAllowance;
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)lPPutUp.Sequence - 1).TokenBAllowance = lPPutUp.TokenBAllowance;
			this.DidChangeValue("lPPutUpModelArray");
		}

		/// <summary>
		/// Sets only the state of the row at sequence - 1. Callers hold the write lock. An empty
		/// table returns early.
		/// </summary>
		public void UpdateLPPutUpState(int sequence, int state)
		{
			if (lPPutUpArray.Count <= 0)
				return;
			this.WillChangeValue("lPPutUpModelArray");
			//更新父级NSArray
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)sequence - 1).State = state;
			this.DidChangeValue("lPPutUpModelArray");
		}

		/// <summary>
		/// Stores StrValue as the alive time of the row at Sequence - 1, taking the write lock
		/// itself.
		/// </summary>
		[Export("UpdateLPPutUpAliveTime:")]
		public void UpdateLPPutUpAliveTime(ChainResultModel chainResult)
		{
			if (lPPutUpArray.Count <= 0)
				return;
			lPPutUpEntityArrLock.EnterWriteLock();
			this.WillChangeValue("lPPutUpModelArray");
			//更新父级NSArray
			lPPutUpArray.GetItem<LPPutUpModel>((nuint)chainResult.Sequence - 1).AliveTime = chainResult.StrValue;
			this.DidChangeValue("lPPutUpModelArray");
			lPPutUpEntityArrLock.ExitWriteLock();
		}

        /// <summary>
        /// These accessors cast each combo box's data source. They return null if the data source
        /// is not a ComboBoxDataSource.
        /// </summary>
        public ComboBoxDataSource ChainDataSource
        {
            get
            {
                return ComboBoxChain.DataSource as ComboBoxDataSource;
            }
        }
        public ComboBoxDataSource DexDataSource
        {
            get
            {
                return ComboBoxDex.DataSource as ComboBoxDataSource;
            }
        }

        public ComboBoxDataSource ContractADataSource
		{
			get
			{
                return ComboBoxContractA.DataSource as ComboBoxDataSource;
			}
		}

		public ComboBoxDataSource ContractBDataSource
		{
			get
			{
                return ComboBoxContractB.DataSource as ComboBoxDataSource;
			}
		}

		public ComboBoxDataSource AccountDataSource
		{
			get
			{
                return ComboBoxAccount.DataSource as ComboBoxDataSource;
			}
		}

		/// <summary>
		/// Subscribed in AwakeFromNib. Closing the window stops no worker thread and releases
		/// nothing here.
		/// </summary>
		void WindowWillClose(object sender, EventArgs e)
		{
		}

		// shortcut to access the controllers window
		public new WinDexAutoSwap Window { 
			get { return (WinDexAutoSwap)base.Window; } 
		}

		public void ShowWindow()
		{
			Window.MakeKeyAndOrderFront(this);
		}

        #endregion

        //region OUTLET

        #region Private property

		[Outlet]
		private NSButton CheckBoxBuyByAccount { get; set; }


		[Outlet]
		private NSButton CheckBoxBuyIsEstimate { get; set; }


		[Outlet]
		private NSButton CheckBoxBuyIsRandom { get; set; }


		[Outlet]
		private NSButton CheckBoxBuyMaxSlippage { get; set; }


		[Outlet]
		private NSButton CheckBoxBuyNowTime { get; set; }


		[Outlet]
		private NSButton CheckBoxBuyRandomIsDecimal { get; set; }


		[Outlet]
		private NSButton CheckBoxIsBuyAll { get; set; }


		[Outlet]
		private NSButton CheckBoxIsSellAll { get; set; }


		[Outlet]
		private NSButton CheckBoxSellByAccount { get; set; }


		[Outlet]
		private NSButton CheckBoxSellIsEstimate { get; set; }


		[Outlet]
		private NSButton CheckBoxSellIsRandom { get; set; }


		[Outlet]
		private NSButton CheckBoxSellMaxSlippage { get; set; }


		[Outlet]
		private NSButton CheckBoxSellNowTime { get; set; }


		[Outlet]
		private NSButton CheckBoxSellRandomIsDecimal { get; set; }


		[Outlet]
		private NSComboBox ComboBoxAccount { get; set; }


		[Outlet]
		private NSComboBox ComboBoxBuyTokenB { get; set; }


		[Outlet]
		private NSComboBox ComboBoxChain { get; set; }


		[Outlet]
		private NSComboBox ComboBoxContractA { get; set; }


		[Outlet]
		private NSComboBox ComboBoxContractB { get; set; }

		[Outlet]
		private NSComboBox ComboBoxDex { get; set; }


		[Outlet]
		private NSProgressIndicator ProgressIndicatorBatchChainBalance { get; set; }


		[Outlet]
		private NSProgressIndicator ProgressIndicatorBatchTokenAllowance { get; set; }


		[Outlet]
		private NSProgressIndicator ProgressIndicatorBatchTokenBalance { get; set; }


		[Outlet]
		private NSTableView TableViewLPPutUp { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyAmountB { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyEstimate { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyGasPrice { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyLoopSwapCount { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyPriceA { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyPutUpCount { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyPutUpInterval { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyRandomMax { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyRandomMin { get; set; }


		[Outlet]
		private NSTextField TextFieldBuySlippage { get; set; }


		[Outlet]
		private NSTextField TextFieldBuyStartTime { get; set; }


		[Outlet]
		private NSTextField TextFieldChainBalance { get; set; }


		[Outlet]
		private NSTextField TextFieldLoopSwapCount { get; set; }


		[Outlet]
		private NSTextField TextFieldLPAddress { get; set; }


		[Outlet]
		private NSTextField TextFieldPriceRefreshTime { get; set; }


		[Outlet]
		private NSTextField TextFieldSellAmountA { get; set; }


		[Outlet]
		private NSTextField TextFieldSellAmountALbl { get; set; }


		[Outlet]
		private NSTextField TextFieldSellEstimate { get; set; }


		[Outlet]
		private NSTextField TextFieldSellGasPrice { get; set; }


		[Outlet]
		private NSTextField TextFieldSellPriceA { get; set; }


		[Outlet]
		private NSTextField TextFieldSellPutUpCount { get; set; }


		[Outlet]
		private NSTextField TextFieldSellPutUpInterval { get; set; }


		[Outlet]
		private NSTextField TextFieldSellRandomMax { get; set; }


		[Outlet]
		private NSTextField TextFieldSellRandomMin { get; set; }


		[Outlet]
		private NSTextField TextFieldSellSlippage { get; set; }


		[Outlet]
		private NSTextField TextFieldSellStartTime { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenABalanceLbl { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenAPrice { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenAPriceLbl { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenAReserves { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenAReservesLbl { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBalance { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBBalance { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBBalanceLbl { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBPrice { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBPriceLbl { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBReserves { get; set; }


		[Outlet]
		private NSTextField TextFieldTokenBReservesLbl { get; set; }


		[Outlet]
		private NSTextField TextFieldTotalAccountCount { get; set; }


		[Outlet]
		private NSTextField TextFieldUnitDecimalA { get; set; }


		[Outlet]
		private NSTextField TextFieldUnitDecimalB { get; set; }
		#endregion

		/// <summary>
		/// Deletes every order after confirmation. It aborts both swap threads, empties their
		/// queues, then clears the table under the write lock. Because new orders take Sequence =
		/// Count + 1, numbering restarts at 1 afterwards.
		/// </summary>
		[Action("ButtonAllPutUpDelete_Action:")]
		void ButtonAllPutUpDelete_Action(NSButton sender)
        {
			if (lPPutUpArray.Count<=0)
				return;
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = "提示";
			alert.AddButton("取消");
			alert.AddButton("确认");
			alert.InformativeText = "挂单运行中是否全部取消吗？";
			// The buttons are added cancel first, then confirm, so only the second button
			// proceeds.
			if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
				return;
			if (lPSwapThreadSell != null)
			{
				if (lPSwapThreadSell.thread != null)
				{
					lPSwapThreadSell.thread.Abort();
					lPSwapThreadSell.thread = null;
				}
				lPSwapThreadSell.lPSellPutUpEntityArr.Clear();
			}
			if (lPSwapThreadBuy != null)
			{
				if (lPSwapThreadBuy.thread != null)
				{
					lPSwapThreadBuy.thread.Abort();
					lPSwapThreadBuy.thread = null;
				}
				lPSwapThreadBuy.lPBuyPutUpEntityArr.RemoveAllObjects();
			}
			lPPutUpEntityArrLock.EnterWriteLock();
			this.WillChangeValue("lPPutUpModelArray");
			//更新父级NSArray
			lPPutUpArray.RemoveAllObjects();
			this.DidChangeValue("lPPutUpModelArray");
			lPPutUpEntityArrLock.ExitWriteLock();
		}

		/// <summary>
		/// Toggle. If no batch is running, it starts a chain balance lookup for every market
		/// account and shows the spinner. If one is running, it aborts it and hides the spinner.
		/// The IsLast result also resets the field.
		/// </summary>
		[Action("ButtonBatchChainBalance_Action:")]
		void ButtonBatchChainBalance_Action(NSButton sender)
        {
			if (lPPutUpArray.Count <= 0)
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "没有任何挂单！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
				return;
			}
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
		/// Starts a token A allowance lookup for all market accounts, with the router as spender.
		/// There is no toggle, so each click starts another thread.
		/// </summary>
		[Action("ButtonBatchTokenAAllowance_Action:")]
        void ButtonBatchTokenAAllowance_Action(NSButton sender)
        {
			if (lPPutUpArray.Count <= 0)
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "没有任何挂单！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
				return;
			}
            ProgressIndicatorBatchTokenAllowance.Hidden = false;
            ProgressIndicatorBatchTokenAllowance.StartAnimation(this);
			acquisitionThreadBatchAllowanceA = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance,chainModel, chainAcquisitionDelegate, contractAModel, marketAccountArray, contractRouter.Address);
			acquisitionThreadBatchAllowanceA.start();
        }

		/// <summary>
		/// Token A balance toggle. It needs both an address and an ABI for token A and at least one
		/// order. It shares its running field with the token B button.
		/// </summary>
		[Action("ButtonBatchTokenABalance_Action:")]
        void ButtonBatchTokenABalance_Action(NSButton sender)
        {
			if (String.IsNullOrEmpty(contractAModel.Address) || String.IsNullOrEmpty(contractAModel.ABI))
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "请确认选择的是合约Token！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
				return;
			}
			if (lPPutUpArray.Count <= 0)
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "没有任何挂单！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
				return;
			}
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
		/// Token B version of the allowance batch, with the same spinner and router spender.
		/// </summary>
		[Action("ButtonBatchTokenBAllowance_Action:")]
        void ButtonBatchTokenBAllowance_Action(NSObject sender)
        {
			if (lPPutUpArray.Count <= 0)
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "没有任何挂单！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
				return;
			}
            ProgressIndicatorBatchTokenAllowance.Hidden = false;
            ProgressIndicatorBatchTokenAllowance.StartAnimation(this);
            acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, marketAccountArray, contractRouter.Address);
            acquisitionThreadBatchAllowanceB.start();
        }

		/// <summary>
		/// Token B version of the balance toggle. A click here while a token A batch runs aborts
		/// that batch, because the field is shared.
		/// </summary>
		[Action("ButtonBatchTokenBBalance_Action:")]
        void ButtonBatchTokenBBalance_Action(NSButton sender)
        {
			if (String.IsNullOrEmpty(contractBModel.Address) || String.IsNullOrEmpty(contractBModel.ABI))
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "请确认选择的是合约Token！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
				return;
			}
			if (lPPutUpArray.Count <= 0)
			{
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Informational;
				alert.MessageText = "没有任何挂单！";
				alert.InformativeText = "提示";
				alert.AddButton("OK");
				alert.RunModal();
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
		/// Gas refresh. The result reaches both gas fields only if it is positive.
		/// </summary>
		[Action("ButtonBuyGasPriceRefresh_Action:")]
        void ButtonBuyGasPriceRefresh_Action(NSButton sender)
		{
			//重新加载GAS
			var thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice,chainModel.RpcUrl, chainAcquisitionDelegate);
			thread.start();
		}

		/// <summary>
		/// Retries decimals only for a token still at a negative value, that is, pending or failed.
		/// </summary>
		[Action("ButtonContractInfoRefresh_Action:")]
        void ButtonContractInfoRefresh_Action(NSButton sender)
		{
			if (contractAModel.UnitDecimal < 0)
			{
				var thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel);
				thread.start();
			}
			if (contractBModel.UnitDecimal < 0)
			{
				var thread = new ChainAcquisitionThread(ChainAcquisitionType.UnitDecimal, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel);
				thread.start();
			}
		}

		/// <summary>
		/// Opens the picker on the current chain and token A with the shared marketAccountArray.
		/// The selection returns through winMarketAccountDelegateProc.
		/// </summary>
		[Action("ButtonLoadMarketAccount_Action:")]
        void ButtonLoadMarketAccount_Action(NSButton sender)
		{
			winMarketAccountController = new WinMarketAccountController(Chain, contractAModel, marketAccountArray, winMarketAccountDelegate);
			winMarketAccountController.ShowWindow();
		}

		/// <summary>
		/// Toggle for the pool session. When a lookup exists, after confirmation it aborts the
		/// info, price, buy and sell threads and clears the pool display. Otherwise it loads the
		/// factory and pair ABIs for the router, builds both swap threads, starts the pool address
		/// lookup, and retitles table columns and labels with the token symbols.
		/// </summary>
		[Action("ButtonLPInfo_Action:")]
        void ButtonLPInfo_Action(NSButton sender)
		{
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = "提示";
			alert.AddButton("取消");
			alert.AddButton("确认");
			if (lPInfoThread != null)
			{
				alert.InformativeText = "您确定要停止吗？";
				if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
					return;
				lPInfoThread.thread.Abort();
				lPInfoThread = null;
				if (lPInfoPriceThread != null)
				{
					if (lPInfoPriceThread.thread != null)
					{
						lPInfoPriceThread.thread.Abort();
					}
					lPInfoPriceThread = null;
				}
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
			}
			else
			{
				//加载对应lp合约，如果没有创建拿不到地址创建LP
				string sqlCmd = "select * from lpcontract where contractaddress='" + SqlQuote(contractRouter.Address) + "' and type='2'";
				var ds = SqliteHelper.ExecuteDataSet(DexConn, sqlCmd, null);
				if (ds.Tables[0].Rows.Count > 0)
				{
					contractFactory.ABI = ds.Tables[0].Rows[0]["ABI"].ToString();
					contractFactory.Address = ds.Tables[0].Rows[0]["Address"].ToString();
				}
				sqlCmd = "select * from lpcontract where contractaddress='" + SqlQuote(contractRouter.Address) + "' and type='1'";
				ds = SqliteHelper.ExecuteDataSet(DexConn, sqlCmd, null);
				if (ds.Tables[0].Rows.Count > 0)
				{
					contractLP.ABI = ds.Tables[0].Rows[0]["ABI"].ToString();
				}
				// Placeholder text until lPInfoDelegateProc writes the pool address or the
				// not-created notice.
				TextFieldLPAddress.StringValue = "池子查看...";
				// Both swap threads share the chain, router and token models. Orders can be queued
				// only after this point, because the buy and sell buttons append to these threads'
				// queues.
				lPSwapThreadBuy = new LPSwapThread(LPSwapType.DexAutoLPSwapBuy, lPSwapDelegate, chainModel, contractRouter,lPInfoModel,ContractA,ContractB);
				lPSwapThreadSell = new LPSwapThread(LPSwapType.DexAutoLPSwapSell, lPSwapDelegate, chainModel, contractRouter, lPInfoModel,ContractA,ContractB);
				lPInfoThread = new LPInfoThread(lPInfoDelegate, LPInfoType.LPAddress, chainModel, contractRouter, contractFactory,contractLP,ContractA,ContractB);
				lPInfoThread.start();
				//更新下单列表显示名称
				var lPPutUpColumns = TableViewLPPutUp.AccessibilityVisibleColumns;
				(lPPutUpColumns[3] as NSTableColumn).Title = contractAModel.Symbol;
				(lPPutUpColumns[4] as NSTableColumn).Title = contractBModel.Symbol;
				(lPPutUpColumns[8] as NSTableColumn).Title = contractAModel.Symbol + "(余额)";
				(lPPutUpColumns[9] as NSTableColumn).Title = contractBModel.Symbol + "(余额)";
				(lPPutUpColumns[10] as NSTableColumn).Title = chainModel.Symbol + "(余额)";
				(lPPutUpColumns[12] as NSTableColumn).Title = ContractA.Symbol + "(授权)";
				(lPPutUpColumns[13] as NSTableColumn).Title = contractBModel.Symbol + "(授权)";

				TextFieldSellAmountALbl.StringValue = contractAModel.Symbol + ":";
				TextFieldTokenABalanceLbl.StringValue = contractAModel.Symbol + "余额:";
				TextFieldTokenBBalanceLbl.StringValue = contractBModel.Symbol + "余额:";

				TableViewLPPutUp.NeedsLayout = true;
				TableViewLPPutUp.Layout();
				TableViewLPPutUp.ReloadData();

				// The buy input choice is token B (index 0, the default) or the chain coin, and
				// the buy buttons compare the chosen text with chainModel.Symbol.
				ComboBoxBuyTokenB.RemoveAll();
				ComboBoxBuyTokenB.Add(NSObject.FromObject(contractBModel.Symbol));
				ComboBoxBuyTokenB.Add(NSObject.FromObject(Chain.Symbol));
				ComboBoxBuyTokenB.SelectItem(0);
			}
        }

		/// <summary>
		/// Queues one buy order per market account. It requires a pool lookup, a gas price above 0
		/// and a token B amount above 0. Token A amount = amountB / priceA; for example, 100 / 0.5
		/// gives 200. A price of 0 or below gives 0. After queuing, token B allowances for the
		/// router are checked.
		/// </summary>
		[Action("ButtonPutUpBuy_Action:")]
        void ButtonPutUpBuy_Action(NSButton sender)
        {
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Informational;
			alert.InformativeText = "提示";
			alert.AddButton("OK");
			if (lPInfoThread == null)
			{
				alert.MessageText = "请点击查看池子后下单！";
				alert.RunModal();
				return;
			}
			if (TextFieldBuyGasPrice.DoubleValue <= 0)
			{
				alert.MessageText = "请确认GasPrice值！";
				alert.RunModal();
				return;
			}
			chainModel.GasPrice = (decimal)TextFieldBuyGasPrice.DoubleValue;
			Decimal amountB = (decimal)TextFieldBuyAmountB.DoubleValue;
			if (amountB <= 0)
			{
				TextFieldBuyAmountB.BecomeFirstResponder();
				TextFieldBuyAmountB.TextColor = NSColor.Red;
				alert.MessageText = "请输入买入数量！";
				alert.RunModal();
				return;
			}
			Decimal amountA = 0;
			if (marketAccountArray.Count>0)
			{
				Decimal priceA = (decimal)TextFieldBuyPriceA.DoubleValue;
				if (priceA <=0)
				{
					amountA = 0;
				}else
				{
					amountA = amountB / priceA;
				}
				Boolean isChainTokenSwap = false;//是否平台币互换类型
				// If the chain coin is chosen, its token address for this network must be known.
				// Without it the swap cannot be built and the method stops with an alert.
				String swapTokenBStr = ComboBoxBuyTokenB.GetItemObject(ComboBoxBuyTokenB.SelectedIndex).ToString();
				String chainTokenAddress = "";
				if (swapTokenBStr == chainModel.Symbol)
				{
					isChainTokenSwap = true;
					//平台币转换为对应合约，目前不支持特定平台币交易
					if (CoreFunType.dicChainTokenAddress.ContainsKey(chainModel.NetworkId))
					{
						chainTokenAddress = CoreFunType.dicChainTokenAddress[chainModel.NetworkId].Address;
					}
					if (String.IsNullOrEmpty(chainTokenAddress))
					{
						alert.MessageText = "该链暂不支持平台币交易，如有需求请联系运维人员！";
						alert.RunModal();
						return;
					}
				}
				// The gas limit is taken from the estimate field only when its checkbox is on;
				// otherwise 0 is sent.
				Int32 gasLimit = 0;
				if (CheckBoxBuyIsEstimate.State == NSCellStateValue.On)
				{
					gasLimit = TextFieldBuyEstimate.IntValue;//加载穿透数量
				}
				chainModel.GasPrice = (Decimal)TextFieldBuyGasPrice.DoubleValue;
				DateTime putUpStartTime = DateTime.Now;
				// The start time must match "yyyy-MM-dd HH:mm:ss" exactly, and orders are then
				// staggered by the interval in seconds. For example, 10:00:00 with an interval of
				// 30 gives 10:00:00, 10:00:30 and 10:01:00. With the by-account box checked, every
				// order gets the current time instead.
				if (CheckBoxBuyNowTime.State != NSCellStateValue.On)
                {
					String dateStr = TextFieldBuyStartTime.StringValue;
					string format = "yyyy-MM-dd HH:mm:ss";
					DateTime parsedDateTime;
					if (DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTime)==true)
					{
						putUpStartTime = DateTime.Parse(dateStr);
						Console.WriteLine("Input string is a valid date and time.");
					}
					else
					{
						alert.MessageText = "请输入有效的时间！格式:"+DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss");
						alert.RunModal();
						return;
					}
				}

				var putUpTimeInterval = TextFieldBuyPutUpInterval.DoubleValue;
				var minRandom = TextFieldBuyRandomMin.DoubleValue;
				var maxRandom = TextFieldBuyRandomMax.DoubleValue;
				// This check runs even when random amounts are off, so the two fields must always
				// satisfy min < max.
				if (minRandom >= maxRandom)
				{
					alert.MessageText = "随机数最小值应该小于最大值！";
					alert.RunModal();
					return;
				}

				Random random = new Random();
				foreach (AccountModel accountModel in marketAccountArray)
				{
					LPPutUpModel lPPutUp = new LPPutUpModel();
					lPPutUp.Name = accountModel.Name;
					lPPutUp.Address = accountModel.Address;
					lPPutUp.Account = new AccountModel();
					lPPutUp.Account.Address = accountModel.Address;

					if (CheckBoxBuyByAccount.State == NSCellStateValue.On)
					{
						lPPutUp.StartDealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					}
					else
					{
						lPPutUp.StartDealTime = putUpStartTime.ToString("yyyy-MM-dd HH:mm:ss");
						putUpStartTime = putUpStartTime.AddSeconds(putUpTimeInterval);
					}
					// Buy-all orders are marked open-book with zero amounts.
					if (CheckBoxIsBuyAll.State == NSCellStateValue.On)
					{
						lPPutUp.IsAllBuy = true;
						lPPutUp.OrderType = (int)LPOrderType.LPOpenBook;
						amountB = 0;
						amountA = 0;
					}

					double randomFraction = random.NextDouble();
					System.Threading.Thread.Sleep(10);
					Double randomAmount = 0;
					// In decimal mode the amount is min + f*(max-min), rounded to 12 places; min
					// 1, max 3 and f 0.25 give 1.5. In integer mode random.Next excludes max, so
					// min 1 and max 3 give 1 or 2. Convert.ToInt32 rounds halves to even. The
					// token A amount is recomputed from the new amountB.
					if (CheckBoxBuyIsRandom.State == NSCellStateValue.On)
					{
						if (CheckBoxBuyRandomIsDecimal.State == NSCellStateValue.On)
						{
							randomAmount = Math.Round(randomFraction * (maxRandom - minRandom) + minRandom, 12);
						}
						else
						{
							randomAmount = random.Next(Convert.ToInt32(minRandom), Convert.ToInt32(maxRandom));
						}
						amountB = (Decimal)randomAmount;
						amountA = priceA <= 0 ? 0 : amountB / priceA;
					}
					if (CheckBoxBuyIsEstimate.State == NSCellStateValue.On)
					{
						lPPutUp.SwapEntity.IsEstimateLimit = true;
					}
					lPPutUp.Slippage = TextFieldBuySlippage.DoubleValue;
					// Max slippage sets 100 both on the order and on its swap entity, overriding
					// the typed value.
					if (CheckBoxBuyMaxSlippage.State == NSCellStateValue.On)
					{
						lPPutUp.Slippage = 100;
						lPPutUp.SwapEntity.Slippage = 100;
					}
					//解密Keystore
					ChainResultModel chainResult = AESHelper.AesDecrypt(accountModel.PrivateKey, CoreFunType.userInfoEntity.Password);//解密
                    if (chainResult.State == 1)
					{
						lPPutUp.Account.PrivateKeyDecode = chainResult.StrValue;
					}
					else
					{
						lPPutUp.State = chainResult.State;
					}
					// The buy path runs from the chain coin's token address to token A with
					// swapExactEthForTokens, or from token B to token A with
					// swapExactTokensForTokens.
					if (isChainTokenSwap)
					{
						lPPutUp.SwapType = CoreFunType.swapExactEthForTokens;
						//Path特殊处理
						lPPutUp.SwapEntity.Path[0] = chainTokenAddress;
						lPPutUp.SwapEntity.Path[1] = contractAModel.Address;
					}
					else
					{
						lPPutUp.SwapType = CoreFunType.swapExactTokensForTokens;
						lPPutUp.SwapEntity.Path[0] = contractBModel.Address;
						lPPutUp.SwapEntity.Path[1] = contractAModel.Address;
					}
					lPPutUp.SwapEntity.GasLimit = gasLimit;
					lPPutUp.SwapEntity.To = accountModel.Address;
					lPPutUp.SwapEntity.GasPrice = chainModel.GasPrice;
					lPPutUp.Account.PrivateKey = accountModel.PrivateKey;
					lPPutUp.BuyOrSell = "买";
					lPPutUp.PriceA = new NSDecimalNumber((Decimal)TextFieldBuyPriceA.DoubleValue);
					lPPutUp.AmountB = new NSDecimalNumber(amountB);
					lPPutUp.AmountA = new NSDecimalNumber(amountA);
					lPPutUp.LoopSwapCount = TextFieldBuyLoopSwapCount.IntValue;
					// Sequence is taken before the order is appended, keeping the row-index rule.
					// PutUpId is the same number as text.
					lPPutUp.Sequence = (Int32)lPPutUpArray.Count + 1;
					lPPutUp.PutUpId = lPPutUp.Sequence.ToString ();
					lPPutUp.CreateTime = DateTime.Now.ToString("G");
					//加入LPPutUP数新
					lPSwapThreadBuy.lPBuyPutUpEntityArr.Add(lPPutUp);
					AddLPPutUpModelArray(lPPutUp);
				}
				acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, marketAccountArray, contractRouter.Address);
				acquisitionThreadBatchAllowanceB.start();
			}
			else
			{
				alert.MessageText = "请选择对应地址！";
				alert.RunModal();
			}
        }

		/// <summary>
		/// Queues TextFieldBuyPutUpCount buy orders, each placed from a randomly chosen market
		/// account. The checks match ButtonPutUpBuy_Action, plus a count above 0. AmountA stays 0
		/// on every order unless buy-all sets it, since nothing here derives it from the price.
		/// </summary>
		[Action("ButtonPutUpBuyByCount_Action:")]
        void ButtonPutUpBuyByCount_Action(NSButton sender)
        {
			var putCount = TextFieldBuyPutUpCount.IntValue;
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Informational;
			alert.InformativeText = "提示";
			if (lPInfoThread == null)
            {
				alert.MessageText = "请点击查看池子后下单！";
				alert.RunModal();
				return;
			}
			if (TextFieldBuyGasPrice.DoubleValue <= 0)
			{
				alert.MessageText = "请确认GasPrice值！";
				alert.RunModal();
				return;
			}
			chainModel.GasPrice = (Decimal)TextFieldBuyGasPrice.DoubleValue;
			Decimal amountB = (decimal)TextFieldBuyAmountB.DoubleValue;
			if (amountB <= 0)
			{
				TextFieldBuyAmountB.BecomeFirstResponder();
				TextFieldBuyAmountB.TextColor = NSColor.Red;
				alert.MessageText = "请输入买入数量！";
				alert.RunModal();
				return;
			}
			Decimal amountA = 0;
			if (putCount <= 0)
			{
				alert.MessageText = "挂单数量不能为0！";
				alert.RunModal();
				return;
			}
			double minRandom = TextFieldBuyRandomMin.DoubleValue;
			double maxRandom = TextFieldBuyRandomMax.DoubleValue;
			if (minRandom >= maxRandom)
			{
				alert.MessageText = "随机数最小值应该小于最大值！";
				alert.RunModal();
				return;
			}
			Int32 gasLimit = 0;
			if (CheckBoxBuyIsEstimate.State == NSCellStateValue.On)
			{
				gasLimit = TextFieldBuyEstimate.IntValue;//加载穿透数量
			}
			DateTime putUpStartTime = DateTime.Now;
			if (CheckBoxBuyNowTime.State != NSCellStateValue.On)
			{
				String dateStr = TextFieldBuyStartTime.StringValue;
				String format = "yyyy-MM-dd HH:mm:ss";
				DateTime parsedDateTime;
				if (DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTime) == true)
				{
					putUpStartTime = DateTime.Parse(dateStr);
					Console.WriteLine("Input string is a valid date and time.");
				}
				else
				{
					alert.MessageText = "请输入有效的时间！格式:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					alert.RunModal();
					return;
				}
			}
			Boolean isChainTokenSwap = false;//是否平台币互换类型
			String swapTokenBStr = ComboBoxBuyTokenB.GetItemObject(ComboBoxBuyTokenB.SelectedIndex).ToString();
            String chainTokenAddress = "";
			if (swapTokenBStr == chainModel.Symbol)
			{
				isChainTokenSwap = true;
				//平台币转换为对应合约，目前不支持特定平台币交易
				if (CoreFunType.dicChainTokenAddress.ContainsKey(chainModel.NetworkId))
				{
					chainTokenAddress = CoreFunType.dicChainTokenAddress[chainModel.NetworkId].Address;
				}
				if (String.IsNullOrEmpty (chainTokenAddress))
                {
					alert.MessageText = "该链暂不支持平台币交易，如有需求请联系运维人员！";
					alert.RunModal();
					return;
				}
			}
			var putUpTimeInterval = TextFieldBuyPutUpInterval.DoubleValue;
			Random random = new Random();
			Int32 previousIndex = -1;
			for (Int32 i = 0; i < putCount; i++)
            {
				LPPutUpModel lPPutUp = new LPPutUpModel();
				AccountModel accountModelNew = new AccountModel();
				Int32 accountCount = (Int32)marketAccountArray.Count;
				// With one market account or none, every order uses the selected account's
				// address, name and key.
				if (accountCount <= 1)
                {
					accountModelNew.Address = accountModel.Address;
					accountModelNew.Name = accountModel.Name;
					accountModelNew.PrivateKey = accountModel.PrivateKey;
					System.Threading.Thread.Sleep(0);
				}
                else
                {
                    int rndNumberIndex = random.Next(0, accountCount);
                    if (rndNumberIndex == accountCount)
                    {
                        rndNumberIndex = accountCount - 1;
					}
                    //随机数不允许重复
                    if (rndNumberIndex == previousIndex)
					{
                        if (rndNumberIndex == 0)
                        {
							rndNumberIndex = accountCount - 1;
							previousIndex = rndNumberIndex;
						}
                        else if (rndNumberIndex == accountCount - 1)
                        {
							rndNumberIndex = 0;
							previousIndex = rndNumberIndex;
						}
						else
						{
							rndNumberIndex--;
							previousIndex = rndNumberIndex;
						}
                    }
					else
                    {
						previousIndex = rndNumberIndex;
					}
					accountModelNew.Address = marketAccountArray.GetItem<AccountModel>((nuint)rndNumberIndex).Address;
					accountModelNew.Name = marketAccountArray.GetItem<AccountModel>((nuint) rndNumberIndex).Name;
					accountModelNew.PrivateKey = marketAccountArray.GetItem<AccountModel>((nuint)rndNumberIndex).PrivateKey;
				}
				
				// Each order owns a fresh AccountModel copy, so later edits to the market list do
				// not reach queued orders.
				lPPutUp.Name = accountModelNew.Name;
				lPPutUp.Address = accountModelNew.Address;
				lPPutUp.Account = accountModelNew;
				lPPutUp.Account.Address = accountModelNew.Address;

				if (CheckBoxBuyByAccount.State == NSCellStateValue.On)
				{
					lPPutUp.StartDealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				}
				else
				{
					lPPutUp.StartDealTime = putUpStartTime.ToString("yyyy-MM-dd HH:mm:ss");
					putUpStartTime = putUpStartTime.AddSeconds(putUpTimeInterval);
				}
				if (CheckBoxIsBuyAll.State == NSCellStateValue.On)
				{
					lPPutUp.IsAllBuy = true;
					lPPutUp.OrderType = (int)LPOrderType.LPOpenBook;
					amountB = 0;
					amountA = 0;
				}

				double randomFraction = random.NextDouble();
				System.Threading.Thread.Sleep(10);
				Double randomAmount = 0;
				if (CheckBoxBuyIsRandom.State == NSCellStateValue.On)
				{
					if (CheckBoxBuyRandomIsDecimal.State == NSCellStateValue.On)
					{
						randomAmount = Math.Round(randomFraction * (maxRandom - minRandom) + minRandom, 12);
					}
					else
					{
						randomAmount = random.Next(Convert.ToInt32(minRandom), Convert.ToInt32(maxRandom));
					}
					// With random amounts on, each order gets its own token B amount, and the last
					// one drawn stays in amountB.
					amountB = (Decimal)randomAmount;
				}
				if (CheckBoxBuyIsEstimate.State == NSCellStateValue.On)
				{
					lPPutUp.SwapEntity.IsEstimateLimit = true;
				}
				lPPutUp.Slippage = TextFieldBuySlippage.DoubleValue;
				if (CheckBoxBuyMaxSlippage.State == NSCellStateValue.On)
				{
					lPPutUp.Slippage = 100;
					lPPutUp.SwapEntity.Slippage = 100;
				}
				//解密Keystore
				ChainResultModel chainResult = AESHelper.AesDecrypt(accountModelNew.PrivateKey,CoreFunType.userInfoEntity.Password);//解密
                if (chainResult.State == 1)
				{
					lPPutUp.Account.PrivateKeyDecode = chainResult.StrValue;
				}
				else
				{
					lPPutUp.State = chainResult.State;
				}
				if (isChainTokenSwap)
				{
					lPPutUp.SwapType = CoreFunType.swapExactEthForTokens;
					//Path特殊处理
					lPPutUp.SwapEntity.Path[0] = chainTokenAddress;
					lPPutUp.SwapEntity.Path[1] = contractAModel.Address;
				}
				else
				{
					lPPutUp.SwapType = CoreFunType.swapExactTokensForTokens;
					lPPutUp.SwapEntity.Path[0] = contractBModel.Address;
					lPPutUp.SwapEntity.Path[1] = contractAModel.Address;
				}
				lPPutUp.SwapEntity.GasLimit = gasLimit;
				lPPutUp.SwapEntity.To = accountModelNew.Address;
				lPPutUp.SwapEntity.GasPrice = chainModel.GasPrice;
				lPPutUp.Account.PrivateKey = accountModelNew.PrivateKey;
				lPPutUp.BuyOrSell = "买";
				lPPutUp.PriceA = new NSDecimalNumber((Decimal)TextFieldBuyPriceA.DoubleValue);
				lPPutUp.AmountB = new NSDecimalNumber(amountB);
				lPPutUp.AmountA = new NSDecimalNumber(amountA);
				lPPutUp.LoopSwapCount = TextFieldBuyLoopSwapCount.IntValue;
				lPPutUp.Sequence = (Int32)lPPutUpArray.Count + 1;
				lPPutUp.PutUpId = lPPutUp.Sequence.ToString();
				lPPutUp.CreateTime = DateTime.Now.ToString("G");
				//加入LPPutUP数新
				lPSwapThreadBuy.lPBuyPutUpEntityArr.Add(lPPutUp);
				AddLPPutUpModelArray(lPPutUp);
			}
			//执行授权数量检查
			acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, marketAccountArray, contractRouter.Address);
			acquisitionThreadBatchAllowanceB.start();
		}

		/// <summary>
		/// Three states. A running buy thread is aborted after confirmation, and every buy row is
		/// marked UserExit. An idle thread object restarts only if its queue holds at least one
		/// Ready order. A thread never started starts after showing the order count. Nothing
		/// happens before the pool lookup has created the buy thread.
		/// </summary>
		[Action("ButtonPutUpBuyStart_Action:")]
		void ButtonPutUpBuyStart_Action(NSButton sender)
        {
			if (lPSwapThreadBuy != null)
			{
				if (lPSwapThreadBuy.thread != null)
				{
					if (lPSwapThreadBuy.isRun)
					{
						NSAlert alert = new NSAlert();
						alert.AlertStyle = NSAlertStyle.Warning;
						alert.MessageText = "提示";
						alert.AddButton("取消");
						alert.AddButton("确认");
						alert.InformativeText = "挂单运行中是否全部取消吗？";
						if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
							return;
						lPSwapThreadBuy.thread.Abort();
						lPPutUpEntityArrLock.EnterWriteLock();
						// The write lock is held while iterating; UpdateLPPutUpState takes no
						// lock, so there is no recursion.
						foreach (LPPutUpModel entity in lPPutUpArray)
						{
							if (entity.IsBuy)
							{
								UpdateLPPutUpState(entity.Sequence, (int)TransState.UserExit);
							}
						}
						lPPutUpEntityArrLock.ExitWriteLock();
						lPSwapThreadBuy.thread = null;
					}
					else
					{
						if (lPSwapThreadBuy.lPBuyPutUpEntityArr.Count <= 0)
						{
							NSAlert alert2 = new NSAlert();
							alert2.AlertStyle = NSAlertStyle.Informational;
							alert2.InformativeText = "提示";
							alert2.AddButton("OK");
							alert2.MessageText = "请先挂买单！";
							alert2.RunModal();
							return;
						}

						Boolean canSwap = false;
                        foreach (LPPutUpModel lPPutUp in lPSwapThreadBuy.lPBuyPutUpEntityArr)
                        {
							if (lPPutUp.State == (int)TransState.Ready)
								canSwap = true;
						}
						if (!canSwap)
                        {
							NSAlert alert2 = new NSAlert();
							alert2.AlertStyle = NSAlertStyle.Informational;
							alert2.InformativeText = "提示";
							alert2.AddButton("OK");
							alert2.MessageText = "请先挂买单！";
							alert2.RunModal();
							return;
						}
						var alert = new NSAlert();
						alert.AlertStyle = NSAlertStyle.Warning;
						alert.MessageText = "提示";
						alert.AddButton("取消");
						alert.AddButton("确认");
						alert.InformativeText = "挂单运行中是否全部取消吗？";
						if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
							return;
						lPSwapThreadBuy.thread = null;//清空缓存，以便重新加载
						lPSwapThreadBuy.start();
					}
				}
				else
				{
					if (lPSwapThreadBuy.lPBuyPutUpEntityArr.Count <= 0)
					{
						var alert = new NSAlert();
						alert.AlertStyle = NSAlertStyle.Informational;
						alert.InformativeText = "提示";
						alert.AddButton("OK");
						alert.MessageText = "请先挂买单！";
						alert.RunModal();
						return;
					}
					var alert1 = new NSAlert();
					alert1.AlertStyle = NSAlertStyle.Warning;
					alert1.MessageText = "提示";
					alert1.AddButton("取消");
					alert1.AddButton("确认");
					alert1.InformativeText = lPSwapThreadBuy.lPBuyPutUpEntityArr.Count.ToString() + "笔挂单开始交易？";
					if (alert1.RunModal() != (int)NSAlertButtonReturn.Second)
						return;
					lPSwapThreadBuy.start();
				}
			}
		}

		/// <summary>
		/// Queues one sell order per market account with the typed token A amount. Token B amount =
		/// amountA * priceA; for example, 200 * 0.5 gives 100. The chain-coin branch runs only if
		/// the chain symbol equals the fixed literal below. After queuing, token A allowances for
		/// the router are checked.
		/// </summary>
		[Action("ButtonPutUpSell_Action:")]
        void ButtonPutUpSell_Action(NSObject sender)
        {
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Informational;
			alert.InformativeText = "提示";
			alert.AddButton("OK");
			if (lPInfoThread == null)
			{
				alert.MessageText = "请点击查看池子后下单！";
				alert.RunModal();
				return;
			}
			if (TextFieldSellGasPrice.DoubleValue <= 0)
			{
				alert.MessageText = "请确认GasPrice值！";
				alert.RunModal();
				return;
			}
			Decimal amountA = (decimal)TextFieldSellAmountA.DoubleValue;
			if (amountA <= 0)
			{
				alert.MessageText = "请输入卖出量！";
				TextFieldSellAmountA.TextColor = NSColor.Red;
				TextFieldSellAmountA.BecomeFirstResponder();
				alert.RunModal();
				return;
			}
			chainModel.GasPrice = (decimal)TextFieldSellGasPrice.DoubleValue;
			if (marketAccountArray.Count > 0)
			{
				Decimal priceA = (decimal)TextFieldSellPriceA.DoubleValue;
				Boolean isChainTokenSwap = false;//是否平台币互换类型
				String swapTokenBStr = "***!!!";
                String chainTokenAddress = "";
				if (swapTokenBStr == chainModel.Symbol)
				{
					isChainTokenSwap = true;
					//平台币转换为对应合约，目前不支持特定平台币交易
					if (CoreFunType.dicChainTokenAddress.ContainsKey(chainModel.NetworkId))
					{
						chainTokenAddress = CoreFunType.dicChainTokenAddress[chainModel.NetworkId].Address;
					}
					if (String.IsNullOrEmpty(chainTokenAddress))
                    {
						alert.MessageText = "该链不支持平台币买卖！";
						alert.RunModal();
						return;
					}
				}
				Int32 gasLimit = 0;
				if (CheckBoxSellIsEstimate.State == NSCellStateValue.On)
				{
					gasLimit = TextFieldSellEstimate.IntValue;//加载穿透数量
				}
				chainModel.GasPrice = (Decimal)TextFieldSellGasPrice.DoubleValue;
				DateTime putUpStartTime = DateTime.Now;
				if (CheckBoxSellNowTime.State != NSCellStateValue.On)
				{
					String dateStr = TextFieldSellStartTime.StringValue;
					String format = "yyyy-MM-dd HH:mm:ss";
					DateTime parsedDateTime;
					if (DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTime) == true)
					{
						putUpStartTime = DateTime.Parse(dateStr);
						Console.WriteLine("Input string is a valid date and time.");
					}
					else
					{
						alert.MessageText = "请输入有效的时间！格式:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
						alert.RunModal();
						return;
					}
				}
				var putUpTimeInterval = TextFieldSellPutUpInterval.DoubleValue;
				foreach (AccountModel accountModel in marketAccountArray)
				{
					LPPutUpModel lPPutUp = new LPPutUpModel();
					// IsBuy false marks a sell row. The stop handlers use this flag to decide
					// which rows become UserExit.
					lPPutUp.IsBuy = false;
					lPPutUp.Name = accountModel.Name;
					lPPutUp.Address = accountModel.Address;
					lPPutUp.Account = new AccountModel();
					lPPutUp.Account.Address = accountModel.Address;
					if (CheckBoxSellByAccount.State == NSCellStateValue.On)
					{
						lPPutUp.StartDealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					}
					else
					{
						lPPutUp.StartDealTime = putUpStartTime.ToString("yyyy-MM-dd HH:mm:ss");
						putUpStartTime = putUpStartTime.AddSeconds(putUpTimeInterval);
					}
					if (CheckBoxIsSellAll.State == NSCellStateValue.On)
					{
						lPPutUp.IsAllSell = true;
						lPPutUp.OrderType = (int)LPOrderType.LPOpenBookSell;
					}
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
					//解密Keystore
					ChainResultModel chainResult = AESHelper.AesDecrypt(accountModel.PrivateKey, CoreFunType.userInfoEntity.Password);//解密
                    if (chainResult.State == 1)
					{
						lPPutUp.Account.PrivateKeyDecode = chainResult.StrValue;
					}
					else
					{
						lPPutUp.State = chainResult.State;
					}
					// The sell path starts at token A and ends at the chain coin's token address
					// (SwapType 1) or at token B (SwapType 0).
					if (isChainTokenSwap)
					{
						lPPutUp.SwapType = 1;
						//特殊处理
						lPPutUp.SwapEntity.Path[0] = contractAModel.Address;
						lPPutUp.SwapEntity.Path[1] = chainTokenAddress;
					}
					else
					{
						lPPutUp.SwapType = 0;
						lPPutUp.SwapEntity.Path[0] = contractAModel.Address;
						lPPutUp.SwapEntity.Path[1] = contractBModel.Address;
					}
					lPPutUp.SwapEntity.GasLimit = gasLimit;
					lPPutUp.SwapEntity.To = accountModel.Address;
					lPPutUp.SwapEntity.GasPrice = chainModel.GasPrice;
					lPPutUp.Account.PrivateKey = accountModel.PrivateKey;
					lPPutUp.BuyOrSell = "卖";
					lPPutUp.PriceA = new NSDecimalNumber((Decimal)TextFieldSellPriceA.DoubleValue);
					lPPutUp.AmountB = new NSDecimalNumber(amountA * priceA);
					// AmountA is built from the field's text, while AmountB above uses its numeric
					// value.
					lPPutUp.AmountA = new NSDecimalNumber(TextFieldSellAmountA.StringValue);
					lPPutUp.LoopSwapCount = TextFieldLoopSwapCount.IntValue;
					lPPutUp.Sequence = (Int32)lPPutUpArray.Count + 1;
					lPPutUp.PutUpId = lPPutUp.Sequence.ToString();
					lPPutUp.CreateTime = DateTime.Now.ToString("G");
					//加入挂卖数组
					lPSwapThreadSell.lPSellPutUpEntityArr.Add(lPPutUp);
					//加入LPPutUP数新
					AddLPPutUpModelArray(lPPutUp);
				}
				acquisitionThreadBatchAllowanceA = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractAModel, marketAccountArray, contractRouter.Address);
				acquisitionThreadBatchAllowanceA.start();
			}
        }

		/// <summary>
		/// Mirrors the buy start button for the sell thread. Restarting an idle thread here skips
		/// the confirmation dialog; aborting and starting a new thread still ask for confirmation.
		/// </summary>
		[Action("ButtonPutUpSellStart_Action:")]
        void ButtonPutUpSellStart_Action(NSObject sender)
        {
			if (lPSwapThreadSell != null)
			{
				if (lPSwapThreadSell.thread != null)
				{
					if (lPSwapThreadSell.isRun)
					{
						NSAlert alert = new NSAlert();
						alert.AlertStyle = NSAlertStyle.Warning;
						alert.MessageText = "提示";
						alert.AddButton("取消");
						alert.AddButton("确认");
						alert.InformativeText = "挂单运行中是否全部取消吗？";
						if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
							return;
						lPSwapThreadSell.thread.Abort();//可以注销，供再次利用
						lPPutUpEntityArrLock.EnterWriteLock();
						foreach (LPPutUpModel entity in lPPutUpArray)
						{
							if (!entity.IsBuy)
							{
								UpdateLPPutUpState(entity.Sequence, (int)TransState.UserExit);
							}
						}
						lPPutUpEntityArrLock.ExitWriteLock();
						lPSwapThreadSell.thread = null;
					}
					else
					{
						if (lPSwapThreadSell.lPSellPutUpEntityArr.Count <= 0)
						{
							var alert = new NSAlert();
							alert.AlertStyle = NSAlertStyle.Informational;
							alert.InformativeText = "提示";
							alert.AddButton("OK");
							alert.MessageText = "请先挂卖单！";
							alert.RunModal();
							return;
						}
						Boolean canSwap = false;
                        foreach (LPPutUpModel lPPutUp in lPSwapThreadSell.lPSellPutUpEntityArr)
                        {
							if (lPPutUp.State == (int)TransState.Ready)
								canSwap = true;
						}
						if (!canSwap)
                        {
							NSAlert alert2 = new NSAlert();
							alert2.AlertStyle = NSAlertStyle.Informational;
							alert2.InformativeText = "提示";
							alert2.AddButton("OK");
							alert2.MessageText = "请先挂卖单！";
							alert2.RunModal();
							return;
						}
						lPSwapThreadSell.thread = null;//清空缓存，以便重新加载
						lPSwapThreadSell.start();
					}
				}
				else
				{
					if (lPSwapThreadSell.lPSellPutUpEntityArr.Count <= 0)
					{
						var alert = new NSAlert();
						alert.AlertStyle = NSAlertStyle.Informational;
						alert.InformativeText = "提示";
						alert.AddButton("OK");
						alert.MessageText = "请先挂卖单！";
						alert.RunModal();
						return;
					}
					var alert1 = new NSAlert();
					alert1.AlertStyle = NSAlertStyle.Warning;
					alert1.MessageText = "提示";
					alert1.AddButton("取消");
					alert1.AddButton("确认");
					alert1.InformativeText = lPSwapThreadSell.lPSellPutUpEntityArr.Count.ToString() + "笔挂单开始交易？";
					if (alert1.RunModal() != (int)NSAlertButtonReturn.Second)
						return;
					lPSwapThreadSell.start();
				}
			}
		}

		/// <summary>
		/// Opens the RPC chooser as a sheet on this window. A switch comes back through
		/// winMoreRpcDelegateProc.
		/// </summary>
		[Action("ButtonRpcMore_Action:")]
        void ButtonRpcMore_Action(NSButton sender)
		{
			var moreRpcController = new WinMoreRpcController(Conn, chainModel,winMoreRpcDelegate);
			moreRpcController.ShowSheet(Window);
		}

		[Action("ButtonSellGasPriceRefresh_Action:")]
        void ButtonSellGasPriceRefresh_Action(NSButton sender)
		{
			//重新加载GAS
			var thread = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice,chainModel.RpcUrl, chainAcquisitionDelegate);
			thread.start();
		}

		/// <summary>
		/// Runs only when the selected account has an address. The fields show -1 until both token
		/// balances and the chain balance return.
		/// </summary>
		[Action("ButtonTokenBalanceRefresh_Action:")]
        void ButtonTokenBalanceRefresh_Action(NSButton sender)
        {
			if (!String.IsNullOrEmpty(accountModel.Address))
			{
				TextFieldTokenBalance.StringValue = "-1";
				TextFieldTokenBBalance.StringValue = "-1";
				TextFieldChainBalance.StringValue = "-1";
				var thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractAModel, accountModel.Address);
				thread.start();
				thread = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
				thread.start();
				thread = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractBModel, accountModel.Address);
				thread.start();
			}
        }

		/// <summary>
		/// Each row's button carries its Sequence in AlternateTitle; a non-numeric title makes
		/// Convert.ToInt32 throw. After confirmation only the row's state changes to UserExit,
		/// under the write lock.
		/// </summary>
		[Action("TableButtonCancel_Action:")]
        void TableButtonCancel_Action(NSButton sender)
        {
			var alternateTitle = sender.AlternateTitle;
			if (String.IsNullOrEmpty(alternateTitle))
				return;
			Int32 sequence = Convert.ToInt32(alternateTitle);
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = "提示";
			alert.AddButton("取消");
			alert.AddButton("确认");
			alert.InformativeText = "您确定要取消吗？";
			if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
				return;
			//取消
			lPPutUpEntityArrLock.EnterWriteLock();
			UpdateLPPutUpState(sequence, (int)TransState.UserExit);
			lPPutUpEntityArrLock.ExitWriteLock();
		}

		/// <summary>
		/// Approves token A for the router from this row's account alone. The Approve result
		/// updates every row with that address.
		/// </summary>
		[Action("TableButtonTokenAApprove_Action:")]
        void TableButtonTokenAApprove_Action(NSButton sender)
        {
			var alternateTitle = sender.AlternateTitle;
			if (String.IsNullOrEmpty(alternateTitle))
				return;
			Int32 sequence = Convert.ToInt32(alternateTitle);
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = "提示";
			alert.AddButton("取消");
			alert.AddButton("确认");
			alert.InformativeText = "您确定要对Dex路由合约进行授权吗？";
			if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
				return;
			NSMutableArray accountArray = new NSMutableArray();
			accountArray.Add(lPPutUpArray.GetItem<LPPutUpModel>((nuint)sequence - 1).Account);
			acquisitionThreadBatchApproveA = new ChainAcquisitionThread(ChainAcquisitionType.Approve, chainModel, chainAcquisitionDelegate, contractAModel, accountArray, contractRouter.Address);
			acquisitionThreadBatchApproveA.start();
		}

		/// <summary>
		/// Token B counterpart of the row approve button.
		/// </summary>
		[Action("TableButtonTokenBApprove_Action:")]
        void TableButtonTokenBApprove_Action(NSButton sender)
        {
			var alternateTitle = sender.AlternateTitle;
			if (String.IsNullOrEmpty(alternateTitle))
				return;
			Int32 sequence = Convert.ToInt32(alternateTitle);
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = "提示";
			alert.AddButton("取消");
			alert.AddButton("确认");
			alert.InformativeText = "您确定要对Dex路由合约进行授权吗？";
			if (alert.RunModal() != (int)NSAlertButtonReturn.Second)
				return;
			NSMutableArray accountArray = new NSMutableArray();
			accountArray.Add(lPPutUpArray.GetItem<LPPutUpModel>((nuint)sequence - 1).Account);
			acquisitionThreadBatchApproveB = new ChainAcquisitionThread(ChainAcquisitionType.Approve, chainModel, chainAcquisitionDelegate, contractBModel, accountArray, contractRouter.Address);
			acquisitionThreadBatchApproveB.start();
		}

		/// <summary>
		/// Builds explorer base + "/tx/" + hash and opens it with Process.Start. For example, base
		/// B and hash H give B/tx/H. An empty hash or an empty explorer URL shows an alert instead.
		/// </summary>
		[Action("TableButtonTransHashToExplorer_Action:")]
        void TableButtonTransHashToExplorer_Action(NSButton sender)
        {
			var alternateTitle = sender.AlternateTitle;
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Informational;
			alert.InformativeText = "提示";
			alert.AddButton("OK");
			if (!String.IsNullOrEmpty(alternateTitle))
			{
				String explorerUrl = chainModel.ChainExplorer;
				if (!String.IsNullOrEmpty(explorerUrl))
				{
					explorerUrl = explorerUrl + "/tx/" + alternateTitle;
					System.Diagnostics.Process.Start(explorerUrl);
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

		/// <summary>
		/// Looks up both allowances for this row's account against the router and fills both
		/// allowance columns.
		/// </summary>
		[Action("TableButtonViewApprove_Action:")]
        void TableButtonViewApprove_Action(NSButton sender)
        {
			var alternateTitle = sender.AlternateTitle;
			if (String.IsNullOrEmpty(alternateTitle))
				return;
			Int32 sequence = Convert.ToInt32(alternateTitle);
			NSMutableArray accountArray = new NSMutableArray();
			accountArray.Add(lPPutUpArray.GetItem<LPPutUpModel>((nuint)sequence - 1).Account);
			acquisitionThreadBatchAllowanceA = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractAModel, accountArray, contractRouter.Address);
			acquisitionThreadBatchAllowanceA.start();
			acquisitionThreadBatchAllowanceB = new ChainAcquisitionThread(ChainAcquisitionType.BatchAllowance, chainModel, chainAcquisitionDelegate, contractBModel, accountArray, contractRouter.Address);
			acquisitionThreadBatchAllowanceB.start();
		}

		/// <summary>
		/// Disposes each outlet and sets its property to null, so later access sees null instead of
		/// a disposed view.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (CheckBoxBuyByAccount != null) {
				CheckBoxBuyByAccount.Dispose ();
				CheckBoxBuyByAccount = null;
			}

			if (CheckBoxBuyIsEstimate != null) {
				CheckBoxBuyIsEstimate.Dispose ();
				CheckBoxBuyIsEstimate = null;
			}

			if (CheckBoxBuyIsRandom != null) {
				CheckBoxBuyIsRandom.Dispose ();
				CheckBoxBuyIsRandom = null;
			}

			if (CheckBoxBuyMaxSlippage != null) {
				CheckBoxBuyMaxSlippage.Dispose ();
				CheckBoxBuyMaxSlippage = null;
			}

			if (CheckBoxBuyNowTime != null) {
				CheckBoxBuyNowTime.Dispose ();
				CheckBoxBuyNowTime = null;
			}

			if (CheckBoxBuyRandomIsDecimal != null) {
				CheckBoxBuyRandomIsDecimal.Dispose ();
				CheckBoxBuyRandomIsDecimal = null;
			}

			if (CheckBoxIsBuyAll != null) {
				CheckBoxIsBuyAll.Dispose ();
				CheckBoxIsBuyAll = null;
			}

			if (CheckBoxIsSellAll != null) {
				CheckBoxIsSellAll.Dispose ();
				CheckBoxIsSellAll = null;
			}

			if (CheckBoxSellByAccount != null) {
				CheckBoxSellByAccount.Dispose ();
				CheckBoxSellByAccount = null;
			}

			if (CheckBoxSellIsEstimate != null) {
				CheckBoxSellIsEstimate.Dispose ();
				CheckBoxSellIsEstimate = null;
			}

			if (CheckBoxSellIsRandom != null) {
				CheckBoxSellIsRandom.Dispose ();
				CheckBoxSellIsRandom = null;
			}

			if (CheckBoxSellMaxSlippage != null) {
				CheckBoxSellMaxSlippage.Dispose ();
				CheckBoxSellMaxSlippage = null;
			}

			if (CheckBoxSellNowTime != null) {
				CheckBoxSellNowTime.Dispose ();
				CheckBoxSellNowTime = null;
			}

			if (CheckBoxSellRandomIsDecimal != null) {
				CheckBoxSellRandomIsDecimal.Dispose ();
				CheckBoxSellRandomIsDecimal = null;
			}

			if (ComboBoxAccount != null) {
				ComboBoxAccount.Dispose ();
				ComboBoxAccount = null;
			}

			if (ComboBoxBuyTokenB != null) {
				ComboBoxBuyTokenB.Dispose ();
				ComboBoxBuyTokenB = null;
			}

			if (ComboBoxChain != null) {
				ComboBoxChain.Dispose ();
				ComboBoxChain = null;
			}

			if (ComboBoxContractA != null) {
				ComboBoxContractA.Dispose ();
				ComboBoxContractA = null;
			}

			if (ComboBoxContractB != null) {
				ComboBoxContractB.Dispose ();
				ComboBoxContractB = null;
			}

			if (ComboBoxDex != null) {
				ComboBoxDex.Dispose ();
				ComboBoxDex = null;
			}

			if (ProgressIndicatorBatchChainBalance != null) {
				ProgressIndicatorBatchChainBalance.Dispose ();
				ProgressIndicatorBatchChainBalance = null;
			}

			if (ProgressIndicatorBatchTokenAllowance != null) {
				ProgressIndicatorBatchTokenAllowance.Dispose ();
				ProgressIndicatorBatchTokenAllowance = null;
			}

			if (ProgressIndicatorBatchTokenBalance != null) {
				ProgressIndicatorBatchTokenBalance.Dispose ();
				ProgressIndicatorBatchTokenBalance = null;
			}

			if (TableViewLPPutUp != null) {
				TableViewLPPutUp.Dispose ();
				TableViewLPPutUp = null;
			}

			if (TextFieldBuyAmountB != null) {
				TextFieldBuyAmountB.Dispose ();
				TextFieldBuyAmountB = null;
			}

			if (TextFieldBuyEstimate != null) {
				TextFieldBuyEstimate.Dispose ();
				TextFieldBuyEstimate = null;
			}

			if (TextFieldBuyGasPrice != null) {
				TextFieldBuyGasPrice.Dispose ();
				TextFieldBuyGasPrice = null;
			}

			if (TextFieldBuyLoopSwapCount != null) {
				TextFieldBuyLoopSwapCount.Dispose ();
				TextFieldBuyLoopSwapCount = null;
			}

			if (TextFieldBuyPriceA != null) {
				TextFieldBuyPriceA.Dispose ();
				TextFieldBuyPriceA = null;
			}

			if (TextFieldBuyPutUpCount != null) {
				TextFieldBuyPutUpCount.Dispose ();
				TextFieldBuyPutUpCount = null;
			}

			if (TextFieldBuyPutUpInterval != null) {
				TextFieldBuyPutUpInterval.Dispose ();
				TextFieldBuyPutUpInterval = null;
			}

			if (TextFieldBuyRandomMax != null) {
				TextFieldBuyRandomMax.Dispose ();
				TextFieldBuyRandomMax = null;
			}

			if (TextFieldBuyRandomMin != null) {
				TextFieldBuyRandomMin.Dispose ();
				TextFieldBuyRandomMin = null;
			}

			if (TextFieldBuySlippage != null) {
				TextFieldBuySlippage.Dispose ();
				TextFieldBuySlippage = null;
			}

			if (TextFieldBuyStartTime != null) {
				TextFieldBuyStartTime.Dispose ();
				TextFieldBuyStartTime = null;
			}

			if (TextFieldChainBalance != null) {
				TextFieldChainBalance.Dispose ();
				TextFieldChainBalance = null;
			}

			if (TextFieldLoopSwapCount != null) {
				TextFieldLoopSwapCount.Dispose ();
				TextFieldLoopSwapCount = null;
			}

			if (TextFieldLPAddress != null) {
				TextFieldLPAddress.Dispose ();
				TextFieldLPAddress = null;
			}

			if (TextFieldPriceRefreshTime != null) {
				TextFieldPriceRefreshTime.Dispose ();
				TextFieldPriceRefreshTime = null;
			}

			if (TextFieldTokenABalanceLbl != null) {
				TextFieldTokenABalanceLbl.Dispose ();
				TextFieldTokenABalanceLbl = null;
			}

			if (TextFieldSellAmountA != null) {
				TextFieldSellAmountA.Dispose ();
				TextFieldSellAmountA = null;
			}

			if (TextFieldSellAmountALbl != null) {
				TextFieldSellAmountALbl.Dispose ();
				TextFieldSellAmountALbl = null;
			}

			if (TextFieldSellEstimate != null) {
				TextFieldSellEstimate.Dispose ();
				TextFieldSellEstimate = null;
			}

			if (TextFieldSellGasPrice != null) {
				TextFieldSellGasPrice.Dispose ();
				TextFieldSellGasPrice = null;
			}

			if (TextFieldSellPriceA != null) {
				TextFieldSellPriceA.Dispose ();
				TextFieldSellPriceA = null;
			}

			if (TextFieldSellPutUpCount != null) {
				TextFieldSellPutUpCount.Dispose ();
				TextFieldSellPutUpCount = null;
			}

			if (TextFieldSellPutUpInterval != null) {
				TextFieldSellPutUpInterval.Dispose ();
				TextFieldSellPutUpInterval = null;
			}

			if (TextFieldSellRandomMax != null) {
				TextFieldSellRandomMax.Dispose ();
				TextFieldSellRandomMax = null;
			}

			if (TextFieldSellRandomMin != null) {
				TextFieldSellRandomMin.Dispose ();
				TextFieldSellRandomMin = null;
			}

			if (TextFieldSellSlippage != null) {
				TextFieldSellSlippage.Dispose ();
				TextFieldSellSlippage = null;
			}

			if (TextFieldSellStartTime != null) {
				TextFieldSellStartTime.Dispose ();
				TextFieldSellStartTime = null;
			}

			if (TextFieldTokenAPrice != null) {
				TextFieldTokenAPrice.Dispose ();
				TextFieldTokenAPrice = null;
			}

			if (TextFieldTokenAPriceLbl != null) {
				TextFieldTokenAPriceLbl.Dispose ();
				TextFieldTokenAPriceLbl = null;
			}

			if (TextFieldTokenAReserves != null) {
				TextFieldTokenAReserves.Dispose ();
				TextFieldTokenAReserves = null;
			}

			if (TextFieldTokenAReservesLbl != null) {
				TextFieldTokenAReservesLbl.Dispose ();
				TextFieldTokenAReservesLbl = null;
			}

			if (TextFieldTokenBalance != null) {
				TextFieldTokenBalance.Dispose ();
				TextFieldTokenBalance = null;
			}

			if (TextFieldTokenBPrice != null) {
				TextFieldTokenBPrice.Dispose ();
				TextFieldTokenBPrice = null;
			}

			if (TextFieldTokenBPriceLbl != null) {
				TextFieldTokenBPriceLbl.Dispose ();
				TextFieldTokenBPriceLbl = null;
			}

			if (TextFieldTokenBReserves != null) {
				TextFieldTokenBReserves.Dispose ();
				TextFieldTokenBReserves = null;
			}

			if (TextFieldTokenBReservesLbl != null) {
				TextFieldTokenBReservesLbl.Dispose ();
				TextFieldTokenBReservesLbl = null;
			}

			if (TextFieldTotalAccountCount != null) {
				TextFieldTotalAccountCount.Dispose ();
				TextFieldTotalAccountCount = null;
			}

			if (TextFieldUnitDecimalA != null) {
				TextFieldUnitDecimalA.Dispose ();
				TextFieldUnitDecimalA = null;
			}

			if (TextFieldUnitDecimalB != null) {
				TextFieldUnitDecimalB.Dispose ();
				TextFieldUnitDecimalB = null;
			}

			if (TextFieldTokenBBalanceLbl != null) {
				TextFieldTokenBBalanceLbl.Dispose ();
				TextFieldTokenBBalanceLbl = null;
			}

			if (TextFieldTokenBBalance != null) {
				TextFieldTokenBBalance.Dispose ();
				TextFieldTokenBBalance = null;
			}
		}
	}
}

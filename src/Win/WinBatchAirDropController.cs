/*
 * Drives a window that sends one token from a chosen sender account to many recipient rows through
 * a multi-send contract. Choosing a chain reloads the gas price, the contract and account combo
 * boxes and the recipient list for that network. Contract and account choices start
 * ChainAcquisitionThread queries, and chainAcquisitionDelegateProc applies their results on the
 * main thread. Rows can be imported from a spreadsheet, given fixed or random amounts and ticked,
 * while airDropTotalCount and airDropTotalAmount track the ticked rows. The airdrop button checks
 * those totals, asks for confirmation and a password; passwordAffirmOkProc then starts a
 * BatchTransferByContractThread, whose reports batchTransferByContractDelegateProc applies to the
 * rows and the result list.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Threading;
using Foundation;
using AppKit;
using Mono.Data.Sqlite;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using Web3Tool.DataModel;
using Web3Tool.Sqlite;
using Web3Tool.FunClass;
using Web3Tool.UIThread;
using Web3Tool.Web3Ext;
using Web3Tool.Enum;
using Web3Tool.Delegate;
using Web3Tool.DataSource;

namespace Web3Tool.Win
{
    /// <summary>
    /// Registered under this name so the nib can create the controller. The arrays are exported by
    /// key, and changes to them are wrapped in WillChangeValue/DidChangeValue so that key-value
    /// observers are told about them.
    /// </summary>
    [Register ("WinBatchAirDropController")]
    public class WinBatchAirDropController : NSWindowController
    {
		/// <summary>
		/// Set only by the constructor that takes a connection. Chain and contract models, the
		/// chain and contract combo boxes and RPC changes all read it.
		/// </summary>
		private SqliteConnection Conn;
		/// <summary>
		/// Account database connection, fetched in AwakeFromNib. LoadSelectedChain opens and closes
		/// it around its reader, and spreadsheet import passes it for address lookups and inserts.
		/// </summary>
		private SqliteConnection AccountConn;
        /// <summary>
        /// Token contract in use. LoadSelectedContract replaces it through the Contract property,
        /// and LoadSelectedChain writes the field directly with the first contract of the network.
        /// </summary>
        private ContractModel contractModel = new ContractModel();

        private ChainModel chainModel;
        private AccountModel accountModel;
        /// <summary>
        /// Becomes true on the first chain load and stays true. The handlers it guards read
        /// ContractDataSource and AccountDataSource when they fire, so they follow whichever data
        /// source the latest chain installed.
        /// </summary>
        private bool isComboBoxActionAdded;
		/// <summary>
		/// Multi-send contract handed to the transfer thread next to the token contract. Its ABI
		/// comes from the multi-send database in AwakeFromNib; its address and type are reset per
		/// network in LoadSelectedChain.
		/// </summary>
		private ContractModel multiContract = new ContractModel();

		private NSMutableArray chainArray = new NSMutableArray();
		/// <summary>
		/// Transfer results, newest first because AddChainResult inserts at index 0. Within this
		/// class nothing empties it, so results from earlier chains and runs remain listed.
		/// </summary>
		private NSMutableArray chainResultArray = new NSMutableArray();
		/// <summary>
		/// Recipient rows for the current chain. The same instance goes to the table delegate, the
		/// batch balance threads and the transfer thread, which is why LoadSelectedChain empties it
		/// in place instead of assigning a new array.
		/// </summary>
		private NSMutableArray accountArray = new NSMutableArray();

        /// <summary>
        /// Default per-row amount. It is parsed once in AwakeFromNib and given to rows loaded by
        /// LoadSelectedChain, while ButtonLoadAccount_Action reads the amount field afresh.
        /// </summary>
        private NSDecimalNumber airDropAmount;
        /// <summary>
        /// Sum of TransferAmount over ticked rows, with airDropTotalCount as their count.
        /// ButtonAirDrop_Action requires both to be positive, and passwordAffirmOkProc hands this
        /// sum to the transfer thread.
        /// </summary>
        private NSDecimalNumber airDropTotalAmount = new NSDecimalNumber((Decimal)0);
		private int airDropTotalCount;

		/// <summary>
		/// Thread of the latest confirmed run; each confirmation replaces it.
		/// </summary>
		private BatchTransferByContractThread batchTransferByContractThread;
        private BatchTransferTableDelegate batchTransferTableDelegate;

		/// <summary>
		/// Non-null while a batch query started by its button is held. The batch buttons use that
		/// as a start/stop toggle, and chain or contract switches abort the held thread.
		/// </summary>
		ChainAcquisitionThread acquisitionThreadBatchChainBalance;
		ChainAcquisitionThread acquisitionThreadBatchTokenBalance;

		/// <summary>
		/// Created once in AwakeFromNib and passed to every query thread, so all results reach one
		/// handler that switches on ChainAcquisitionType.
		/// </summary>
		ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
		BatchTransferByContractThread.BatchTransferByContractDelegate batchTransferByContractDelegate;
		public WinMoreRpcController.WinMoreRpcDelegate winMoreRpcDelegate;

        private WinPasswordAffirmController.PasswordAffirmOk passwordAffirmOk;
        private WinPasswordAffirmController winPasswordAffirmController;

        #region Constructors

        // Called when created from unmanaged code
        public WinBatchAirDropController (IntPtr handle) : base (handle)
        {
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WinBatchAirDropController (NSCoder coder) : base (coder)
        {
        }

		/// <summary>
		/// Loads the nib named WinBatchAirDrop. The outlets are usable only once AwakeFromNib has
		/// run.
		/// </summary>
		public WinBatchAirDropController(SqliteConnection conn) : base("WinBatchAirDrop")
		{
			this.Conn = conn;
		}

		#endregion

		/// <summary>
		/// The cast yields null if the chain combo box holds a data source of another type; the
		/// callers here use the result without checking.
		/// </summary>
		public DataSource.ComboBoxDataSource DataSource
		{
			get { return ComboBoxChain.DataSource as DataSource.ComboBoxDataSource; }
		}

		public DataSource.ComboBoxDataSource ContractDataSource
		{
			get { return ComboBoxContract.DataSource as DataSource.ComboBoxDataSource; }
		}

		public DataSource.ComboBoxDataSource AccountDataSource
		{
			get { return ComboBoxAccount.DataSource as DataSource.ComboBoxDataSource; }
		}

		[Export("Chain")]
		public ChainModel Chain
		{
			get
			{
				return chainModel;
			}
			set
			{
				// Notifies observers of Chain around the assignment. Writing chainModel directly
				// skips the notification.
				WillChangeValue("Chain");
				chainModel = value;
				DidChangeValue("Chain");
			}
		}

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

		public ContractModel Contract
		{
			get
			{
				return contractModel;
			}
			set
			{
				// LoadSelectedChain assigns contractModel directly, so observers of Contract are
				// not told about the first contract of a chain.
				WillChangeValue("Contract");
				contractModel = value;
				DidChangeValue("Contract");
			}
		}

		public AccountModel Account
		{
			get
			{
				return accountModel;
			}
			set
			{
				WillChangeValue("Account");
				accountModel = value;
				DidChangeValue("Account");
			}
		}

		#region AwakeFromNib
		/// <summary>
		/// Runs once the outlets are connected. The delegates are created before any thread can
		/// report back, the chain data source is set before the handlers and the first
		/// LoadSelectedChain read it, and multiContract.ABI is loaded before a transfer could use
		/// it.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

            // Min and max can be edited only while the random checkbox is on;
            // CheckBoxRandom_Action switches them.
            TextFieldMaxAmount.Enabled = false;
            TextFieldMinAmount.Enabled = false;

            this.winMoreRpcDelegate = new WinMoreRpcController.WinMoreRpcDelegate(winMoreRpcDelegateProc);

			this.chainAcquisitionDelegate = new ChainAcquisitionThread.ChainAcquisitionDelegate(chainAcquisitionDelegateProc);
			this.batchTransferByContractDelegate = new BatchTransferByContractThread.BatchTransferByContractDelegate(batchTransferByContractDelegateProc);
            this.passwordAffirmOk = new WinPasswordAffirmController.PasswordAffirmOk(passwordAffirmOkProc);

			// Lists the Name column of the Chain table read through Conn.
			ComboBoxChain.DataSource = new DataSource.ComboBoxDataSource(this.Conn, "Chain", "Name");

			AccountConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);

			SqliteConnection multiSend_Conn = SqliteConnLoad.GetDatabaseConnection(DbFileType.MultiSend);



            // Floating level keeps the window above normal windows.
            this.Window.Level = NSWindowLevel.Floating;

            // Do any additional setup after loading the view.

            this.TextFieldAirDropAmount.StringValue = "0.1";
			this.TextFieldTotalCount.IntValue = 0;
			TextFieldTotalAmount.DoubleValue = 0;
			// -1 here, and in the gas, balance and supply fields elsewhere, marks a value not yet
			// fetched. ButtonAirDrop_Action rejects a negative decimals value when the token and
			// chain symbols differ.
			TextFieldUnitDecimal.DoubleValue = -1;
			// Default range for random amounts, used only while the random checkbox is on.
			TextFieldMinAmount.DoubleValue = 1000000;
			TextFieldMaxAmount.DoubleValue = 100000000;

			///set table view delegate
			this.batchTransferTableDelegate = new BatchTransferTableDelegate(this.accountArray);
			// The delegate was built with the live accountArray, so later in-place changes reach
			// it.
			TableViewAccount.Delegate = batchTransferTableDelegate;

			// Parses the text set just above, so airDropAmount starts at 0.1.
			this.airDropAmount = new NSDecimalNumber(TextFieldAirDropAmount.StringValue);

			// Only the first row with type '0' is used. With no such row, multiContract.ABI keeps
			// whatever ContractModel starts with.
			string multiQuerySql = "select * from multisendcontract where type='0'";
			DataSet multiDataset = SqliteHelper.ExecuteDataSet(multiSend_Conn, multiQuerySql, null);
			if (multiDataset.Tables[0].Rows.Count > 0)
			{
				multiContract.ABI = multiDataset.Tables[0].Rows[0]["ABI"].ToString();
			}

			this.ProgressIndicatorBatchChainBalance.Hidden = true;
			this.ProgressIndicatorBatchTokenBalance.Hidden = true;
			this.ProgressIndicatorAirDrop.Hidden = true;

			// Fires on typed text. LoadSelectedChain empties the recipient list even when the
			// typed name maps to an empty id, because it clears the list before it checks the id.
			ComboBoxChain.Changed += (sender, e) =>
			{
				string id = this.DataSource.IDForValue(ComboBoxChain.StringValue);
				LoadSelectedChain(id);

			};

			// A pick from the list also aborts running batch queries. Their results are matched to
			// rows by address, so without this they would land on the new chain's list.
			ComboBoxChain.SelectionChanged += (sender, e) =>
			{
				string id = DataSource.IDForIndex(ComboBoxChain.SelectedIndex);
				LoadSelectedChain(id);

				if (acquisitionThreadBatchTokenBalance != null)
				{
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


            // Shows and loads the first chain explicitly. Chain is set before the call so that
            // chainModel is not null, and LoadSelectedChain rebuilds it from the same id.
            ComboBoxChain.StringValue = this.DataSource.ValueForIndex(0);
            Chain = new ChainModel(Conn, this.DataSource.IDForIndex(0));
            LoadSelectedChain(Chain.Id);


		}
        #endregion

        /// <summary>
        /// Resets everything tied to a chain. It empties the list, zeroes the totals, rebuilds
        /// Chain, points multiContract at the network's multi-send address and starts a gas price
        /// query. It then rebuilds the contract and account combo boxes filtered by NetworkId,
        /// loads the first contract and sender, and reloads recipients from the Account table. With
        /// an empty id only the list clearing runs.
        /// </summary>
        private void LoadSelectedChain(string id)
        {
            // The array is emptied in place, so every holder of accountArray sees the empty list.
            if (accountArray.Count > 0)
            {
                WillChangeValue("accountModelArray");
                this.accountArray.RemoveAllObjects();
                DidChangeValue("accountModelArray");
            }

            if (id != "")
            {
                airDropTotalCount = 0;
                airDropTotalAmount = new NSDecimalNumber((Decimal)0);
                TextFieldTotalAmount.StringValue = airDropTotalAmount.StringValue;
                TextFieldTotalCount.StringValue = airDropTotalCount.ToString();

                Chain = new ChainModel(Conn, id);

                //multi
                ContractModel multiSendAddress = CoreFunUtils.GetMultiSendAddress(chainModel.NetworkId);
                // Only the address and type come from the per-network lookup; the ABI loaded in
                // AwakeFromNib is kept.
                this.multiContract.Address = multiSendAddress.Address;
                this.multiContract.Type = multiSendAddress.Type;

                //GasPrice
                this.TextFieldGasPrice.StringValue = "-1";
                airDropTotalCount = 0;
                TextFieldTotalCount.IntValue = airDropTotalCount;
                // The gas field shows -1 until this query answers. ButtonAirDrop_Action refuses a
                // gas price that is not positive, so sending stays blocked until then.
                ChainAcquisitionThread threadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                threadGasPrice.start();

                // Contract rows whose NetworkId matches this chain, shown by Name and keyed by Id.
                ComboBoxContract.DataSource = new DataSource.ComboBoxDataSource(this.Conn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                //下拉框动作只在第一次加载链时注册, 切换链时不再重复注册
                if (!isComboBoxActionAdded)
                {
                    // These handlers read ContractDataSource when they fire, so they use the data
                    // source installed by each chain switch.
                    ComboBoxContract.Changed += (sender, e) =>
                    {
                        string contractId = this.ContractDataSource.IDForValue(ComboBoxContract.StringValue);
                        LoadSelectedContract(contractId);

                    };

                    // Switching contract aborts only the batch token query, whose balances belong
                    // to the old contract. Native balances stay valid.
                    ComboBoxContract.SelectionChanged += (sender, e) =>
                    {
                        string contractId = ContractDataSource.IDForIndex(ComboBoxContract.SelectedIndex);
                        LoadSelectedContract(contractId);

                        if (acquisitionThreadBatchTokenBalance != null)
                        {
                            acquisitionThreadBatchTokenBalance.thread.Abort();
                            acquisitionThreadBatchTokenBalance = null;
                            ProgressIndicatorBatchTokenBalance.Hidden = true;
                            ProgressIndicatorBatchTokenBalance.StopAnimation(this);
                        }
                    };
                }
                ComboBoxContract.StringValue = ContractDataSource.ValueForIndex(0);
                // The first contract is set without LoadSelectedContract, so no contract info
                // query starts here; supply and decimals are queried only when a contract is
                // picked or refreshed.
                this.contractModel = new ContractModel(Conn, ContractDataSource.IDForIndex(0));

                // Sender choices come from AccountConn, filtered by the same NetworkId.
                ComboBoxAccount.DataSource = new DataSource.ComboBoxDataSource(this.AccountConn, "Account", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());
                if (!isComboBoxActionAdded)
                {
                    ComboBoxAccount.Changed += (sender, e) =>
                    {
                        string accountId = this.AccountDataSource.IDForValue(ComboBoxAccount.StringValue);
                        LoadSelectedAccount(accountId);

                    };

                    ComboBoxAccount.SelectionChanged += (sender, e) =>
                    {
                        string accountId = AccountDataSource.IDForIndex(ComboBoxAccount.SelectedIndex);
                        LoadSelectedAccount(accountId);
                    };
                    isComboBoxActionAdded = true;
                }

                // The contract is set before this call because LoadSelectedAccount queries the
                // sender's token balance against contractModel.
                ComboBoxAccount.SelectItem(0);
                String accId = AccountDataSource.IDForIndex(0);
                LoadSelectedAccount(accId);

                ///account.
                AccountConn.Open();
                // Every account of the network, the sender included, becomes a recipient row.
                // Sequence counts in read order, so three rows get 1, 2 and 3, each starting with
                // TransferAmount 0.1 by default.
                using (SqliteCommand cmd = AccountConn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM [Account] WHERE NETWORKID = @COL1";
					cmd.Parameters.AddWithValue("@COL1", chainModel.NetworkId);
                    using (SqliteDataReader rdr = cmd.ExecuteReader())
                    {
                        int sequence = 1;
                        while (rdr.Read())
                        {
                            AccountModel account = new AccountModel(rdr["Id"].ToString(), rdr["Name"].ToString(),
                                                                        rdr["Address"].ToString(), rdr["PrivateKey"].ToString(),
                                                                       rdr["Remark"].ToString(), rdr["CreateTime"].ToString());
                                                                        account.Sequence = sequence;
                                                                        // Every loaded row holds the same airDropAmount
                                                                        // object.
                                                                        account.TransferAmount = airDropAmount;
                            sequence++;
                            AddAccount(account);
                        }
					}
                }
                // Closed here and opened again on the next chain load.
                AccountConn.Close();
            }

        }

        /// <summary>
        /// Sets Contract, marks supply, token balance and decimals as -1, and starts an ERC-20 info
        /// query. The sender's token balance query runs only when a sender with a non-empty address
        /// is selected. An empty id does nothing.
        /// </summary>
        private void LoadSelectedContract(string id)
        {
            if (id != "")
            {
                Contract = new ContractModel(Conn, id);
                this.TextFieldTotalSupply.StringValue = "-1";
                this.TextFieldTokenBalance.StringValue = "-1";
                this.TextFieldUnitDecimal.IntValue = -1;

                // Built with contractModel, which the Contract setter has just assigned.
                ChainAcquisitionThread threadContractInfo = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel);
                threadContractInfo.start();

                //加载代币余额
                if (accountModel != null && !String.IsNullOrEmpty(accountModel.Address))
                {
                    ChainAcquisitionThread threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate,
                                                                                contractModel, accountModel.Address);
                    threadTokenBalance.start();
                }


            }
        }

        /// <summary>
        /// Loads the sender from AccountConn and queries its native and token balances. Both fields
        /// show -1 until chainAcquisitionDelegateProc fills them. An empty id does nothing.
        /// </summary>
        private void LoadSelectedAccount(string id)
        {
            if (id != "")
            {
                Account = new AccountModel(AccountConn, id);
                this.TextFieldChainBalance.StringValue = "-1";

				ChainAcquisitionThread threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
				threadChainBalance.start();

				this.TextFieldTokenBalance.StringValue = "-1";
				ChainAcquisitionThread threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, accountModel.Address);
				threadTokenBalance.start();
			}
        }

        #region 查询余额线程回调
		/// <summary>
		/// Called from the query threads; all field and list work is moved to the main thread.
		/// Batch results are matched to rows by Address without stopping at the first match, so a
		/// result for an address present in rows 2 and 5 updates both. IsLast hides that batch's
		/// progress indicator.
		/// </summary>
		private void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
			NSApplication.SharedApplication.InvokeOnMainThread(delegate
			{
				switch (acquisitionType)
				{
					case ChainAcquisitionType.GasPrice:

						this.TextFieldGasPrice.StringValue = resultModel.DecimalValue.ToString();
						break;
					case ChainAcquisitionType.ChainBalance:
						this.TextFieldChainBalance.StringValue = resultModel.DecimalValue.ToString();
						break;
                    case ChainAcquisitionType.TokenBalance:
                        this.TextFieldTokenBalance.StringValue = resultModel.DecimalValue.ToString();
                        break;
                    case ChainAcquisitionType.ContractErc20Info:
                        // For contract info, DecimalValue carries the total supply and IntValue
                        // carries the decimals.
                        this.TextFieldTotalSupply.StringValue = resultModel.DecimalValue.ToString();
                        this.TextFieldUnitDecimal.StringValue = resultModel.IntValue.ToString();
                        break;
					case ChainAcquisitionType.BatchChainBalance:
						for (nuint i = 0; i < accountArray.Count; i++)
						{
							AccountModel accountModel = this.accountArray.GetItem<AccountModel>(i);
							if (accountModel.Address == resultModel.Address)
							{
								accountModel.ChainBalance = new NSDecimalNumber(resultModel.DecimalValue);
								// UpdateAccount tells observers of accountModelArray about the
								// change.
								UpdateAccount(i, accountModel);
							}
						}
						// The thread field is left set here. After a run completes, the next press
						// of the batch button aborts and clears it instead of starting a new
						// query.
						if (resultModel.IsLast)
						{
							ProgressIndicatorBatchChainBalance.StopAnimation(this);
							ProgressIndicatorBatchChainBalance.Hidden = true;
						}
						break;
					case ChainAcquisitionType.BatchTokenBalance:
						for (nuint i = 0; i < accountArray.Count; i++)
						{
							AccountModel accountModel = this.accountArray.GetItem<AccountModel>(i);
							if (accountModel.Address == resultModel.Address)
							{
								accountModel.TokenBalance = new NSDecimalNumber(resultModel.DecimalValue);
								UpdateAccount(i, accountModel);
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
        #endregion

        #region 发送交易线程回调
		/// <summary>
		/// Copies the result on the calling thread before moving to the main thread, so the queued
		/// block works on its own object. Only BatchTransfer reports are handled.
		/// </summary>
		private void batchTransferByContractDelegateProc(BatchTransferType batchTransferType, ChainResultModel resultModel)
        {
            ChainResultModel newResultModel = new ChainResultModel(resultModel);
            newResultModel.Id = resultModel.Id;
            newResultModel.TransHash = resultModel.TransHash;
            newResultModel.BidType = resultModel.BidType;
            newResultModel.DecimalValue = resultModel.DecimalValue;
            newResultModel.IsLast = resultModel.IsLast;
            newResultModel.CreateTime = resultModel.CreateTime;

            NSApplication.SharedApplication.InvokeOnMainThread(delegate
            {
                if (batchTransferType == BatchTransferType.BatchTransfer)
                {
                    // A report with BidType above 0 is added to the result list. If its State is
                    // -1, the row with the same Id also gets State -1; other states change no row.
                    if (newResultModel.BidType > 0)
                    {
                        AddChainResult(newResultModel);
                        if (newResultModel.State != 1)
                        {
                            foreach (AccountModel accountModel in accountArray)
                            {
                                if (newResultModel.Id == accountModel.Id && newResultModel.State == -1)
                                {
                                    WillChangeValue("accountModelArray");
                                    accountModel.State = newResultModel.State;
                                    DidChangeValue("accountModelArray");
                                    break;
                                }
                            }
                        }
                    }
                    else if (!newResultModel.IsLast)
                    {
                        foreach (AccountModel accountModel in accountArray)
                        {
                            if (newResultModel.Id == accountModel.Id)
                            {
                                WillChangeValue("accountModelArray");
                                accountModel.State = newResultModel.State;
                                accountModel.TokenBalance = new NSDecimalNumber(newResultModel.DecimalValue);
                                accountModel.TransHash = newResultModel.TransHash;
                                accountModel.CreateTime = newResultModel.CreateTime;
                                DidChangeValue("accountModelArray");
                                break;
                            }
                        }
                    }
                }
            });
        }
        #endregion

        #region 随机数
        /// <summary>
        /// Gives every row a random amount on a background thread, then recomputes the totals over
        /// ticked rows on the main thread. With isDecimal the amount is NextDouble*(max-min)+min
        /// rounded to 12 places: 0.5 with 1,000,000 and 100,000,000 gives 50,500,000. Otherwise
        /// Random.Next(min, max) returns an integer from min to max-1.
        /// </summary>
        private void randomAmount(double minimum, double maximum, bool isDecimal)
        {
            try
            {
                if (accountArray.Count > 0)
                {
                    // Reset here and recomputed once the background loop finishes.
                    airDropTotalAmount = new NSDecimalNumber((Decimal)0);
                    //后台线程只遍历当前账户的副本, 主线程可以同时更改列表
                    AccountModel[] accounts = accountArray.OfType<AccountModel>().ToArray();
                    Thread thread = new Thread(
                       new ThreadStart(delegate {
                           try
                               {
                                   Random rdn = new Random();
                                   foreach (AccountModel account in accounts)
                                   {
                                       double rdnDou = rdn.NextDouble();
                                       Thread.Sleep(10);

                                       double amount = 0;
                                       if (isDecimal)
                                       {
                                           amount = Math.Round(rdnDou * (maximum - minimum) + minimum, 12);
                                       }
                                       else
                                       {
                                           // Convert.ToInt32 rounds to nearest and throws
                                           // OverflowException outside the Int32 range. The catch
                                           // below then ends the loop early, and the totals are
                                           // still recomputed.
                                           amount = rdn.Next(Convert.ToInt32(minimum), Convert.ToInt32(maximum));
                                       }
                                       // Amount is set on this thread. TransferAmount, which the
                                       // totals and the transfer use, is set on the main thread
                                       // inside the key-value notifications.
                                       account.Amount = (Decimal)amount;
                                       NSApplication.SharedApplication.InvokeOnMainThread(delegate
                                       {
                                           WillChangeValue("accountModelArray");
                                           account.TransferAmount = new NSDecimalNumber(amount);
                                           DidChangeValue("accountModelArray");
                                       });
                                   }
                                   
                               }
                               catch (Exception)
                               {
                               }
                           //数量生成后在主线程按选中的账户合计, 生成期间的勾选也按新数量计入
                           NSApplication.SharedApplication.InvokeOnMainThread(delegate
                           {
                               // Runs after the loop, so it totals the new amounts together with
                               // any ticks made while they were being generated.
                               airDropTotalAmount = new NSDecimalNumber((Decimal)0);
                               airDropTotalCount = 0;
                               foreach (AccountModel account in accountArray)
                               {
                                   if (account.IsChoice)
                                   {
                                       airDropTotalAmount = airDropTotalAmount.Add(account.TransferAmount);
                                       airDropTotalCount++;
                                   }
                               }
                               this.TextFieldTotalAmount.StringValue = airDropTotalAmount.StringValue;
                               this.TextFieldTotalCount.StringValue = airDropTotalCount.ToString();
                           });

                        }));
                                
                    thread.Start();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region 更换Rpc服务器
        /// <summary>
        /// Callback from the RPC sheet. When isChange is true, it copies the new RPC name and URL
        /// into the current chain, passes both chains to ChainModel.RpcChange with Conn, and
        /// queries the gas price and the sender's native balance again through the new URL. Token
        /// balances are not queried again here.
        /// </summary>
        public void winMoreRpcDelegateProc(ChainModel chain, ChainModel curRpcChain, Boolean isChange)
        {
            if (isChange)
            {
                chainModel.RpcName = chain.RpcName;
                chainModel.RpcUrl = chain.RpcUrl;
                ChainModel.RpcChange(Conn, chainModel, chain, curRpcChain);

                //GasPrice
                ChainAcquisitionThread threadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
                threadGasPrice.start();

                //主币余额
                ChainAcquisitionThread threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
                threadChainBalance.start();
            }
        }
        #endregion

        #region 验证交易密码回调
        /// <summary>
        /// Runs when the password sheet closes. A rejected password ends it silently. Otherwise it
        /// decrypts the sender key with the user's password and shows the error message if
        /// decode.State is not 1. It then marks ticked rows and starts the transfer.
        /// </summary>
        private void passwordAffirmOkProc(Boolean isValid, AffirmOperType affirmOper)
        {
            if (!isValid)
            {
                return;
            }

            ChainResultModel decode = AESHelper.AesDecrypt(accountModel.PrivateKey,CoreFunType.userInfoEntity.Password);

            NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
            alert.AddButton("OK");

            if (decode.State != 1)
            {
                alert.MessageText = decode.ErrorMessage;
                alert.RunModal();
                return;
            }

            // The decrypted key is stored on the sender for the transfer thread to use.
            accountModel.PrivateKeyDecode = decode.StrValue;

            // The loop variable hides the accountModel field, so inside the loop it names each
            // row. Ticked rows are set to State -1 before the thread starts.
            foreach (AccountModel accountModel in accountArray)
            {
                if (accountModel.IsChoice)
                {
                    WillChangeValue("accountModelArray");
                    accountModel.State = -1;
                    DidChangeValue("accountModelArray");
                }
            }

            Boolean isHolder = false;
            Boolean isNonceZero = false;
            if (CheckBoxIsZero.State == NSCellStateValue.On)
                isNonceZero = true;


            if (CheckBoxIsHolder.State == NSCellStateValue.On)
                isHolder = true;

            // The whole accountArray is passed, not only the ticked rows.
            batchTransferByContractThread = new BatchTransferByContractThread(chainModel, contractModel, multiContract, accountModel, BatchTransferType.BatchTransfer,
                                                                                batchTransferByContractDelegate, accountArray);

            // The total is parsed back from its text, so 0.3 becomes 0.3m.
            batchTransferByContractThread.transferTotalAmount = Decimal.Parse(airDropTotalAmount.Description);
            batchTransferByContractThread.isNonceZero = isNonceZero;
            batchTransferByContractThread.isHolder = isHolder;
            batchTransferByContractThread.start();
        }
    
        #endregion

        [Export("addAccount:")]
        public void AddAccount(AccountModel account)
        {
            // Wraps the append in notifications so observers of accountModelArray see the new row.
            WillChangeValue("accountModelArray");
            accountArray.Add(account);
            DidChangeValue("accountModelArray");
        }

		[Export("addChainResult:")]
		public void AddChainResult(ChainResultModel chainResult)
		{
			WillChangeValue("chainResultModelArray");
			// Index 0 keeps the newest result first.
			chainResultArray.Insert(chainResult, 0);
			DidChangeValue("chainResultModelArray");
		}

		/// <summary>
		/// Copies chain balance, token balance and transfer amount onto the row at index inside one
		/// change notification. The index must be below accountArray.Count.
		/// </summary>
		public void UpdateAccount(nuint index, AccountModel account)
		{
			WillChangeValue("accountModelArray");

			this.accountArray.GetItem<AccountModel>(index).ChainBalance = account.ChainBalance;
			this.accountArray.GetItem<AccountModel>(index).TokenBalance = account.TokenBalance;
			this.accountArray.GetItem<AccountModel>(index).TransferAmount = account.TransferAmount;

            DidChangeValue("accountModelArray");
        }

		#region Views

		public new WinBatchAirDrop Window
		{
			// Casts the base window to the nib's WinBatchAirDrop class.
			get { return (WinBatchAirDrop)base.Window; }
		}

		public void ShowWindow()
		{
			this.Window.MakeKeyAndOrderFront(this);
		}

		#endregion

		#region Outlets

		[Outlet]
		private NSButton CheckBoxIsHolder { get; set; }

		[Outlet]
		private NSButton CheckBoxIsZero { get; set; }

		[Outlet]
		private NSButton CheckBoxRandom { get; set; }

		[Outlet]
		private NSButton CheckBoxRandomIsDecimal { get; set; }

		[Outlet]
		private NSComboBox ComboBoxAccount { get; set; }

		[Outlet]
		private NSComboBox ComboBoxChain { get; set; }

		[Outlet]
		private NSComboBox ComboBoxContract { get; set; }

		[Outlet]
		private NSProgressIndicator ProgressIndicatorAirDrop { get; set; }

		[Outlet]
		private NSProgressIndicator ProgressIndicatorBatchChainBalance { get; set; }

		[Outlet]
		private NSProgressIndicator ProgressIndicatorBatchTokenBalance { get; set; }

		[Outlet]
		private NSTableView TableViewAccount { get; set; }

		[Outlet]
		private NSTextField TextFieldAirDropAmount { get; set; }

		[Outlet]
		private NSTextField TextFieldChainBalance { get; set; }

		[Outlet]
		private NSTextField TextFieldGasPrice { get; set; }

		[Outlet]
		private NSTextField TextFieldMaxAmount { get; set; }

		[Outlet]
		private NSTextField TextFieldMinAmount { get; set; }

		[Outlet]
		private NSTextField TextFieldTokenBalance { get; set; }

		[Outlet]
		private NSTextField TextFieldTotalAmount { get; set; }

		[Outlet]
		private NSTextField TextFieldTotalCount { get; set; }

		[Outlet]
		private NSTextField TextFieldTotalSupply { get; set; }

		[Outlet]
		private NSTextField TextFieldUnitDecimal { get; set; }

		#endregion

		#region Button
		/// <summary>
		/// Checks in order: ticked count above 0, total above 0, gas price above 0 (which fails
		/// while the field still shows -1), and, when the contract symbol differs from the chain's,
		/// decimals not negative. It then stores the gas price, asks for confirmation and opens the
		/// password sheet. The transfer itself starts in passwordAffirmOkProc.
		/// </summary>
		[Action("ButtonAirDrop_Action:")]
		void ButtonAirDrop_Action(NSButton sender)
		{
			NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
			alert.AddButton("OK");
			if (airDropTotalCount <= 0)
			{
				alert.MessageText = "请选择转入的地址！";
				alert.RunModal();
				return;
			}
			if (airDropTotalAmount.DoubleValue <= 0)
			{
				alert.MessageText = "请确认转出的数量！";
				alert.RunModal();
				return;
			}

			double gasPrice = TextFieldGasPrice.DoubleValue;
			if (gasPrice <= 0)
			{
				alert.MessageText = "请确认GasPrice！";
				alert.RunModal();
				return;
			}

            if (chainModel.Symbol != contractModel.Symbol)
            {
                if (TextFieldUnitDecimal.IntValue < 0)
                {
                    alert.MessageText = "合约精度有误，请刷新后在试！";
                    alert.RunModal();
                    return;
                }
            }
            
			// Stored before confirmation, so it stays on chainModel even if the user cancels.
			chainModel.GasPrice = ((Decimal)gasPrice);
		 
			var confirmAlert = new NSAlert()
			{
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "是否批量空头？合约:" + contractModel.Symbol + "地址数量:" + airDropTotalCount.ToString() +"总量:" +airDropTotalAmount?.ToString(),
                MessageText = "提示"
			};
			confirmAlert.AddButton("取消");
			confirmAlert.AddButton("确认");
			// Buttons return First, Second in the order they were added, so Second is the second
			// button added above.
			if (confirmAlert.RunModal() != (int)NSAlertButtonReturn.Second)
			{
				return;
			}

            winPasswordAffirmController = new WinPasswordAffirmController(passwordAffirmOk,AffirmOperType.TransferFrom);
            winPasswordAffirmController.ShowWindowSheet(null, Window);

		}

		/// <summary>
		/// Acts as a toggle. With no thread held it queries native balances for the whole
		/// accountArray and shows the spinner; otherwise it aborts the held thread and hides the
		/// spinner.
		/// </summary>
		[Action("ButtonBatchChainBalance_Action:")]
		void ButtonBatchChainBalance_Action(NSButton sender)
		{
			if (acquisitionThreadBatchChainBalance == null)
			{
				acquisitionThreadBatchChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountArray);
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
        /// Same toggle for token balances. It needs a contract address and ABI, and alerts
        /// otherwise.
        /// </summary>
        [Action("ButtonBatchTokenBalance_Action:")]
        void ButtonBatchTokenBalance_Action(NSButton sender)
        {
            if (String.IsNullOrEmpty(contractModel.Address) || String.IsNullOrEmpty(contractModel.ABI))
            {
                NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Informational, MessageText = "请确认选择的是合约Token！", InformativeText = "提示" };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            if (acquisitionThreadBatchTokenBalance == null)
            {
				acquisitionThreadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, 
																				contractModel, accountArray);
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
		/// Queries the gas price and the sender's native balance again through the current RPC URL.
		/// </summary>
		[Action("ButtonChainBalanceRefresh_Action:")]
		void ButtonChainBalanceRefresh_Action(NSButton sender)
		{
			ChainAcquisitionThread threadGasPrice = new ChainAcquisitionThread(ChainAcquisitionType.GasPrice, chainModel.RpcUrl, chainAcquisitionDelegate);
			threadGasPrice.start();

			ChainAcquisitionThread threadChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.ChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountModel.Address);
			threadChainBalance.start();
		}

		/// <summary>
		/// Imports rows from the first sheet of an .xlsx workbook. Column 0 holds the name
		/// (defaulting to the chain name), column 1 the address, column 2 the private key and
		/// column 3 the remark. Every non-null row is appended to the list, whatever State it ends
		/// with.
		/// </summary>
		[Action("ButtonExcelImportAddress_Action:")]
		void ButtonExcelImportAddress_Action(NSButton sender)
		{
			NSOpenPanel panel = new NSOpenPanel();
			panel.CanChooseDirectories = false;
			panel.CanChooseFiles = true;

			// 1 is the panel's OK response.
			if (panel.RunModal() == 1)
			{
				using (FileStream fs = new FileStream(panel.Url.Path, FileMode.Open, FileAccess.Read))
				{
					XSSFWorkbook xssfWorkbook = new XSSFWorkbook(fs);
					// Sheet
					ISheet sheet = xssfWorkbook.GetSheetAt(0);

					// Reads rows 0 to LastRowNum inclusive, so a header row is imported as an
					// account as well.
					for (int i = sheet.LastRowNum, j = 0; j <= i; j++)
					{
						// Row
						IRow row = sheet.GetRow(j);
						if (row != null)
						{
							AccountModel account = new AccountModel();
							account.Name = chainModel.Name;
							ICell cell = row.GetCell(0);
							if (cell != null)
							{
								String name = cell.ToString();
								account.Name = name;
							}
							cell = row.GetCell(1);
							if (cell != null)
							{
								String address = cell.ToString();
								account.Address = address;
							}
							cell = row.GetCell(2);
							if (cell != null)
							{
								String privateKey = cell.ToString();
								if (!String.IsNullOrEmpty(privateKey))
								{
									// The key's address fills an empty address cell. When the
									// address cell is filled but differs from the key's address,
									// State becomes 80001.
									String newAddress = EthWeb3Fun.getAddressByPrivateKey(privateKey);
									if (String.IsNullOrEmpty(account.Address))
									{
										account.Address = newAddress;
									}
									else
									{
										if (account.Address != newAddress)
										{
											account.State = 80001;
										}
									}
									account.PrivateKey = privateKey;
                                    // Replaces the plain key with its encryption under the user's
                                    // password before the row is stored or listed.
                                    account.PrivateKey = AESHelper.AesEncrypt(account.PrivateKey, CoreFunType.userInfoEntity.Password);
                                }
							}
							cell = row.GetCell(3);
							if (cell != null)
							{
								String remark = cell.ToString();
								account.Remark = remark;
							}
							// Sequence counts from sheet row 0, so row 0 gets 1; it does not
							// continue after rows already in the list.
							account.Sequence = j + 1;
							account.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
							account.NetworkId = Chain.NetworkId;
							if (!EthWeb3Fun.IsValidEthAddress(account.Address))
							{
								account.State = 80002;
							}
							else
							{
								// An address that InsertedAddress finds in AccountConn gets State
								// 80000 and is not inserted again.
								if (account.InsertedAddress(AccountConn) > 0)
								{
									account.State = 80000;
								}
								else
								{
									// Only a row whose State still reads -1111 here is saved, with
									// State 1. A row given 80001 above is listed but not saved.
									if (account.State == -1111)
									{
										account.State = 1;
										account.Create(AccountConn);
									}
								}
							}
							AddAccount(account);
						}
					}

					fs.Close();
					xssfWorkbook.Close();

					if (accountArray.Count > 0)
					{
						// Selects the first row once the import has added anything.
						TableViewAccount.SelectRow(0, false);
					}
				}
			}
		}

		/// <summary>
		/// Applies amounts to every row and rebuilds the totals over ticked rows. With random on,
		/// the minimum must be below the maximum, and randomAmount does the work on a background
		/// thread. Otherwise each row gets the field value: 0.1 with 3 of 5 rows ticked gives count
		/// 3 and total 0.3.
		/// </summary>
		[Action("ButtonLoadAccount_Action:")]
		void ButtonLoadAccount_Action(NSButton sender)
		{
			NSDecimalNumber newAmount = new NSDecimalNumber(TextFieldAirDropAmount.DoubleValue);

			// Reset before branching. In the random branch the fields keep their old text until
			// randomAmount finishes.
			airDropTotalAmount = new NSDecimalNumber((Decimal)0);
			airDropTotalCount = 0;

            ///随机数
            if (CheckBoxRandom.State == NSCellStateValue.On)
            {
                double minimum = TextFieldMinAmount.DoubleValue;
                double maximum = TextFieldMaxAmount.DoubleValue;
                if (minimum >= maximum)
                {
                    NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
                    alert.AddButton("OK");
                    alert.MessageText = "随机数最小值应该小于最大值！";
                    alert.RunModal();
                    return;
                }

                Boolean isDecimal = false;
                if (CheckBoxRandomIsDecimal.State == NSCellStateValue.On)
                    isDecimal = true;

                randomAmount(minimum, maximum, isDecimal);
            }
            else
            {
                for (nuint i = 0; i < accountArray.Count; i++)
                {
                    AccountModel accountModel = this.accountArray.GetItem<AccountModel>(i);
                    accountModel.TransferAmount = newAmount;
                    if (accountModel.IsChoice)
                    {
                        airDropTotalCount++;
                        airDropTotalAmount = airDropTotalAmount.Add(newAmount);
                    }
                    UpdateAccount(i, accountModel);
                }
                this.TextFieldTotalAmount.StringValue = airDropTotalAmount.StringValue;
                this.TextFieldTotalCount.IntValue = airDropTotalCount;
            }
		}

		[Action("ButtonRpcMore_Action:")]
		void ButtonRpcMore_Action(NSObject sender)
		{
			// Opens the RPC sheet; its choice comes back through winMoreRpcDelegateProc.
			WinMoreRpcController winMoreRpcController = new WinMoreRpcController(Conn, chainModel,winMoreRpcDelegate);
			winMoreRpcController.ShowSheet(Window);
		}

        [Action("ButtonTokenBalanceRefresh_Action:")]
        void ButtonTokenBalanceRefresh_Action(NSButton sender)
        {
			// Queries supply and decimals again, and the sender's token balance only when a sender
			// address exists.
			ChainAcquisitionThread threadContractInfo = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, chainModel.RpcUrl, chainAcquisitionDelegate, 
																	contractModel);
			threadContractInfo.start();

			if (accountModel != null && !String.IsNullOrEmpty(accountModel.Address))
			{
				ChainAcquisitionThread threadTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.TokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, 
																		 contractModel, accountModel.Address);
				threadTokenBalance.start();
			}

        }
		#endregion

		#region checkBox
		/// <summary>
		/// Ticks or unticks every row. Ticking makes the totals equal to the row count and the sum
		/// of all amounts, so three rows of 0.1 give 3 and 0.3. Unticking leaves both at 0. With an
		/// empty list and ticking, the fields keep their previous text.
		/// </summary>
		[Action("CheckBoxIsAllChoice_Action:")]
		void CheckBoxIsAllChoice_Action(NSButton sender)
		{
			Boolean isSelect = sender.State == NSCellStateValue.On;

			airDropTotalCount = 0;
			airDropTotalAmount = new NSDecimalNumber((Decimal)0);
			foreach (AccountModel accountModel in accountArray)
			{
				if (isSelect)
				{
					airDropTotalCount++;
                    airDropTotalAmount = airDropTotalAmount.Add(accountModel.TransferAmount);
                    TextFieldTotalAmount.StringValue = airDropTotalAmount.StringValue;
                    TextFieldTotalCount.StringValue = airDropTotalCount.ToString();
				}
				WillChangeValue("accountModelArray");
				accountModel.IsChoice = isSelect;
				DidChangeValue("accountModelArray");
			}
			if (!isSelect)
			{
                airDropTotalAmount = new NSDecimalNumber((Decimal)0);
                TextFieldTotalAmount.StringValue = airDropTotalAmount.StringValue;
                TextFieldTotalCount.StringValue = airDropTotalCount.ToString();
			}
		}

        [Action("CheckBoxRandom_Action:")]
        void CheckBoxRandom_Action(NSButton sender)
        { 
            // Min and max are editable only while random amounts are on.
            if(sender.State == NSCellStateValue.On)
            {
                TextFieldMaxAmount.Enabled = true;
                TextFieldMinAmount.Enabled = true;
            }
            else
            {
                TextFieldMaxAmount.Enabled = false;
                TextFieldMinAmount.Enabled = false;
            }
        }

	    #endregion

		/// <summary>
		/// Row button whose AlternateTitle holds the row's address. It copies Id, Sequence and
		/// NetworkId from the first row with that address into a one-element array and runs both
		/// batch queries on it. Results are matched back by address, so every row with that address
		/// updates. These threads are not kept in the batch fields, and if no row matches the array
		/// is empty.
		/// </summary>
		[Action("TableButtonBalance_Action:")]
		void TableButtonBalance_Action(NSButton sender)
		{
			String address = sender.AlternateTitle;
			AccountModel accountModel = new AccountModel();
			accountModel.Address = address;
			NSMutableArray array = new NSMutableArray();
			foreach (AccountModel model in accountArray)
			{
				if (accountModel.Address == model.Address)
				{
					accountModel.Id = model.Id;
					accountModel.Sequence = model.Sequence;
					accountModel.NetworkId = model.NetworkId;
					array.Add(accountModel);
					break;
				}
			}
			ChainAcquisitionThread threadBatchChainBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, array);
			threadBatchChainBalance.start();

			ChainAcquisitionThread threadBatchTokenBalance = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, 
																	 contractModel, array);
			threadBatchTokenBalance.start();
		}

		/// <summary>
		/// Row button whose AlternateTitle holds the transaction hash. It opens the chain's
		/// explorer URL followed by /tx/ and the hash, or alerts when the hash or the explorer URL
		/// is empty.
		/// </summary>
		[Action("TableButtonTransHashToExplorer_Action:")]
		void TableButtonTransHashToExplorer_Action(NSButton sender)
		{
			String transHash = sender.AlternateTitle;
			NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
			alert.AddButton("OK");
			if (!String.IsNullOrEmpty(transHash))
			{
				String networkExplorer = chainModel.ChainExplorer;
				if (!String.IsNullOrEmpty(networkExplorer))
				{
					networkExplorer = networkExplorer + "/tx/" + transHash;
					System.Diagnostics.Process.Start(networkExplorer);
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
		/// Adjusts the totals for the one row found by RowForView. Ticking a 0.1 row when the
		/// totals are 2 and 0.2 gives 3 and 0.3, and unticking reverses it. This keeps the totals
		/// right only while they already match the current ticks and amounts.
		/// </summary>
		[Action("TableCheckBoxChoice_Action:")]
		void TableCheckBoxChoice_Action(NSButton sender)
		{
			if (sender.State == NSCellStateValue.On)
			{
				airDropTotalCount++;
				airDropTotalAmount = airDropTotalAmount.Add(accountArray.GetItem<AccountModel>((nuint)TableViewAccount.RowForView(sender)).TransferAmount);

			}
			else
			{
				airDropTotalCount--;
				airDropTotalAmount = airDropTotalAmount.Subtract(accountArray.GetItem<AccountModel>((nuint)TableViewAccount.RowForView(sender)).TransferAmount);

			}
			this.TextFieldTotalAmount.StringValue = airDropTotalAmount.StringValue;
			this.TextFieldTotalCount.StringValue = airDropTotalCount.ToString();
		}

		/// <summary>
		/// Disposes each connected outlet and sets it to null, so any later handler that touches an
		/// outlet finds null.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (CheckBoxIsHolder != null)
			{
				CheckBoxIsHolder.Dispose();
				CheckBoxIsHolder = null;
			}

			if (CheckBoxIsZero != null)
			{
				CheckBoxIsZero.Dispose();
				CheckBoxIsZero = null;
			}

			if (CheckBoxRandom != null)
			{
				CheckBoxRandom.Dispose();
				CheckBoxRandom = null;
			}

			if (CheckBoxRandomIsDecimal != null)
			{
				CheckBoxRandomIsDecimal.Dispose();
				CheckBoxRandomIsDecimal = null;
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

			if (ProgressIndicatorAirDrop != null)
			{
				ProgressIndicatorAirDrop.Dispose();
				ProgressIndicatorAirDrop = null;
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

			if (TextFieldAirDropAmount != null)
			{
				TextFieldAirDropAmount.Dispose();
				TextFieldAirDropAmount = null;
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

			if (TextFieldMaxAmount != null)
			{
				TextFieldMaxAmount.Dispose();
				TextFieldMaxAmount = null;
			}

			if (TextFieldMinAmount != null)
			{
				TextFieldMinAmount.Dispose();
				TextFieldMinAmount = null;
			}

			if (TextFieldTokenBalance != null)
			{
				TextFieldTokenBalance.Dispose();
				TextFieldTokenBalance = null;
			}

			if (TextFieldTotalAmount != null)
			{
				TextFieldTotalAmount.Dispose();
				TextFieldTotalAmount = null;
			}

			if (TextFieldTotalCount != null)
			{
				TextFieldTotalCount.Dispose();
				TextFieldTotalCount = null;
			}

			if (TextFieldTotalSupply != null)
			{
				TextFieldTotalSupply.Dispose();
				TextFieldTotalSupply = null;
			}

			if (TextFieldUnitDecimal != null)
			{
				TextFieldUnitDecimal.Dispose();
				TextFieldUnitDecimal = null;
			}
		}
	}
}

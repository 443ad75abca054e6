/*
 * Lets the user pick accounts for one chain. AwakeFromNib loads every stored account whose
 * networkId matches chainModel. It pre-checks the accounts whose address appears in the selection
 * passed to the constructor and counts them. The balance buttons start ChainAcquisitionThread
 * workers over the same accountArray, and their results come back through
 * chainAcquisitionDelegateProc, which writes the balances onto the matching items on the main
 * thread. accountArray is exposed to bindings under the key accountModelArray, and each change is
 * wrapped in change notifications on that key. OK hands the checked accounts to the caller's
 * delegate, and closing aborts any worker still running.
 */
using System;
using System.Data;
using System.Numerics;
using Foundation;
using AppKit;
using Nethereum.Web3;
using Mono.Data.Sqlite;
using Web3Tool.Web3Ext;
using Web3Tool.DataModel;
using Web3Tool.Sqlite;
using Web3Tool.Enum;
using Web3Tool.UIThread;

namespace Web3Tool.Win {
	public partial class WinMarketAccountController : NSWindowController {
		#region  Data
		/// <summary>
		/// 账户链余额获取状态
		/// </summary>
		ChainAcquisitionThread acquisitionThreadBatchChainBalance;

		/// <summary>
		/// Token余额获取状态
		/// </summary>
		ChainAcquisitionThread acquisitionThreadBatchTokenBalance;

		/// <summary>
		/// 代理实例化
		/// </summary>
		public delegate void WinMarketAccountDelegate(NSMutableArray accountArray);

		/// <summary>
		/// Receives the checked accounts from ButtonOk_Action, which calls it only when at least
		/// one account is checked.
		/// </summary>
		WinMarketAccountDelegate winMarketAccountDelegate;

		/// <summary>
		/// Chain实例
		/// </summary>
		ChainModel chainModel;
		/// <summary>
		/// ContractModel实例
		/// </summary>
		ContractModel contractModel;

		/// <summary>
		/// 账户列表集合
		/// </summary>
		NSMutableArray accountArray = new NSMutableArray();

		/// <summary>
		/// 已经选中账户列表集合
		/// </summary>
		NSMutableArray selectedAccountArray = new NSMutableArray();

		//真实账户数
		int accountTotalCount;

		//SQLite 数据库连接实例
		SqliteConnection AccountConn;

		//链余额，代币余额，转账，完成后的代理实例
		ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public WinMarketAccountController (IntPtr handle) : base (handle)
		{
			
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinMarketAccountController (NSCoder coder) : base (coder)
		{

		}

		// Call to load from the XIB/NIB file
		public WinMarketAccountController (ChainModel chain, ContractModel contract, NSMutableArray accountArr,WinMarketAccountDelegate winMarketAccountDelegate)
			: base ("WinMarketAccount")
		{
			// chainModel must be set here before AwakeFromNib runs, because AwakeFromNib reads its
			// NetworkId and the balance buttons read its RpcUrl; the other two constructors leave
			// it null.
			this.chainModel = chain;
			this.contractModel = contract;
			this.winMarketAccountDelegate = winMarketAccountDelegate;
			// Replaces the field's empty default array; its entries are only read, to mark which
			// loaded accounts start out checked.
			this.selectedAccountArray = accountArr;
		}

		// Shared initialization code
		public override void AwakeFromNib () {
			base.AwakeFromNib ();

			// Both worker kinds share this one delegate instance, so the callback switches on the
			// acquisition type to tell chain results from token results.
			chainAcquisitionDelegate = new ChainAcquisitionThread.ChainAcquisitionDelegate (chainAcquisitionDelegateProc);

			AccountConn = SqliteConnLoad.GetDatabaseConnection (DbFileType.Account);

			//打开账户数据库文件并保存到 集合
			string sqlText = "select * from Account where networkId='" + chainModel.NetworkId + "'";
			// Only rows for the current network come back; an empty result leaves the list empty
			// and the selected count at zero.
			DataSet ds = SqliteHelper.ExecuteDataSet (AccountConn, sqlText, null);
			if (ds.Tables [0].Rows.Count > 0) {
				foreach (DataRow row in ds.Tables [0].Rows) {
					AccountModel account = new AccountModel ();
					account.Id = row["Id"].ToString();
					account.Address = row["Address"].ToString();
					account.Name = (row["Name"]).ToString();
					account.PrivateKey = (row["PrivateKey"]).ToString();

					// Sequence is the 1-based position in the list at the time of adding; for
					// example, the third row loaded gets 3.
					account.Sequence = (int)accountArray.Count + 1;

					////选中最近已打开的账户
					foreach (AccountModel accountModel in selectedAccountArray) {
						// The break stops at the first match, so an account is counted once even
						// if the incoming selection holds its address more than once.
						if (EthWeb3Fun.IsTheSameAddress (account.Address, accountModel.Address)) {
							WillChangeValue ("accountModelArray");
							account.IsChoice = true;
							DidChangeValue ("accountModelArray");
							accountTotalCount ++;
							break;
						}
					}

					//添加账户
					AddAccount (account);
				}
			}

			//更新已选中账户总数
			TextFieldTotalCount.IntValue = accountTotalCount;

			// Fullscreen is turned off and the level is set one above pop-up menu level, so the
			// window stays above ordinary windows.
			Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;
			Window.Level = NSWindowLevel.PopUpMenu + 1;

			//隐藏进度显示
			ProgressIndicatorBatchChainBalance.Hidden = true;
			ProgressIndicatorBatchTokenBalance.Hidden = true;
		}

		void chainAcquisitionDelegateProc (ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
		{
			// Results arrive from worker threads, so list and indicator changes are marshalled
			// onto the main thread, where the KVO-bound views are updated.
			NSApplication.SharedApplication.InvokeOnMainThread (delegate {
				switch (acquisitionType) {
				case ChainAcquisitionType.BatchChainBalance:
					// Matches by plain string equality on Address and updates every matching row,
					// not just the first one.
					for (nuint t = 0; t < accountArray.Count; t++) {
						AccountModel account = accountArray.GetItem<AccountModel>(t);
						if(account.Address == resultModel.Address)
						{
							account.ChainBalance = new NSDecimalNumber(resultModel.DecimalValue);
							UpdateAccount(t, account);
						}
					}

					// IsLast marks the final result of a run; clearing the field lets the next
					// button click start a fresh worker instead of aborting one.
					if (resultModel.IsLast) {
						ProgressIndicatorBatchChainBalance.StopAnimation (this);
						ProgressIndicatorBatchChainBalance.Hidden = true;
						acquisitionThreadBatchChainBalance = null;
					}
					break;
				case ChainAcquisitionType.BatchTokenBalance:
					for (nuint t = 0; t < accountArray.Count; t++) {
						AccountModel account = accountArray.GetItem<AccountModel>(t);
						if(account.Address == resultModel.Address)
						{
							account.TokenBalance = new NSDecimalNumber(resultModel.DecimalValue);
							UpdateAccount(t, account);
						}
					}

					if (resultModel.IsLast) {
						ProgressIndicatorBatchTokenBalance.StopAnimation (this);
						ProgressIndicatorBatchTokenBalance.Hidden = true;
						acquisitionThreadBatchTokenBalance = null;
					}
					break;
				default:
					break;
				}
			});
		}

		/// <summary>
		/// This is the KVO key the views bind to; every change to the array or its items is
		/// bracketed by WillChangeValue and DidChangeValue on this key.
		/// </summary>
		[Export ("accountModelArray")]
		public NSArray AccountArray {
			get { return accountArray; }
		}
		[Export ("addAccount:")]
		public void AddAccount (AccountModel account)
		{
			WillChangeValue ("accountModelArray");
			accountArray.Add (account);
			DidChangeValue ("accountModelArray");
		}
		/// <summary>
		/// Copies the two balances and the transfer amount onto the stored item at index. When
		/// account is that same item, as in the callback, the copy changes nothing and the purpose
		/// is the change notification.
		/// </summary>
		public void UpdateAccount (nuint index, AccountModel account)
		{
			WillChangeValue ("accountModelArray");
			accountArray.GetItem<AccountModel> (index).ChainBalance = account.ChainBalance;
			accountArray.GetItem<AccountModel> (index).TokenBalance = account.TokenBalance;
			accountArray.GetItem<AccountModel> (index).TransferAmount= account.TransferAmount;
			DidChangeValue ("accountModelArray");
		}
		#endregion

		//strongly typed window accessor
		public new WinMarketAccount Window {
			get { return (WinMarketAccount)base.Window; }
		}
			
		/// <summary>
		/// 模态显示窗体
		/// </summary>
		public void ShowWindowModal()
		{
			NSApplication.SharedApplication.RunModalForWindow(Window);
		}

		/// <summary>
		/// 以表单方式显示窗体
		/// </summary>
		public void ShowSheet(NSWindow inWindow)
		{
			NSApplication.SharedApplication.BeginSheet(this.Window,inWindow);
		}

		/// <summary>
		/// 显示窗体
		/// </summary>
		public void ShowWindow()
		{
			this.ShowWindow (this);
		}

		/// <summary>
		/// 关闭窗体
		/// </summary>
		public void CloseSheet()
		{
			// Ends the sheet, hides the window and stops any modal session before closing, so it
			// works whether ShowSheet or ShowWindowModal opened the window.
			NSApplication.SharedApplication.EndSheet (this.Window);
			Window.OrderOut (this);
			NSApplication.SharedApplication.StopModal ();
			Window.Close ();
		}

		/// <summary>
		/// 关闭窗体
		/// </summary>
		public void CloseWindow()
		{
			//停止链余额扫描线程
			if (acquisitionThreadBatchChainBalance != null) {
				// Running workers are aborted first, so no further results are posted to this
				// controller after it closes.
				acquisitionThreadBatchChainBalance.thread.Abort ();
			}
			//停止Token余额扫描线程
			if (acquisitionThreadBatchTokenBalance != null) {
				acquisitionThreadBatchTokenBalance.thread.Abort ();
			}

			this.Close ();
		}

		//批量获取链余额
		[Export("ButtonBatchChainBalance_Action:")]
		void ButtonBatchChainBalance_Action(NSButton sender){
			// The button toggles. With no worker it starts one over the current accountArray and
			// shows the spinner; with one running it aborts it and hides the spinner.
			if (acquisitionThreadBatchChainBalance == null) {
				acquisitionThreadBatchChainBalance = new ChainAcquisitionThread (ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl,
				                                                                 chainAcquisitionDelegate,accountArray);
				acquisitionThreadBatchChainBalance.start ();

				ProgressIndicatorBatchChainBalance.Hidden = false;
				ProgressIndicatorBatchChainBalance.StartAnimation (this);
			} else {
				//停止线程工作
				acquisitionThreadBatchChainBalance.thread.Abort ();
				acquisitionThreadBatchChainBalance = null;

				ProgressIndicatorBatchChainBalance.Hidden = true;
				ProgressIndicatorBatchChainBalance.StopAnimation (this);
			}
		}

		/// <summary>
		/// 批量获取Token余额
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("ButtonBatchTokenBalance_Action:")]
		void ButtonBatchTokenBalance_Action(NSButton sender){
			// Token balances need both the contract address and the ABI; if either is null or
			// empty, only an alert is shown and no worker starts.
			if (String.IsNullOrEmpty (contractModel.Address) || String.IsNullOrEmpty (contractModel.ABI)) {
				var msgbox = new NSAlert () {
					AlertStyle = NSAlertStyle.Informational,
					MessageText = "请确认选择的是合约Token！",
					InformativeText = "提示",
				};
				msgbox.AddButton ("OK");
				msgbox.RunModal ();
			} else {
				if (acquisitionThreadBatchTokenBalance == null) {
					acquisitionThreadBatchTokenBalance = new ChainAcquisitionThread (ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl,
					                                                              chainAcquisitionDelegate,contractModel,accountArray);
					acquisitionThreadBatchTokenBalance.start ();

					ProgressIndicatorBatchTokenBalance.Hidden = false;
					ProgressIndicatorBatchTokenBalance.StartAnimation (this);
				} else {
					//停止线程工作
					acquisitionThreadBatchTokenBalance.thread.Abort ();
					acquisitionThreadBatchTokenBalance = null;

					ProgressIndicatorBatchTokenBalance.Hidden = true;
					ProgressIndicatorBatchTokenBalance.StopAnimation (this);
				}
			}
		}


		/// <summary>
		/// 关闭窗体
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("ButtonCancel_Action:")]
		void ButtonCancel_Action(NSButton sender){
			CloseWindow ();
		}

		/// <summary>
		/// 确认获取账户列表
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("ButtonOk_Action:")]
		void ButtonOk_Action(NSButton sender){
			NSMutableArray resultArr = new NSMutableArray ();

			// Only checked accounts are returned. The delegate is skipped when none are checked,
			// but the window closes either way.
			foreach (AccountModel accountModel in accountArray) {  
				if (accountModel.IsChoice) {
					resultArr.Add (accountModel);
				}
			}  
			if (resultArr.Count > 0) {
				winMarketAccountDelegate (resultArr);
			}
			CloseWindow ();
		}

		/// <summary>
		/// 是否都选中
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("CheckBoxIsAllChoice_Action:")]
		void CheckBoxIsAllChoice_Action(NSButton sender){
			// Sets every account to the box's state and rebuilds the count from zero: turning it
			// on with 5 accounts ends at 5, and turning it off ends at 0.
			bool state = (sender.State == NSCellStateValue.On);
			accountTotalCount = 0;
			foreach (AccountModel accountModel in accountArray) {   
				if (state) {
					accountTotalCount ++;
					TextFieldTotalCount.StringValue = accountTotalCount.ToString ();
				}
				WillChangeValue ("accountModelArray");
				accountModel.IsChoice = state;
				DidChangeValue ("accountModelArray"); 
			}  
			if (state == false) {
				TextFieldTotalCount.StringValue = accountTotalCount.ToString ();
			}
		}

		/// <summary>
		/// Tables the check box choice action.
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("TableCheckBoxChoice_Action:")]
		void TableCheckBoxChoice_Action(NSButton sender){
			// Each row checkbox adjusts the count by one instead of recounting, so it relies on
			// accountTotalCount matching the number of checked rows.
			if (sender.State == NSCellStateValue.On) { 
				accountTotalCount ++;
			} else {
				accountTotalCount --;
			}
			TextFieldTotalCount.StringValue = accountTotalCount.ToString ();
		}
	}
}

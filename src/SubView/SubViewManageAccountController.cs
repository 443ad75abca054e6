/*
 * Lists the accounts stored for the chosen blockchain network in a bound table, lets the user pick
 * a chain and a token contract, and runs balance lookups, deletes, edits, copies and an Excel
 * export of the chosen accounts. Chains and contracts come from Conn, while accounts are read from
 * and written to a separate account database through AccountConn. The table binds to
 * accountModelArray, so changes to accountArray are wrapped in WillChangeValue/DidChangeValue. The
 * password dialog, the edit dialog and the background balance thread report back through delegates
 * created in AwakeFromNib, and several handlers share the accountModel field set by the last table
 * button click.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Web3Tool.Enum;
using Web3Tool.FunClass;
using Web3Tool.Sqlite;
using Web3Tool.Transformer;
using Web3Tool.UIThread;
using Web3Tool.Win;

namespace Web3Tool.SubView
{
	/// <summary>
	/// 账户管理界面
	/// </summary>
	public partial class SubViewManageAccountController : NSViewController
	{
		/// <summary>
		/// Holds the Chain and Contract tables; only the constructor that takes a connection
		/// assigns it.
		/// </summary>
		SqliteConnection Conn;
		/// <summary>
		/// Obtained in AwakeFromNib; LoadSelectedChain opens and closes it around each query, and
		/// the model Update/Delete calls receive it.
		/// </summary>
		SqliteConnection AccountConn;

		/// <summary>
		/// The selected chain. Its NetworkId filters both contracts and accounts, and its RpcUrl
		/// goes to the balance threads.
		/// </summary>
		ChainModel chainModel;
		/// <summary>
		/// Starts as an empty model, so ButtonTokenBalance_Action can test Address and ABI before
		/// any contract is chosen.
		/// </summary>
		ContractModel contractModel = new ContractModel();

		/// <summary>
		/// Account targeted by the last table row button; passwordAffirmOkProc reads it when
		/// showing a private key.
		/// </summary>
		AccountModel accountModel;

		DecimalToStringTransformer decimalToStringTransformer;

		NSMutableArray chainArray = new NSMutableArray();
		/// <summary>
		/// Backing store for the accountModelArray binding, holding AccountModel items in load
		/// order.
		/// </summary>
		NSMutableArray accountArray = new NSMutableArray();

		ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;
		WinUpdateAccountController.UpdateAccountDelegate updateAccountDelegate;

		WinPasswordAffirmController.PasswordAffirmOk passwordAffirmOk;
		WinPasswordAffirmController winPasswordAffirm;

		#region Constructors

		// Called when created from unmanaged code
		public SubViewManageAccountController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SubViewManageAccountController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public SubViewManageAccountController () : base ("SubViewManageAccount", NSBundle.MainBundle)
		{
			Initialize ();
		}

		public SubViewManageAccountController(SqliteConnection conn) : base("SubViewManageAccount", NSBundle.MainBundle)
		{
			Conn = conn;

			decimalToStringTransformer = new DecimalToStringTransformer();
			// Registered in the constructor, before the nib is loaded, so bindings that name
			// DecimalToStringTransformer can resolve it.
			NSValueTransformer.SetValueTransformer(decimalToStringTransformer, "DecimalToStringTransformer");

			Initialize();
		}
		// Shared initialization code
		void Initialize () {
		}

		#endregion

		//strongly typed view accessor
		public new SubViewManageAccount View {
			get {
				// Casts the base view to the nib's custom view class.
				return (SubViewManageAccount)base.View;
			}
		}

		#region 数据绑定属性定义

		/// <summary>
		/// Exported for Cocoa bindings; the setter raises change notifications around the
		/// assignment so bound controls refresh.
		/// </summary>
		[Export("Chain")]
		public ChainModel Chain
		{
			get { return chainModel; }
			set
			{
				this.WillChangeValue("Chain");
				chainModel = value;
				this.DidChangeValue("Chain");
			}
		}

		public ContractModel Contract
		{
			get { return contractModel; }
			set
			{
				this.WillChangeValue("Contract");
				contractModel = value;
				this.DidChangeValue("Contract");
			}
		}

		/// <summary>
		/// account 数据绑定
		/// </summary>
		/// <value>The account model array.</value>
		[Export("accountModelArray")]
		public NSArray AccountArray
		{
			// Returns the mutable array itself, so bound controllers see later in-place edits once
			// change notifications fire.
			get
			{
				return accountArray;
			}
		}

		/// <summary>
		/// Decimals to string transformer.
		/// </summary>
		/// <value>The decimal to string trans.</value>
		[Export("DecimalToStringTransformer")]
		public DecimalToStringTransformer DecimalToStringTrans
		{
			get { return decimalToStringTransformer; }
		}

		/// <summary>
		/// Adds the account.
		/// </summary>
		/// <param name="account">Account.</param>
		[Export("addAccount:")]
		public void AddAccount(AccountModel account)
		{
			// The notifications around Add make the bound table reload; adding to accountArray
			// directly would leave the table stale.
			this.WillChangeValue("accountModelArray");
			accountArray.Add(account);
			this.DidChangeValue("accountModelArray");
		}

		/// <summary>
		/// Updates the account.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="account">Account.</param>
		public void UpdateAccount(nuint index, AccountModel account)
		{
			this.WillChangeValue("accountModelArray");
			// index addresses accountArray directly, and only the two balance fields are copied.
			// When account is the very object at that index, as the balance callback passes, the
			// copy changes nothing and the notifications just refresh the table.
			accountArray.GetItem<AccountModel>(index).ChainBalance = account.ChainBalance;
			accountArray.GetItem<AccountModel>(index).TokenBalance = account.TokenBalance;
			this.DidChangeValue("accountModelArray");
		}

		/// <summary>
		/// Updates the account.
		/// </summary>
		/// <param name="account">Account.</param>
		[Export("updateAccount:")]
		public void UpdateAccount(AccountModel account)
		{
			// Linear search by Id. Only the first match gets the new Name and Remark; its balances
			// and key are left alone.
			for (var i = (nuint)0; i < accountArray.Count; i++)
			{
				if (accountArray.GetItem<AccountModel>(i).Id == account.Id)
				{
					this.WillChangeValue("accountModelArray");
					accountArray.GetItem<AccountModel>(i).Name = account.Name;
					accountArray.GetItem<AccountModel>(i).Remark = account.Remark;
					this.DidChangeValue("accountModelArray");
					break;
				}
			}
		}

		/// <summary>
		/// Deletes the account.
		/// </summary>
		/// <param name="account">Account.</param>
		[Export("deleteAccount:")]
		public void DeleteAccount(AccountModel account)
		{
			var row = (nuint)0;
			// Finds the index of the first row whose Id matches account.Id.
			for (var i = (nuint)0; i < accountArray.Count; i++)
			{
				if (accountArray.GetItem<AccountModel>(i).Id == account.Id)
				{
					row = i;
					break;
				}
			}

			this.WillChangeValue("accountModelArray");
			// Removal is by index, so later rows shift down by one.
			accountArray.RemoveObject((nint)row);
			this.DidChangeValue("accountModelArray");
		}

		//下拉列表框数据源
		public ComboBoxDataSource DataSource
		{
			// Because of the as cast, this is null if the combo box holds another kind of data
			// source.
			get { return ComboBoxChain.DataSource as ComboBoxDataSource; }
		}

		public ComboBoxDataSource ContractDataSource
		{
			get { return ComboBoxContract.DataSource as ComboBoxDataSource; }
		}

		#endregion

		/// <summary>
		/// 窗体初始化
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// 初始状态
			ProgressIndicatorBalance.Hidden = true;

			//更新账户委托声明
			updateAccountDelegate = new WinUpdateAccountController.UpdateAccountDelegate(updateAccountDelegateProc);

			//密码确认委托声明
			passwordAffirmOk = new WinPasswordAffirmController.PasswordAffirmOk(passwordAffirmOkProc);

			//区块链接口响应委托声明
			chainAcquisitionDelegate = new ChainAcquisitionThread.ChainAcquisitionDelegate(chainAcquisitionDelegateProc);


			#region 链选择下拉框
			// Chain list built from the Chain table's Name column; IDForValue and IDForIndex map
			// names and positions back to chain ids.
			ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");

			AccountConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);

			ComboBoxChain.Changed += (sender, e) =>
			{
				// Typed text is resolved by its string value and list picks by their index; both
				// paths reload through LoadSelectedChain.
				var chainId = DataSource.IDForValue(ComboBoxChain.StringValue);

				LoadSelectedChain(chainId);
			};

			ComboBoxChain.SelectionChanged += (sender, e) =>
			{
				var chainId = DataSource.IDForIndex(ComboBoxChain.SelectedIndex);

				LoadSelectedChain(chainId);
			};

			ComboBoxContract.Changed += (sender, e) =>
			{
				var contractId = ContractDataSource.IDForValue(ComboBoxContract.StringValue);

				LoadSelectedContract(contractId);
			};

			ComboBoxContract.SelectionChanged += (sender, e) =>
			{
				var contractId = ContractDataSource.IDForIndex(ComboBoxContract.SelectedIndex);

				LoadSelectedContract(contractId);
			};

			// Selects the first chain at startup. LoadSelectedChain then rebuilds Chain from the
			// same id.
			ComboBoxChain.StringValue = DataSource.ValueForIndex(0);
			Chain = new ChainModel(Conn, DataSource.IDForIndex(0));

			LoadSelectedChain(Chain.Id);
			#endregion
		}

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();

			// Gives the account table keyboard focus once the view has a window.
			View.Window.MakeFirstResponder(TableViewAccount);
		}

		/// <summary>
		/// 加载链下相关的账户列表
		/// </summary>
		/// <param name="id"></param>
		private void LoadSelectedChain(string id)
		{
			// Clears the old rows first so that switching chains never mixes accounts from two
			// networks; when the array is already empty, no reload notification is sent.
			if (accountArray.Count > 0)
			{
				this.WillChangeValue("accountModelArray");
				accountArray.RemoveAllObjects();
				this.DidChangeValue("accountModelArray");
			}

			// An empty id leaves the table empty and keeps the previous Chain and contract list.
			if (id != "")
			{
				Chain = new ChainModel(Conn, id);

				// The contract list is rebuilt for the chain's NetworkId, then its first entry is
				// shown and loaded.
				ComboBoxContract.DataSource = new ComboBoxDataSource(Conn, "Contract", "Id", "Name", "NetworkId", Chain.NetworkId.ToString());

				ComboBoxContract.StringValue = ContractDataSource.ValueForIndex(0);
				LoadSelectedContract(ContractDataSource.IDForIndex(0));

				// Opened only for this query and closed once the reader and command are disposed.
				AccountConn.Open();

				using (var cmd = AccountConn.CreateCommand())
				{
					cmd.CommandText = "SELECT * FROM [Account] WHERE NETWORKID = @COL1";
					// Reads chainModel, which the Chain setter above just assigned.
					cmd.Parameters.AddWithValue("@COL1", chainModel.NetworkId);

					using (SqliteDataReader reader = cmd.ExecuteReader())
					{
						// Sequence restarts at 1 on every load: three rows get 1, 2 and 3 in
						// reader order. Later deletes do not renumber.
						int i = 1;
						while (reader.Read())
						{
							AccountModel _model = new AccountModel(
								reader["Id"].ToString(),
								reader["Name"].ToString(),
								reader["Address"].ToString(),
								reader["PrivateKey"].ToString(),
								reader["Remark"].ToString(),
								reader["CreateTime"].ToString());
							_model.Sequence = i;
							i++;

							// Each row raises its own change notification through AddAccount.
							AddAccount(_model);
						}

						reader.Close();
					}
				}

				AccountConn.Close();

				// Selects row 0, replacing any existing selection because the extend flag is
				// false.
				NSIndexSet NormalRow = NSIndexSet.FromIndex(0);
				TableViewAccount.SelectRows(NormalRow, false);
			}
		}

		//合约选择更换
		private void LoadSelectedContract(string id)
		{
			// An empty id leaves Contract as it was.
			if (id != "")
			{
				Contract = new ContractModel(Conn, id);
			}
		}

		/// <summary>
		/// 返回前端余额代理函数
		/// </summary>
		/// <param name="resultModel"></param>
		private void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
		{
			//修改UI控件必须代理到主线程中执行
			NSApplication.SharedApplication.InvokeOnMainThread(delegate
			{
				// Updates every row with the result's address, so duplicate addresses all receive
				// the value.
				for (var i = (nuint)0; i < accountArray.Count; i++)
				{
					var _Model = accountArray.GetItem<AccountModel>(i);

					if (_Model.Address == resultModel.Address)
					{
						// The acquisition type picks the balance column; any other type only
						// refreshes the row.
						switch (acquisitionType)
						{
							case ChainAcquisitionType.BatchChainBalance:
								_Model.ChainBalance = new NSDecimalNumber(resultModel.DecimalValue);
								break;

							case ChainAcquisitionType.BatchTokenBalance:
								_Model.TokenBalance = new NSDecimalNumber(resultModel.DecimalValue);
								break;
						}

						UpdateAccount(i, _Model);
					}
				}

				// Only a result flagged IsLast stops and hides the spinner started by the balance
				// buttons.
				if (resultModel.IsLast)
				{
					ProgressIndicatorBalance.StopAnimation(this);
					ProgressIndicatorBalance.Hidden = true;
				}
			});
		}

		/// <summary>
		/// 密码验证成功的回调处理
		/// </summary>
		/// <param name="isValid"></param>
		/// <param name="affirmOper"></param>
		private void passwordAffirmOkProc(bool isValid, AffirmOperType affirmOper)
		{
			// A failed or cancelled confirmation ends here with no action.
			if (!isValid)
			{
				return;
			}

			switch (affirmOper)
			{
				case AffirmOperType.ViewPrivateKey:
					// Stored keys are AES-encrypted with the logged-in user's password. The
					// decrypted StrValue replaces the key on accountModel before the sheet shows
					// it.
					var decodeModel = AESHelper.AesDecrypt(accountModel.PrivateKey, CoreFunType.userInfoEntity.Password);
					accountModel.PrivateKey = decodeModel.StrValue;

					WinViewPrivateKeyController winViewPrivateKey = new WinViewPrivateKeyController();
					winViewPrivateKey.ShowWindowSheet(accountModel, View.Window);

					break;

				case AffirmOperType.ExcelExport:
					
					// The user's first Documents directory becomes the save panel's starting
					// folder.
					string path = NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true)[0];
					NSSavePanel sp = NSSavePanel.SavePanel;
					sp.DirectoryUrl = NSUrl.FromFilename(path);
					sp.NameFieldStringValue = "filename";
					sp.AllowedFileTypes = new string[] { "xlsx" };

					// RunModal returns 1 when OK is pressed; any other result skips the export.
					if (sp.RunModal() == 1) // 用户点了OK按钮
					{
						string FilePath = sp.Url.Path;

						//xlsx 
						XSSFWorkbook workbook = new XSSFWorkbook();
						ISheet sheet = workbook.CreateSheet("Sheet1");

						// index counts written rows, so chosen accounts fill consecutive rows from
						// 0 with no header. For example, choosing table rows 2 and 5 writes sheet
						// rows 0 and 1.
						int index = 0;
						for (var i = (nuint)0; i < accountArray.Count; i++)
						{
							AccountModel _Model = accountArray.GetItem<AccountModel>(i);

							if (_Model.IsChoice)
							{
								// Columns are name, address, decrypted key and remark.
								IRow row = sheet.CreateRow(index);

								row.CreateCell(0).SetCellValue(_Model.Name);
								row.CreateCell(1).SetCellValue(_Model.Address);

								var decodeModel1 = AESHelper.AesDecrypt(_Model.PrivateKey, CoreFunType.userInfoEntity.Password);

								row.CreateCell(2).SetCellValue(decodeModel1.StrValue);
								row.CreateCell(3).SetCellValue(_Model.Remark);

								index++;
							}
						}

						//save
						using (FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
						{
							// FileMode.Create replaces any existing file at the chosen path.
							workbook.Write(stream);
						}
						// Closed only after the stream has been disposed.
						workbook.Close();
					}

					break;
			}
		}

		/// <summary>
		/// 更改账户信息代理函数
		/// </summary>
		/// <param name="account"></param>
		private void updateAccountDelegateProc(AccountModel account)
		{
			//更新数据库
			account.Update(AccountConn);

			//更新前端
			UpdateAccount(account);
		}

		/// <summary>
		/// Excel导出
		/// </summary>
		private void ExcelExport()
		{
		}

		/// <summary>
		/// Button批量删除事件
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void ButtonBatchDelete_Action(NSButton sender)
		{
			//检查哪些被选择
			var selectModel = new NSMutableArray();
			// Chosen rows are collected first because DeleteAccount removes items from
			// accountArray, which would shift indexes during this scan.
			for (var i = (nuint)0; i < accountArray.Count; i++)
			{
				AccountModel _Model = accountArray.GetItem<AccountModel>(i);

				if (_Model.IsChoice)
				{
					selectModel.Add(_Model);
				}
			}

			if (selectModel.Count <= 0)
			{
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					InformativeText = "请选择要批量删除的地址!",
					MessageText = "提示"
				};
				alert.AddButton("确认");
				alert.RunModal();
				return;
			}
			else
			{
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					InformativeText = "您确定要批量删除吗？",
					MessageText = "提示"
				};
				alert.AddButton("取消");
				alert.AddButton("确认");
				var returnValue = alert.RunModal();

				// Buttons are numbered in the order they were added, so Second is the confirm
				// button added after cancel.
				if (returnValue == (int)NSAlertButtonReturn.Second)
				{
					//执行删除操作
					foreach (AccountModel _model in selectModel)
					{
						// A row leaves the table only when the database delete reports at least
						// one affected row; failed deletions stay visible.
						if (_model.Delete(AccountConn) > 0)
						{
							DeleteAccount(_model);
						}
					}
				}
			}
		}

		/// <summary>
		/// Button批量余额查询事件
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void ButtonChainBalance_Action(NSButton sender)
		{
			// The thread gets the chain's RPC URL and accountArray itself; results come back per
			// address through chainAcquisitionDelegate.
			ChainAcquisitionThread Thread = new ChainAcquisitionThread(ChainAcquisitionType.BatchChainBalance, chainModel.RpcUrl, chainAcquisitionDelegate, accountArray);
			Thread.start();

			ProgressIndicatorBalance.Hidden = false;
			// The spinner runs until a result flagged IsLast arrives.
			ProgressIndicatorBalance.StartAnimation(this);
		}

		/// <summary>
		/// Button私钥Excel导出
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void ButtonExport_Action(NSButton sender)
		{
			bool isExist = false;

			// Stops at the first chosen row, since one is enough to allow the export.
			for (var i = (nuint)0; i < accountArray.Count; i++)
			{
				if (accountArray.GetItem<AccountModel>(i).IsChoice)
				{
					isExist = true;
					break;
				}
			}

			if (!isExist)
			{
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Informational,
					MessageText = "请选择要导出的地址！",
					InformativeText = "提示"
				};
				alert.AddButton("OK");
				alert.RunModal();

				return;
			}

			//弹出输入密码框
			winPasswordAffirm = new WinPasswordAffirmController(passwordAffirmOk, AffirmOperType.ExcelExport);
			// Confirmation arrives in passwordAffirmOkProc with ExcelExport, which asks for a path
			// and writes the file.
			winPasswordAffirm.ShowWindowSheet(null, View.Window);//sheet窗口显示模式
		}

		/// <summary>
		/// Button批量Token余额查询事件
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void ButtonTokenBalance_Action(NSButton sender)
		{
			// Both Address and ABI must be present; the empty model from the field initializer
			// fails this check.
			if (String.IsNullOrEmpty(contractModel.Address) || String.IsNullOrEmpty(contractModel.ABI))
			{
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Informational,
					MessageText = "请确认选择的是合约Token！",
					InformativeText = "提示"
				};
				alert.AddButton("OK");
				alert.RunModal();

				return;
			}

			// Same flow as the chain balance query, but the contract is passed so token balances
			// are read.
			ChainAcquisitionThread Thread = new ChainAcquisitionThread(ChainAcquisitionType.BatchTokenBalance, chainModel.RpcUrl, chainAcquisitionDelegate, contractModel, accountArray);
			Thread.start();

			ProgressIndicatorBalance.Hidden = false;
			ProgressIndicatorBalance.StartAnimation(this);
		}

		/// <summary>
		/// TableViewAccount中Button点击地址复制事件
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void TableButtonCopyAddress_Action(NSButton sender)
		{
			//复制账户地址
			var accountId = sender.AlternateTitle.ToString();
			// The button's AlternateTitle carries the account Id, and the account is reloaded from
			// the database rather than taken from the table row.
			accountModel = new AccountModel(AccountConn, accountId);

			var pboard = NSPasteboard.GeneralPasteboard;
			pboard.ClearContents();
			// The pasteboard is cleared first, so only the address string is offered.
			INSPasteboardWriting[] objs = { new NSString(accountModel.Address) };
			pboard.WriteObjects(objs);
		}

		/// <summary>
		/// TableViewAccount中Button点击复制私钥
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void TableButtonCopyPrivateKey_Action(NSButton sender)
		{
			var accountId = sender.AlternateTitle.ToString();
			// accountModel stays set so that passwordAffirmOkProc can decrypt this account's key
			// after confirmation.
			accountModel = new AccountModel(AccountConn, accountId);

			//检测操作权限：弹出输入密码框
			WinPasswordAffirmController weinPasswordAffirm = new WinPasswordAffirmController(passwordAffirmOk, AffirmOperType.ViewPrivateKey);
			weinPasswordAffirm.ShowWindowSheet(null, View.Window);//sheet窗口显示模式
		}

		/// <summary>
		/// TableViewAccount中Button点击删除事件
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void TableButtonDelete_Action(NSButton sender)
		{
			var accountId = sender.AlternateTitle.ToString();
			accountModel = new AccountModel(AccountConn, accountId);

			NSAlert alert = new NSAlert()
			{
				AlertStyle = NSAlertStyle.Warning,
				InformativeText = "您确定要删除吗？" + accountModel.Name,
				MessageText = "提示"
			};
			alert.AddButton("取消");
			alert.AddButton("确认");
			var returnValue = alert.RunModal();

			//执行删除操作
			if (returnValue == (int)NSAlertButtonReturn.Second)
			{
				// The row is removed from the table only when the database delete affected at
				// least one row.
				if (accountModel.Delete(AccountConn) > 0)
				{
					DeleteAccount(accountModel);
				}
			}
		}

		/// <summary>
		/// TableViewAccount中Button点击账户详情表
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void TableButtonUpdate_Action(NSButton sender)
		{
			var accountId = sender.AlternateTitle.ToString();
			accountModel = new AccountModel(AccountConn, accountId);

			// Edits return through updateAccountDelegateProc, which saves them via AccountConn and
			// refreshes Name and Remark in the table.
			WinUpdateAccountController winUpdateAccount = new WinUpdateAccountController(updateAccountDelegate);
			winUpdateAccount.ShowWindowSheet(accountModel, View.Window);//sheet窗口显示模式
		}
	}
}

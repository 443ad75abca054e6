/*
 * Lets the user pick a chain and import accounts into the account database, either one at a time
 * from text fields or in bulk from the first sheet of an .xlsx workbook. The chain combo box reads
 * the Chain table through Conn, and the selected ChainModel supplies the NetworkId stamped on each
 * imported account. Both import paths first open a login sheet, and only when its callback reports
 * success are private keys encrypted with the logged-in user's password, written through
 * AccountConn and appended to accountArray. The accountModel field carries a pending single import
 * across that sheet, and later holds the account loaded for viewing its private key.
 */
using System;
using Mono.Data.Sqlite;
using AppKit;
using Web3Tool.Enum;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Foundation;
using System.Linq;
using CoreGraphics;
using Nethereum.Web3.Accounts;
using NPOI.SS.UserModel;
using System.IO;
using NPOI.XSSF.UserModel;


namespace Web3Tool.SubView
{
    [Register("SubViewImportAccountController")]
    public class SubViewImportAccountController : NSViewController
    {
        /// <summary>
        /// Set only by the constructor that takes a connection; the combo box data source and every
        /// ChainModel lookup read the Chain table through it.
        /// </summary>
        SqliteConnection Conn;
        /// <summary>
        /// Opened in AwakeFromNib; all account inserts, duplicate checks and loads by id go through
        /// this connection.
        /// </summary>
        SqliteConnection AccountConn;
        ChainModel chainModel;
        /// <summary>
        /// Holds the single-import account between ButtonImport_Action and
        /// passwordSetOkDelegateProc, is replaced by a fresh instance after each save, and is
        /// overwritten by TableButtonCopyPrivateKey_Action with the account whose key is to be
        /// shown.
        /// </summary>
        AccountModel accountModel = new AccountModel();
        /// <summary>
        /// Created in AwakeFromNib and handed to WinPasswordAffirmController, so the copy-key
        /// action depends on AwakeFromNib having run first.
        /// </summary>
        Win.WinPasswordAffirmController.PasswordAffirmOk passwordAffirmOk;

        Win.WinLoginController winLoginController;
        /// <summary>
        /// Reassigned before every login sheet, so the same field points at either the single or
        /// the batch handler depending on which button was pressed.
        /// </summary>
        Win.WinLoginController.PasswordSetOk passwordSetOkDelegate;

        private NSMutableArray chainArray = new NSMutableArray();

        /// <summary>
        /// The same instance is passed to ImportAccountTableDelegate, so the table delegate and the
        /// accountModelArray binding read one shared list.
        /// </summary>
        private NSMutableArray accountArray = new NSMutableArray();

        Web3Tool.Transformer.IntToStringState intToStringState;

        #region Constructors

        // Called when created from unmanaged code
        public SubViewImportAccountController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewImportAccountController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public SubViewImportAccountController() : base("SubViewImportAccount", NSBundle.MainBundle)
        {
            Initialize();
        }

        public SubViewImportAccountController(SqliteConnection conn) : base("SubViewImportAccount", NSBundle.MainBundle)
        {
            Conn = conn;

            intToStringState = new Web3Tool.Transformer.IntToStringState();
            // Registers the transformer under the name IntToStringState so that bindings naming
            // that transformer can resolve it.
            NSValueTransformer.SetValueTransformer(intToStringState, "IntToStringState");

            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Key-value observable: the setter brackets the assignment with WillChangeValue and
        /// DidChangeValue so controls bound to Chain refresh whenever a new chain is loaded.
        /// </summary>
        [Export("Chain")]
        public ChainModel Chain
        {
            get
            {
                return chainModel;
            }

            set
            {
                WillChangeValue("Chain");
                chainModel = value;
                DidChangeValue("Chain");
            }
        }

        /// <summary>
        /// Read-only to bindings; additions must go through AddAccount so observers receive the
        /// change notifications.
        /// </summary>
        [Export("accountModelArray")]
        public NSArray AccountArray
        {
            get
            {
                return accountArray;
            }
        }

        [Export("addAccount:")]
        public void AddAccount(AccountModel account)
        {
            WillChangeValue("accountModelArray");
            accountArray.Add(account);
            DidChangeValue("accountModelArray");
        }

        [Export("IntToStringState")]
        public Web3Tool.Transformer.IntToStringState IntToStringTrans
        {
            get
            {
                return intToStringState;
            }
        }

        /// <summary>
        /// Null until AwakeFromNib assigns a ComboBoxDataSource to the combo box.
        /// </summary>
        public ComboBoxDataSource DataSource
        {
            get
            {
                return ComboBoxChain.DataSource as ComboBoxDataSource;
            }
        }

        /// <summary>
        /// Order matters: the data source is assigned before the handlers and the initial selection
        /// call DataSource, and Chain is set from index 0 so an import never starts without a
        /// chain.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            TableViewAccount.Delegate = new Delegate.ImportAccountTableDelegate(accountArray);
            passwordAffirmOk = new Win.WinPasswordAffirmController.PasswordAffirmOk(passwordAffirmOkProc);
            ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");
            AccountConn = Sqlite.SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);

            // Changed covers text typed into the box and looks the chain up by its name;
            // SelectionChanged covers list picks and looks it up by index. Both go through
            // LoadSelectedChain.
            ComboBoxChain.Changed += (object sender, EventArgs e) =>
            {
                var id = DataSource.IDForValue(ComboBoxChain.StringValue);
                LoadSelectedChain(id);
            };
            ComboBoxChain.SelectionChanged += (object sender, EventArgs e) =>
            {
                var id = DataSource.IDForIndex(ComboBoxChain.SelectedIndex);
                LoadSelectedChain(id);
            };

            ComboBoxChain.StringValue = DataSource.ValueForIndex(0);

            Chain = new ChainModel(Conn, DataSource.IDForIndex(0));
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // View.Window only exists once the view is on screen, so focus is given to the account
            // table here and not in AwakeFromNib.
            View.Window.MakeFirstResponder(TableViewAccount);
        }

        /// <summary>
        /// An empty id leaves the previously selected Chain unchanged.
        /// </summary>
        void LoadSelectedChain(string id)
        {
            if (id != "")
            {
                Chain = new ChainModel(Conn, id);
            }
        }

        /// <summary>
        /// Callback of the single-import login sheet. On success the key is encrypted with the
        /// logged-in user's password and Sequence is the table count plus one, e.g. with 3 rows
        /// listed the new account gets Sequence 4; the account is then stored, added to the table
        /// and accountModel replaced.
        /// </summary>
        void passwordSetOkDelegateProc(Boolean isOk)
        {
            if (isOk)
            {
                accountModel.PrivateKey = Web3Tool.FunClass.AESHelper.AesEncrypt(accountModel.PrivateKey, Web3Tool.FunClass.CoreFunType.userInfoEntity.Password);
                accountModel.Sequence = (int)accountArray.Count + 1;
                accountModel.State = 1;
                accountModel.Create(AccountConn);
                AddAccount(accountModel);
                // A fresh instance is needed because the saved object now sits in accountArray,
                // and reusing it for the next import would change the listed row.
                accountModel = new AccountModel();
                //点击添加地址时自动选中第一行
                if (accountArray.Count > 0)
                {
                    TableViewAccount.SelectRow(0, false);
                }
            }
        }

        /// <summary>
        /// 导入时判断数据是否已经存在，存在则不需要重复添加【80000】
        /// 导入时如果私钥转换的地址与导入的地址不一致【数据状态值80001】
        /// 导入时判断地址格式是否正确,格式错误【80002】
        /// </summary>
        /// <param name="isOk"></param>
        void passwordSetOkDelegateBatchProc(Boolean isOk)
        {
            // The file dialog opens only after the login succeeds. Columns 0 to 3 of each row
            // supply name, address, private key and remark.
            if (isOk)
            {
                NSOpenPanel openDlg = new NSOpenPanel();
                openDlg.CanChooseFiles = true;
                openDlg.CanChooseDirectories = false;

                if (openDlg.RunModal() == 1)
                {
                    using (FileStream fs = new FileStream(openDlg.Url.Path, FileMode.Open, FileAccess.Read))
                    {
                        XSSFWorkbook workbook = new XSSFWorkbook(fs);
                        ISheet sheet = workbook.GetSheetAt(0);

                        // LastRowNum is the zero-based index of the last row, hence <=; rows
                        // GetRow returns null for are skipped, and row 0 is read as data like any
                        // other.
                        for (int row = 0; row <= sheet.LastRowNum; row++)
                        {
                            IRow datarow = sheet.GetRow(row);
                            if (datarow != null)
                            {
                                AccountModel accountInfo = new AccountModel();
                                // The chain name is the fallback account name when column 0 is
                                // absent.
                                accountInfo.Name = chainModel.Name;

                                ICell cell = datarow.GetCell(0);
                                if (cell != null)
                                {
                                    String easyName = cell.ToString();
                                    accountInfo.Name = easyName;
                                }

                                cell = datarow.GetCell(1);
                                if (cell != null)
                                {
                                    String address = cell.ToString();
                                    accountInfo.Address = address;
                                }

                                cell = datarow.GetCell(2);
                                if (cell != null)
                                {
                                    String privateKey = cell.ToString();
                                    if (!string.IsNullOrEmpty(privateKey))
                                    {
                                        // An empty address column is filled with the address
                                        // derived from the key; a differing address is kept but
                                        // the row is marked 80001 and processing continues.
                                        string nAddress = Web3Ext.EthWeb3Fun.getAddressByPrivateKey(privateKey);
                                        if (string.IsNullOrEmpty(accountInfo.Address))
                                        {
                                            accountInfo.Address = nAddress;
                                        }
                                        else
                                        { 
                                            if (accountInfo.Address != nAddress)
                                            {
                                                accountInfo.State = 80001;
                                            }
                                        }
                                        accountInfo.PrivateKey = privateKey;
                                        // Only the encrypted key stays on the model, replacing the
                                        // plain text assigned just above.
                                        accountInfo.PrivateKey = Web3Tool.FunClass.AESHelper.AesEncrypt(accountInfo.PrivateKey, Web3Tool.FunClass.CoreFunType.userInfoEntity.Password);
                                    }
                                }

                                cell = datarow.GetCell(3);
                                if (cell != null)
                                {
                                    String remark = cell.ToString();
                                    accountInfo.Remark = remark;
                                }

                                // Sequence comes from the sheet row index, e.g. sheet row 0 gives
                                // 1, regardless of how many accounts the table already lists.
                                accountInfo.Sequence = row + 1;
                                accountInfo.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                accountInfo.NetworkId = Chain.NetworkId;
                                // Checks run in order: an invalid address gives 80002 before the
                                // duplicate test, a duplicate gives 80000 before the state test,
                                // and only a row whose State still equals -1111 is saved with
                                // State 1. A row marked 80001 is therefore listed but not saved.
                                // Every row, saved or not, is added to the table with its state.
                                if (!Web3Ext.EthWeb3Fun.IsValidEthAddress(accountInfo.Address))
                                {
                                    accountInfo.State = 80002;
                                }
                                else if (accountInfo.InsertedAddress(AccountConn) > 0)
                                {
                                    accountInfo.State = 80000;
                                }
                                else if (accountInfo.State == -1111)
                                {
                                    accountInfo.State = 1;
                                    accountInfo.Create(AccountConn);
                                }
                                AddAccount(accountInfo);
                            }
                        }
                        // The stream is disposed again when the using block ends.
                        fs.Close();
                        workbook.Close();
                        //点击添加地址时自动选中第一行
                        if (accountArray.Count > 0)
                        {
                            TableViewAccount.SelectRow(0, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查看私钥
        /// </summary>
        /// <param name="isValid">If set to <c>true</c> is valid.</param>
        /// <param name="affirmOper">Affirm oper.</param>
        void passwordAffirmOkProc(Boolean isValid, AffirmOperType affirmOper)
        {
            // Only ViewPrivateKey is acted on; isValid is not consulted here.
            switch (affirmOper)
            {
                case AffirmOperType.ViewPrivateKey:
                    {
                        // Decrypts the stored key with the user's password and puts the plain text
                        // back on accountModel before the viewer sheet receives it.
                        ChainResultModel aes = Web3Tool.FunClass.AESHelper.AesDecrypt(accountModel.PrivateKey, Web3Tool.FunClass.CoreFunType.userInfoEntity.Password);
                        accountModel.PrivateKey = aes.StrValue;
                        Web3Tool.Win.WinViewPrivateKeyController winViewPrivateKeyController = new Win.WinViewPrivateKeyController();
                        winViewPrivateKeyController.ShowWindowSheet(accountModel, View.Window);
                    }
                    break;
                default:
                    break;
            }
        }

        #region IBOutlets

        /// <summary>
        /// Typed accessor over the view loaded from the SubViewImportAccount nib.
        /// </summary>
        public new SubViewImportAccount View
        {
            get { return (SubViewImportAccount)base.View; }
        }

        [Outlet]
        NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        NSTableView TableViewAccount { get; set; }

        [Outlet]
        NSTextField TextFieldAddress { get; set; }

        [Outlet]
        NSTextField TextFieldName { get; set; }
        [Outlet]
        NSTextField TextFieldPrivateKey { get; set; }
        [Outlet]
        NSTextField TextFieldRemark { get; set; }

        /// <summary>
        /// Disposes and clears each outlet that is still set.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (TableViewAccount != null)
            {
                TableViewAccount.Dispose();
                TableViewAccount = null;
            }

            if (ComboBoxChain != null)
            {
                ComboBoxChain.Dispose();
                ComboBoxChain = null;
            }

            if (TextFieldAddress != null)
            {
                TextFieldAddress.Dispose();
                TextFieldAddress = null;
            }

            if (TextFieldName != null)
            {
                TextFieldName.Dispose();
                TextFieldName = null;
            }

            if (TextFieldPrivateKey != null)
            {
                TextFieldPrivateKey.Dispose();
                TextFieldPrivateKey = null;
            }

            if (TextFieldRemark != null)
            {
                TextFieldRemark.Dispose();
                TextFieldRemark = null;
            }
        }
        #endregion
        #region Actions

        [Action("ButtonBacthImport_Action:")]
        void ButtonBacthImport_Action(NSButton sender)
        {
            // Batch import asks for login first; the file is chosen in
            // passwordSetOkDelegateBatchProc.
            passwordSetOkDelegate = new Win.WinLoginController.PasswordSetOk(passwordSetOkDelegateBatchProc);
            winLoginController = new Win.WinLoginController(passwordSetOkDelegate);
            winLoginController.ShowWindowSheet(null, View.Window);
        }
        [Action("ButtonImport_Action:")]
        void ButtonImport_Action(NSButton sender)
        {
            // Validation order: with a private key, its derived address must be non-empty and
            // valid, and either fills an empty address field or must equal the typed address;
            // without a key, an address is required and must be valid. A name is then required,
            // then the duplicate check runs, and only after all of that does the login sheet open.
            string privateKey = TextFieldPrivateKey.StringValue;
            string address = TextFieldAddress.StringValue;

            NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
            alert.AddButton("OK");

            if (!string.IsNullOrEmpty(privateKey))
            {
                string nAddress = Web3Ext.EthWeb3Fun.getAddressByPrivateKey(privateKey);
                if (string.IsNullOrEmpty(nAddress))
                {
                    alert.MessageText = "私钥转换地址错误，请确认私钥正确！";
                    alert.RunModal();
                    return;
                }

                if (!Web3Ext.EthWeb3Fun.IsValidEthAddress(nAddress))
                {
                    alert.MessageText = "私钥生成的地址为无效地址！";
                    alert.RunModal();
                    return;
                }

                if (string.IsNullOrEmpty(address))
                {
                    address = nAddress;
                    TextFieldAddress.StringValue = address;
                }
                else 
                {
                    if (address != nAddress)
                    {
                        alert.MessageText = "私钥转换地址和输入的地址不匹配，请确认！";
                        alert.RunModal();
                        return;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(address))
                {
                    alert.MessageText = "请输入导入的地址！";
                    alert.RunModal();
                    return;
                }
                else if (!Web3Ext.EthWeb3Fun.IsValidEthAddress(address))
                {
                    alert.MessageText = "请确认导入的地址为有效地址！";
                    alert.RunModal();
                    return;
                }
            }

            string name = TextFieldName.StringValue;

            if (string.IsNullOrEmpty(name))
            {
                alert.MessageText = "请输入地址名称！";
                alert.RunModal();
                return;
            }

            // The private key is still plain text here; passwordSetOkDelegateProc encrypts it
            // after the login succeeds.
            accountModel.NetworkId = chainModel.NetworkId;
            accountModel.Address = address;
            accountModel.PrivateKey = privateKey;
            accountModel.Remark = TextFieldRemark.StringValue;
            accountModel.Name = name;
            // Any count above zero from InsertedAddress is treated as already stored, and nothing
            // is saved.
            if (accountModel.InsertedAddress(AccountConn) > 0)
            {
                alert.MessageText = "该地址已经添加过！";
                alert.RunModal();
                return;
            }
            passwordSetOkDelegate = new Win.WinLoginController.PasswordSetOk(passwordSetOkDelegateProc);
            winLoginController = new Win.WinLoginController(passwordSetOkDelegate);
            winLoginController.ShowWindowSheet(null, View.Window);
        }
        [Action("TableButtonCopyPrivateKey_Action:")]
        void TableButtonCopyPrivateKey_Action(NSButton sender)
        {
            // The row's button carries the account id in AlternateTitle; with no id there is no
            // stored account to load.
            var accountId = sender.AlternateTitle.ToString();
            if (string.IsNullOrEmpty(accountId))
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "请确认是否正确导入!",
                    InformativeText = "提示"
                };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            // Loads the account by id, then a password confirmation sheet leads to
            // passwordAffirmOkProc, which decrypts and shows the key.
            accountModel = new AccountModel(AccountConn, accountId);
            Win.WinPasswordAffirmController winPasswordAffirmController = new Win.WinPasswordAffirmController(passwordAffirmOk, AffirmOperType.ViewPrivateKey);
            winPasswordAffirmController.ShowWindowSheet(null, View.Window);
        }

        #endregion
    }
}

/*
 * Creates Ethereum accounts in batches for the chain picked in a combo box and lists them in a
 * key-value observed array bound as accountModelArray. Create Account opens a password sheet, and
 * on success a worker thread generates the requested number of accounts and hands each one through
 * CreateAccountDelegate. createAccountDelegateProc then inserts it into the account database and
 * adds it to the table on the main thread. Row buttons delete, edit, or reveal a private key after
 * a password check. Chain data comes from the constructor's connection, and accounts use a
 * separate connection opened in AwakeFromNib.
 */
using System;
using System.Linq;
using System.Numerics;
using Nethereum.Web3;
using Newtonsoft.Json;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Web3Tool.Enum;
using Web3Tool.FunClass;
using Web3Tool.Sqlite;
using Web3Tool.Win;
using Web3Tool.Web3Ext;
using AppKit;
using CoreGraphics;
using Foundation;
using Mono.Data.Sqlite;

namespace Web3Tool.SubView
{
    public partial class SubViewCreateAccountController : NSViewController
    {
        /// <summary>
        /// Conn serves the chain combo box and ChainModel lookups and must come from the
        /// SqliteConnection constructor; AccountConn is set in AwakeFromNib and used for every
        /// account read and write.
        /// </summary>
        SqliteConnection Conn;
        SqliteConnection AccountConn;

        /// <summary>
        /// Created on the first Create Account click and reused for later clicks.
        /// </summary>
        WinLoginController winLoginController;
        WinLoginController.PasswordSetOk passwordSetOkDelegate;
        CreateAccountDelegate createAccountDelegate;
        WinUpdateAccountController.UpdateAccountDelegate updateAccountDelegate;
        WinPasswordAffirmController.PasswordAffirmOk passwordAffirmOk;
        WinPasswordAffirmController winPasswordAffirm;

        ChainModel chain;
        /// <summary>
        /// Observable selected chain; combo box change handlers replace it through the setter so
        /// bindings see the change.
        /// </summary>
        [Export("Chain")]
        public ChainModel Chain
        {
            get { return chain; }
            set
            {
                WillChangeValue("Chain");
                chain = value;
                DidChangeValue("Chain");
            }
        }

        /// <summary>
        /// Also holds the account whose key is being revealed: TableButtonCopyPrivateKey_Action
        /// writes this field directly and passwordAffirmOkProc reads it.
        /// </summary>
        AccountModel accountModel;
        [Export("Account")]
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

        /// <summary>
        /// 数据列表
        /// </summary>
        private NSMutableArray chainArray = new NSMutableArray();

        /// <summary>
        /// 数据列表
        /// </summary>
        private NSMutableArray accountArray = new NSMutableArray();
        [Export("accountModelArray")]
        public NSArray AccountArray
        {
            get { return accountArray; }
        }

        public ComboBoxDataSource DataSource
        {
            // Returns null if the combo box's data source is not a ComboBoxDataSource.
            get { return ComboBoxChain.DataSource as ComboBoxDataSource; }
        }

        #region Constructors

        // Called when created from unmanaged code
        public SubViewCreateAccountController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewCreateAccountController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public SubViewCreateAccountController() : base("SubViewCreateAccount", NSBundle.MainBundle)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public SubViewCreateAccountController(SqliteConnection conn) : base("SubViewCreateAccount", NSBundle.MainBundle)
        {
            // Only this constructor sets Conn, which AwakeFromNib needs for the combo box data
            // source.
            Conn = conn;
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {
        }
        #endregion

        #region 添加账号到tableView
        //strongly typed view accessor
        public new SubViewCreateAccount View
        {
            get
            {
                return (SubViewCreateAccount)base.View;
            }
        }

        // Methods exposed to Key-Value observing
        // Adder
        [Export("addAccount:")]
        public void AddAccount(AccountModel account)
        {
            // Insert an account at the end of the account array.
            WillChangeValue("accountModelArray");
            accountArray.Add(account);
            DidChangeValue("accountModelArray");
        }

        // Method exposed to table update
        // Update
        [Export("updateAccount:")]
        public void UpdateAccount(AccountModel account)
        {
            // Only the first row with a matching Id gets the new name and remark; with no match
            // nothing changes and no notification is raised.
            for (nuint i = 0; i < this.accountArray.Count; i++)
            {
                if (this.accountArray.GetItem<AccountModel>(i).Id == account.Id)
                {
                    WillChangeValue("accountModelArray");
                    accountArray.GetItem<AccountModel>(i).Name = account.Name;
                    accountArray.GetItem<AccountModel>(i).Remark = account.Remark;
                    DidChangeValue("accountModelArray");
                    return;
                }
            }
        }
        // Remover
        [Export("deleteAccount:")]
        public void DeleteAccount(AccountModel account)
        {
            nuint index = 0;
            // Scans for the row whose Id matches; the loop stops at the first match.
            for (nuint i = 0; i < this.accountArray.Count; i++)
            {
                if (this.accountArray.GetItem<AccountModel>(i).Id == account.Id)
                {
                    index = i;
                    break;
                }
            }

            WillChangeValue("accountModelArray");
            accountArray.RemoveObject((nint)index);
            DidChangeValue("accountModelArray");
        }

        /// <summary>
        /// An empty id leaves the current Chain as it is.
        /// </summary>
        private void LoadSelectedChain(string id)
        {
            if (id != "")
            {
                Chain = new ChainModel(Conn, id);
            }
        }
        #endregion

        #region 选择链，密码验证成功后执行方法

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            NSScrollView scrollView = new NSScrollView();

            // Delegates are bound before any button can open a sheet that calls them.
            passwordSetOkDelegate = new WinLoginController.PasswordSetOk(this.passwordSetOkDelegateProc);
            passwordAffirmOk = new WinPasswordAffirmController.PasswordAffirmOk(this.passwordAffirmOkProc);
            createAccountDelegate = new CreateAccountDelegate(this.createAccountDelegateProc);
            updateAccountDelegate = new WinUpdateAccountController.UpdateAccountDelegate(this.updateAccountDelegateProc);

            // Accounts live in their own database file, apart from the chain data reached through
            // Conn.
            AccountConn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Account);

            scrollView.HasVerticalScroller = true;
            scrollView.HasHorizontalScroller = true;
            scrollView.DocumentView = View;

            // 创建账号子界面
            TextFieldCount.IntValue = 20;
            // Fills the combo box from the Name column of the Chain table; the data source maps
            // names and indexes to row ids.
            this.ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");

            // Changed fires on typed text, so the name is mapped back to an id; SelectionChanged
            // below covers picks from the list.
            ComboBoxChain.Changed += (sender, e) => {
                string id = DataSource.IDForValue(ComboBoxChain.StringValue);
                LoadSelectedChain(id);
            };
            ComboBoxChain.SelectionChanged += (sender, e) => {
                string id = this.DataSource.IDForIndex(ComboBoxChain.SelectedIndex);
                LoadSelectedChain(id);
            };
            // Preselects the first chain and derives the default name from it, e.g. a chain named
            // "Main" gives "Main-Account".
            ComboBoxChain.StringValue = this.DataSource.ValueForIndex(0);
            Chain = new ChainModel(Conn , this.DataSource.IDForIndex(0));
            TextFieldName.StringValue = Chain.Name + "-Account";
            TextFieldRemark.StringValue = "批量";
        }

        /// <summary>
        /// A failed password does nothing; on success the field values and network id are read here
        /// on the main thread before the worker starts.
        /// </summary>
        private void passwordSetOkDelegateProc(bool isOk)
        {
            if (isOk)
            {
                int count = TextFieldCount.IntValue;
                string name = TextFieldName.StringValue;
                string remark = TextFieldRemark.StringValue;
                int networkId = chain.NetworkId;
                System.Threading.Thread m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(delegate {
                    for (int i = 0; i < count; i++)
                    {
                        // Names are numbered from 1, so "Main-Account" with a count of 3 yields
                        // Main-Account1, Main-Account2 and Main-Account3.
                        AccountModel account = EthWeb3Fun.createAccount();
                        account.Sequence = i + 1;
                        // The private key is replaced with AesEncrypt output keyed by the
                        // logged-in user's password before it leaves the worker.
                        account.PrivateKey = AESHelper.AesEncrypt(account.PrivateKey, CoreFunType.userInfoEntity.Password);
                        account.NetworkId = networkId;
                        account.Name = name + (i + 1).ToString();
                        account.Remark = remark;
                        account.CreateTime = DateTime.Now.ToString();

                        // Called on the worker thread; the handler moves the work to the main
                        // thread.
                        createAccountDelegate(account);
                    }
                }));
                m_thread.Start();
            }
        }
        #endregion

        #region 生成账号
        public delegate void CreateAccountDelegate(AccountModel account);
        private void createAccountDelegateProc(AccountModel account)
        {
            // Each insert and table add runs on the main thread, one account at a time, in the
            // order they were queued.
            NSApplication.SharedApplication.InvokeOnMainThread(() => {
                account.Create(AccountConn);
                AddAccount(account);
            });
        }
        #endregion

        #region 生成账号
        partial void ButtonCreateAccount_Action(AppKit.NSButton sender)
        {
            // A count of zero or less returns without asking for a password.
            if (TextFieldCount.IntValue <= 0)
            {
                return;
            }

            if (winLoginController == null)
            {
                winLoginController = new WinLoginController(passwordSetOkDelegate);
            }
            winLoginController.ShowWindowSheet(null, View.Window);
        }
        #endregion

        #region 查看私钥
        partial void TableButtonCopyPrivateKey_Action(AppKit.NSButton sender)
        {
            // The row button's AlternateTitle carries the account Id.
            string id = sender.AlternateTitle.ToString();
            accountModel = new AccountModel(AccountConn, id);

            // The callback passwordAffirmOkProc reveals the key only if the password is confirmed.
            winPasswordAffirm = new WinPasswordAffirmController(passwordAffirmOk, AffirmOperType.ViewPrivateKey);
            winPasswordAffirm.ShowWindowSheet(null, View.Window);
        }

        private void passwordAffirmOkProc(bool isValid, AffirmOperType affirmOper)
        {
            if (!isValid)
            {
                return;
            }

            // Decrypts with the same user password used in passwordSetOkDelegateProc and puts the
            // plain key into the in-memory model shown in the sheet.
            ChainResultModel result = AESHelper.AesDecrypt(accountModel.PrivateKey, CoreFunType.userInfoEntity.Password);
            accountModel.PrivateKey = result.StrValue;

            WinViewPrivateKeyController winViewPrivateKey = new WinViewPrivateKeyController();
            winViewPrivateKey.ShowWindowSheet(accountModel, View.Window);
        }
        #endregion

        #region 编辑账号

        partial void TableButtonDelete_Action(AppKit.NSButton sender)
        {
            string id = sender.AlternateTitle.ToString();
            AccountModel account = new AccountModel(AccountConn, id);

            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "您确定要删除吗？" + account.Name,
                MessageText = "提示"
            };
            alert.AddButton("取消");
            alert.AddButton("确认");
            var response = alert.RunModal();
            // The confirm button is added second, so only NSAlertButtonReturn.Second deletes.
            if (response != (int)NSAlertButtonReturn.Second)
            {
                return;
            }

            // The row leaves the table only when Delete reports a positive result.
            if (account.Delete(AccountConn) > 0)
            {
                DeleteAccount(account);
            }
        }

        partial void TableButtonUpdate_Action(AppKit.NSButton sender)
        {
            string id = sender.AlternateTitle.ToString();
            AccountModel account = new AccountModel(AccountConn, id);

            // The sheet returns the edited account through updateAccountDelegateProc.
            WinUpdateAccountController winController = new WinUpdateAccountController(updateAccountDelegate);
            winController.ShowWindowSheet(account, View.Window);
        }

        private void updateAccountDelegateProc(AccountModel account)
        {
            // Persists the edit first, then refreshes name and remark in the matching row.
            account.Update(AccountConn);
            UpdateAccount(account);
        }
        #endregion

    }
}

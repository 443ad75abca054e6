/*
 * Lists DEX router entries from the dex database's LPContract table for the chain chosen in a
 * combo box, exposed as the KVO array dexModelArray. Picking a chain runs LoadSelectedChain to
 * rebuild that array. The info button validates a router address, picks an ABI and starts a
 * ChainAcquisitionThread. That thread's callback writes the returned factory address into a text
 * field on the main thread. The save button builds a DexContractModel from the text fields,
 * rejects duplicates and stores it. Row buttons copy an address to the pasteboard or delete an
 * entry after confirmation.
 */
using System;
using System.Data;

using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;

namespace Web3Tool.SubView
{
    [Register("SubViewDexManageController")]
    public partial class SubViewDexManageController : NSViewController
    {
        /// <summary>
        /// Main database connection used for chains. Only the SqliteConnection constructor sets it,
        /// so it must be supplied before the view loads.
        /// </summary>
        SqliteConnection Conn;

        /// <summary>
        /// Dex database connection, fetched in AwakeFromNib and shared by the load, info, save and
        /// delete paths.
        /// </summary>
        SqliteConnection DexConn;

        private ChainModel chainModel;
		[Export("Chain")]
		public ChainModel Chain
		{
			get { return chainModel; }
			// Wraps the assignment in KVO notifications for the exported Chain key.
			set
			{
				WillChangeValue("Chain");
				chainModel = value;
				DidChangeValue("Chain");
			}
		}

        /// <summary>
        /// Stored in a field so the same delegate instance, bound to chainAcquisitionDelegateProc,
        /// goes to every acquisition thread the info button starts.
        /// </summary>
        private UIThread.ChainAcquisitionThread.ChainAcquisitionDelegate? chainAcquisitionDelegate;

        /// <summary>
        /// Shared model handed to the acquisition thread. LoadSelectedChain and the info button
        /// both overwrite its ABI, and the info button sets its Address.
        /// </summary>
        ContractModel dexContractModel = new ContractModel();

        /// <summary>
        /// Backing array for dexModelArray; changes must be wrapped in WillChangeValue and
        /// DidChangeValue for that key.
        /// </summary>
        NSMutableArray dexArray = new NSMutableArray();

        public SubViewDexManageController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public SubViewDexManageController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        /// <summary>
        /// The nib name ties this controller to the SubViewDexManage view; only this constructor
        /// assigns Conn.
        /// </summary>
        public SubViewDexManageController(SqliteConnection conn) : base("SubViewDexManage",NSBundle.MainBundle)
        {
            this.Conn = conn;
            Initialize();
        }

        //Shared initialization code
        void Initialize()
        {
        }

        #region --Datasource--
        public Web3Tool.DataSource.ComboBoxDataSource? DataSource
        {
            get
            {
                // The as-cast yields null for any other data source type; callers use ! and rely
                // on AwakeFromNib having installed one.
                return ComboBoxChain.DataSource as Web3Tool.DataSource.ComboBoxDataSource;
            }
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The spinner stays hidden until a factory lookup is running.
            this.ProgressIndicatorDexInfo.Hidden = true;
            chainAcquisitionDelegate = chainAcquisitionDelegateProc;

            this.ComboBoxChain.DataSource = new Web3Tool.DataSource.ComboBoxDataSource
                   (Conn, "Chain", "Name");
            // Changed fires for typed text, so the chain id is found by value rather than by
            // index.
            this.ComboBoxChain.Changed += delegate
            {
                var uuid = this.DataSource!.IDForValue(this.ComboBoxChain.StringValue);
                LoadSelectedChain(uuid);
            };

            // A picked entry is resolved by its index.
            this.ComboBoxChain.SelectionChanged += delegate
            {
                var uuid = this.DataSource!.IDForIndex(this.ComboBoxChain.SelectedIndex);
                LoadSelectedChain(uuid);
            };

            this.ComboBoxChain.StringValue = this.DataSource!.ValueForIndex(0);

            Chain = new ChainModel(Conn, this.DataSource!.IDForIndex(0));

            // Must be fetched before LoadSelectedChain on the next line, which opens DexConn.
            DexConn = Sqlite.SqliteConnLoad.GetDatabaseConnection(Enum.DbFileType.Dex);
            LoadSelectedChain(Chain.Id);
        }


        /// <summary>
        /// The array is cleared before the id is checked, so an empty id leaves the table empty
        /// rather than showing the previous chain.
        /// </summary>
        void LoadSelectedChain(string id)
        {
            if (this.dexArray!.Count > 0)
            {
                WillChangeValue("dexModelArray");
                dexArray.RemoveAllObjects();
                DidChangeValue("dexModelArray");
            }

            if (id != "")
            {
                Chain = new ChainModel(Conn, id);

                DexConn!.Open();
                using (var cmd = DexConn.CreateCommand())
                {
                    // The type value is written into the SQL text as a quoted literal, while the
                    // network id is bound as a parameter.
                    string type = "100000";
                    cmd.CommandText = "SELECT * FROM [LPContract] WHERE NETWORKID = @COL1 and type='" + type + "'";
                    cmd.Parameters.AddWithValue("@COL1", chainModel!.NetworkId);
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        // Sequence numbers start at 1 in read order.
                        int index = 1;
                        while (reader.Read())
                        {
                            string tContractAddress = reader["contractaddress"].ToString()!;

                            DexContractModel tDex = new DexContractModel(DexConn, reader["Id"].ToString()!, reader["Name"].ToString()!, reader["Address"].ToString()!, reader["ABI"].ToString()!, chainModel!.NetworkId, reader["Remark"].ToString()!, reader["CreateTime"].ToString()!);

                            // Each row with a non-empty ABI overwrites the shared model's ABI, so
                            // after the loop it holds the last such row's ABI.
                            if (!string.IsNullOrEmpty(tDex!.ABI))
                            {
                                dexContractModel.ABI = tDex!.ABI;
                            }

                            tDex!.Sequence = index;

                            AddDex(tDex);
                            index++;
                        }
                    }
                }

                if (DexConn.State != ConnectionState.Closed)
                {
                    DexConn.Close();
                }

                // Selects the first row after the reload so the table has a current item.
                var indexSet = NSIndexSet.FromIndex(0);
                TableViewDexContract.SelectRows(indexSet, false);
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Puts keyboard focus on the dex table once the view is in a window.
            this.View.Window.MakeFirstResponder(TableViewDexContract);
        }

        #region --NSArrayStatement--
        /// <summary>
        /// Returns the live array under the key used by the change notifications.
        /// </summary>
        [Export("dexModelArray")]
        public NSArray DexArray
        {
            get
            {
                return dexArray;
            }
        }

        /// <summary>
        /// Appends one entry with its own dexModelArray notification; used by the reload and by
        /// save.
        /// </summary>
        [Export("addDex:")]
        public void AddDex(DexContractModel dex)
        {
            WillChangeValue("dexModelArray");
            dexArray.Add(dex);
            DidChangeValue("dexModelArray");
        }
        #endregion

        /// <summary>
        /// Callback given to ChainAcquisitionThread. Its UI work is queued onto the main thread,
        /// where AppKit controls are meant to be changed. The result's Address fills the factory
        /// field, and the spinner is stopped and hidden.
        /// </summary>
        void chainAcquisitionDelegateProc(Enum.ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
            // 切换到主线程
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                this.TextFieldDexFactory.StringValue = resultModel.Address;
                ProgressIndicatorDexInfo.StopAnimation(this);
                ProgressIndicatorDexInfo.Hidden = true;
            });
        }

        #region --Method--
        /// <summary>
        /// 事件
        /// </summary>
        /// <param name="sender"></param>
        [Action("ButtonDexInfo_Action:")]
        void ButtonDexInfo_Action(NSButton sender)
        {
            // 合约地址
            var address = TextFieldRouterAddress.StringValue;

            // One alert serves both validation failures; its message text is replaced before the
            // second use.
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                MessageText = "请输入正确的路由合约地址！",
                InformativeText = "提示",
            };
            alert.AddButton("OK");
            // An empty address, or one that IsValidEthAddress rejects, stops here before any
            // lookup.
            if (string.IsNullOrEmpty(address) || !Web3Ext.EthWeb3Fun.IsValidEthAddress(address))
            {
                alert.RunModal();
                return;
            }

            DexContractModel tdexContractModel = new DexContractModel();

            // Looks up an ABI by network id with the type value 100000. If the current network has
            // none, network id 56 is tried instead.
            var abi = tdexContractModel.GetAbi(DexConn, chainModel!.NetworkId, 100000);
            if (string.IsNullOrEmpty(abi))
            {
                abi = tdexContractModel.GetAbi(DexConn, 56, 100000);
            }
            dexContractModel.ABI = abi!;

            // Still empty after the fallback means neither network has a stored ABI, so no lookup
            // is started.
            if (string.IsNullOrEmpty(dexContractModel.ABI))
            {
                alert.MessageText = "请输入正确的路由合约ABI！";
                alert.RunModal();
                return;
            }
            // The spinner runs until chainAcquisitionDelegateProc stops and hides it.
            ProgressIndicatorDexInfo.StartAnimation(this);
            ProgressIndicatorDexInfo.Hidden = false;

            dexContractModel.Address = address;

            // Starts the DexFactory lookup against the chain's RPC URL. The result arrives later
            // through chainAcquisitionDelegate, not as a return value.
            UIThread.ChainAcquisitionThread chainAcquisitionThread = new UIThread.ChainAcquisitionThread(Enum.ChainAcquisitionType.DexFactory, chainModel!.RpcUrl, chainAcquisitionDelegate, dexContractModel);
            chainAcquisitionThread.start();
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        [Action("ButtonDexSave_Action:")]
        void ButtonDexSave_Action(NSButton sender)
        {
            // Built straight from the text fields; the factory field holds either the value the
            // info button filled in or whatever was typed.
            DexContractModel newDex = new DexContractModel();

            newDex.Address = this.TextFieldRouterAddress.StringValue;
            newDex.Factory = this.TextFieldDexFactory.StringValue;
            newDex.Remark = this.TextFieldRemark.StringValue;
            newDex.Name = this.TextFieldName.StringValue;
            newDex.NetworkId = chainModel!.NetworkId;
            // 匹配当前链的abi
            string abi = newDex.GetAbi(DexConn, newDex.NetworkId, 100000);
            // Same fallback to network id 56 as in the info button.
            if (string.IsNullOrEmpty(abi))
            {
                abi = newDex.GetAbi(DexConn, 56, 100000);
            }
            newDex.ABI = abi;

            // Name is the only field checked for emptiness before saving.
            if (string.IsNullOrEmpty(newDex.Name))
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "dex名称不能为空！",
                    InformativeText = "提示",
                };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            // A positive result means the dex database already holds a matching entry, so nothing
            // is inserted.
            var num = newDex.InsertedAddress(DexConn);

            if (num > 0)
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = "该dex已经存在！",
                    InformativeText = "提示",
                };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            // 匹配当前链的abi
            var factoryAbi = newDex.GetAbi(DexConn, newDex.NetworkId, 2);
            // The factory ABI (type 2) and the LP ABI (type 1) use the same
            // current-network-then-56 fallback; either may still be empty when passed to Create.
            if (string.IsNullOrEmpty(factoryAbi))
            {
                factoryAbi = newDex.GetAbi(DexConn, 56, 2);
            }
            // 匹配当前链的abi
            var lpAbi = newDex.GetAbi(DexConn, newDex.NetworkId, 1);
            if (string.IsNullOrEmpty(lpAbi))
            {
                lpAbi = newDex.GetAbi(DexConn, 56, 1);
            }
            // Numbered after the listed entries, e.g. five listed dexes give the new one 6.
            newDex.Sequence = (int)this.dexArray.Count + 1;

            // Create receives both ABIs, and only a positive row count adds the entry to the
            // table.
            var ret = newDex.Create(DexConn, lpAbi, factoryAbi);
            if (ret > 0)
            {
                AddDex(newDex);
            }

        }

        /// <summary>
        /// The row button's AlternateTitle carries the address. ClearContents comes before
        /// WriteObjects because the pasteboard takes new writes only after being cleared.
        /// </summary>
        [Action("TableButtonCopyAddress_Action:")]
        void TableButtonCopyAddress_Action(NSButton sender)
        {
            string address = sender.AlternateTitle;

            NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
            pasteboard.ClearContents();
            INSPasteboardWriting[] items = { new NSString(address) };
            pasteboard.WriteObjects(items);

        }

        /// <summary>
        /// Deletes the clicked row after confirmation. The id from AlternateTitle is matched
        /// against dexArray to find the entry and its index.
        /// </summary>
        [Action("TableButtonDelete_Action:")]
        void TableButtonDelete_Action(NSButton sender)
        {
            string uuid = sender.AlternateTitle;

            nuint deleteIndex = 0;
            DexContractModel dex;
            for (nuint index = 0; index < dexArray.Count; index++)
            {
                dex = dexArray.GetItem<DexContractModel>(index);
                if (uuid == dex.Id)
                {
                    deleteIndex = index;
                    break;
                }
            }

            dex = dexArray.GetItem<DexContractModel>(deleteIndex);

            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "您确定要删除吗？" + dex.Name,
                MessageText = "提示"
            };

            alert.AddButton("取消");
            alert.AddButton("确认");

            var result = alert.RunModal();
            // Second is the confirm button, added after cancel; any other result returns with
            // nothing deleted.
            if (result != (int)NSAlertButtonReturn.Second) return;


            // The row leaves the bound array first, and dex.Delete then removes it from the dex
            // database.
            WillChangeValue("dexModelArray");
            dexArray.RemoveObject((int)deleteIndex);
            DidChangeValue("dexModelArray");

            dex.Delete(DexConn);
        }

        #endregion


        /// <summary>
        /// Hides the base View with the concrete type; the cast throws InvalidCastException for any
        /// other view class.
        /// </summary>
        public new SubViewDexManage View
        {
            get
            {
                return (SubViewDexManage)base.View;
            }
        }
    }
}

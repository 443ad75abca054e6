/*
 * A macOS view controller for managing token contracts on a selected chain, backed by a SQLite
 * connection passed to its third constructor. AwakeFromNib fills the chain combo box and loads the
 * first chain; each change of chain calls LoadSelectedChain, which reloads the contract list for
 * that chain's network id. Mutations of contractArray are wrapped in change notifications for the
 * exported "contractModelArray" key so observers see them. The contractModel field holds a cached
 * ABI and the address used for an on-chain ERC20 info lookup, whose background result is written
 * back to the form on the main thread.
 */
using Foundation;
using System.CodeDom.Compiler;
using AppKit;
using System;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;
using Web3Tool.UIThread;
using Web3Tool.DataSource;
using Web3Tool.Delegate;
using Web3Tool.Enum;
using System.Linq;
using Web3Tool.Win;

namespace Web3Tool.SubView
{
    [Register("SubViewContractManageController")]
    public partial class SubViewContractManageController : NSViewController
    {
        /// <summary>
        /// Set only by the constructor taking a connection; the other two constructors leave it
        /// null, so AwakeFromNib and every database call below depend on that constructor being
        /// used.
        /// </summary>
        private SqliteConnection Conn;
        private ChainModel chain;
        [Export("Chain")]
        public ChainModel Chain
        {
            get { return this.chain; }
            set
            {
                this.WillChangeValue("Chain");
                this.chain = value;
                this.DidChangeValue("Chain");
            }
        }
        /// <summary>
        /// Created once in AwakeFromNib and handed to every ChainAcquisitionThread, so each lookup
        /// reports back to chainAcquisitionDelegateProc.
        /// </summary>
        private ChainAcquisitionThread.ChainAcquisitionDelegate chainAcquisitionDelegate;

        NSMutableArray chainArray = new NSMutableArray();
        NSMutableArray contractArray = new NSMutableArray();
        /// <summary>
        /// Shared across methods: LoadSelectedChain caches an ABI here, ButtonContractInfo_Action
        /// sets its address and passes it to the lookup thread, and the callback copies its ABI
        /// into the form; ButtonContractAdd_Action uses its own local model instead.
        /// </summary>
        ContractModel contractModel = new ContractModel();

        #region Constructors

        // Called when created from unmanaged code
        public SubViewContractManageController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewContractManageController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public SubViewContractManageController(SqliteConnection conn) : base("SubViewContractManage", NSBundle.MainBundle)
        {
            Conn = conn;
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        #region SetAndGetValue


        public ComboBoxDataSource DataSource
        {
            get { return ComboBoxChain.DataSource as ComboBoxDataSource; }
        }

        #endregion

        public override void AwakeFromNib()
        {



            NSFont nsf = NSFont.BoldSystemFontOfSize(28);
            TableViewContract.Font = nsf;

            base.AwakeFromNib();

            // Starts the decimals field at -1; a finished info lookup overwrites it with the
            // fetched value.
            TextFieldUnitDecimal.IntValue = -1;

            ProgressIndicatorContract.Hidden = true;


            TableViewContract.Delegate = new ContractManageTableDelegate(contractArray);


            // Built from Conn, so Conn must already be set when the nib wakes.
            ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");

            chainAcquisitionDelegate = new ChainAcquisitionThread.ChainAcquisitionDelegate(chainAcquisitionDelegateProc);

            // Fires when the combo box text changes, so the id is looked up by the typed name
            // rather than by an index.
            ComboBoxChain.Changed += (sender, e) =>
            {
                var chainId = this.DataSource.IDForValue(ComboBoxChain.StringValue);
                // LoadSelectedChain ignores an empty id, so a lookup that yields an empty string
                // leaves the current chain and list as they are.
                LoadSelectedChain(chainId);
            };



            ComboBoxChain.SelectionChanged += (sender, e) =>
            {
                var chainId = this.DataSource.IDForIndex(ComboBoxChain.SelectedIndex);
                LoadSelectedChain(chainId);
            };

            // Shows and loads the first chain at startup; LoadSelectedChain builds a fresh
            // ChainModel from the same id.
            ComboBoxChain.StringValue = this.DataSource.ValueForIndex(0);

            Chain = new ChainModel(Conn, this.DataSource.IDForIndex(0));
            LoadSelectedChain(Chain.Id);
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Gives the contract table keyboard focus as soon as the view is on screen.
            View.Window.MakeFirstResponder(TableViewContract);
        }



        private void LoadSelectedChain(string id)
        {
            // An empty id means no chain was resolved, and nothing is reloaded.
            if (id != "")
            {
                Chain = new ChainModel(Conn, id);



                // The list is cleared before the query so contracts from the previously selected
                // chain don't stay in the table.
                if (contractArray.Count > 0)
                {
                    this.WillChangeValue("contractModelArray");
                    contractArray.RemoveAllObjects();
                    this.DidChangeValue("contractModelArray");
                }

                Conn.Open();

                using (var sqliteCommand = Conn.CreateCommand())
                {


                    // Only rows whose type is '1' and whose network id matches the chosen chain
                    // are loaded.
                    sqliteCommand.CommandText = "SELECT * FROM [Contract] WHERE NETWORKID = @COL1 and type='1'";

                    sqliteCommand.Parameters.AddWithValue("@COL1", chain.NetworkId);

                    using (var dataReader = sqliteCommand.ExecuteReader())
                    {
                        // Rows are numbered from 1 in read order, e.g. three rows get 1, 2 and 3;
                        // ButtonContractAdd_Action continues this with Count + 1.
                        int Sequence = 1;
                        while (dataReader.Read())
                        {
                            ContractModel dataModel = new ContractModel(dataReader["Id"].ToString(), dataReader["Name"].ToString(),
                                dataReader["Address"].ToString(), dataReader["ABI"].ToString(),
                                dataReader["TokenCode"].ToString(),
                                1, dataReader["Remark"].ToString(), dataReader["CreateTime"].ToString());

                            // Convert.ToInt32 throws FormatException if the stored value is not a
                            // whole number, which aborts the load before Conn.Close runs.
                            int UnitDecimal = Convert.ToInt32(dataReader["UnitDecimal"].ToString());
                            dataModel.UnitDecimal = UnitDecimal;
                            // The shared ABI is filled only while it is still empty, from the
                            // first row of type 1 with a non-empty ABI, and it is not reset when
                            // the chain changes.
                            if (string.IsNullOrEmpty(contractModel.ABI))
                            {
                                int iType = 0;

                                if (!string.IsNullOrEmpty(dataReader["Type"].ToString()))
                                {
                                    iType = Convert.ToInt32(dataReader["Type"].ToString());
                                }
                                if (iType == 1 && !string.IsNullOrEmpty(dataModel.ABI))
                                {
                                    contractModel.ABI = dataModel.ABI;
                                }
                            }

                            dataModel.Sequence = Sequence;
                            Sequence++;
                            AddContract(dataModel);
                        }
                    }
                }

                Conn.Close();


                // Falls back to ContractGetABI when no loaded row supplied an ABI, so the info
                // lookup can still run.
                if (string.IsNullOrEmpty(contractModel.ABI))
                {
                    contractModel.ContractGetABI(Conn, "1");
                }

                // Selects the first row after each reload.
                NSIndexSet index = NSIndexSet.FromIndex(0);
                TableViewContract.SelectRows(index, false);

            }

        }



        [Export("chainModelArray")]
        public NSArray ChainArray
        {
            get { return chainArray; }
        }

        [Export("contractModelArray")]
        public NSArray ContractArray
        {
            get { return contractArray; }
        }

        [Export("addContract:")]
        public void AddContract(ContractModel contract)
        {
            // Will/DidChangeValue around the mutation tell observers of the exported key to
            // refresh.
            this.WillChangeValue("contractModelArray");
            contractArray.Add(contract);
            this.DidChangeValue("contractModelArray");

        }

        private void chainAcquisitionDelegateProc(ChainAcquisitionType acquisitionType, ChainResultModel resultModel)
        {
            // The lookup result may arrive from its worker, and AppKit controls must only be
            // touched on the main thread.
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                // Empty name or symbol results keep whatever the user already typed, while supply
                // and decimals are always overwritten.
                if (!string.IsNullOrEmpty(resultModel.Name))
                {
                    TextFieldName.StringValue = resultModel.Name;
                }

                if (!string.IsNullOrEmpty(resultModel.Symbol))
                {
                    TextFieldSymbol.StringValue = resultModel.Symbol;
                }
                TextFieldTotalSupply.StringValue = resultModel.DecimalValue.ToString();
                TextFieldUnitDecimal.StringValue = resultModel.IntValue.ToString();

                // Ends the busy state started in ButtonContractInfo_Action and re-enables the
                // button so another lookup can be run.
                ProgressIndicatorContract.StopAnimation(this);
                ProgressIndicatorContract.Hidden = true;
                ButtonContractInfo.Enabled = true;


                // Copies the ABI used for the lookup into the form, so a following add passes the
                // ABI check.
                TextFieldABI.StringValue = contractModel.ABI;

            });


        }


        /// <summary>
        /// Casts the nib's root view; an InvalidCastException follows if it is not a
        /// SubViewContractManage.
        /// </summary>
        new public SubViewContractManage View
        {
            get { return (SubViewContractManage)base.View; }
        }

		partial void ButtonBatchDelete_Action (AppKit.NSButton sender)
		{
            // Collects the rows ticked through IsChoice before anything is removed, so the indexes
            // still point at the right models.
            NSMutableIndexSet rows = new NSMutableIndexSet();
            for (nuint j = 0; j < contractArray.Count; j++)
            {
                if (contractArray.GetItem<ContractModel>(j).IsChoice)
                {
                    rows.Add(NSIndexSet.FromIndex((nint)j));
                }
            }

            if (rows.Count() <= 0)
            {
                NSAlert nSAlert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    InformativeText = "请选择要批量删除的合约!",
                    MessageText = "提示"
                };

                nSAlert.AddButton("确认");
                nSAlert.RunModal();
                return;
            }

            // The confirm button is added second, so only NSAlertButtonReturn.Second proceeds;
            // cancelling or closing returns.
            NSAlert _NSAlert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "您确定要批量删除吗？",
                MessageText = "提示(rentevio.com)"
            };

            _NSAlert.AddButton("取消");
            _NSAlert.AddButton("确认");

            int result = (int)_NSAlert.RunModal();
            if (result != (int)NSAlertButtonReturn.Second) return;




            // Each chosen contract is deleted from the database first, then all rows leave the
            // array in one call, which avoids index shifts between removals.
            rows.EnumerateIndexes((nuint index, ref bool stop) =>
            {
                contractArray.GetItem<ContractModel>(index).Delete(Conn);
                Console.WriteLine($"当前索引为 {index}");

            });

            WillChangeValue("contractModelArray");
            contractArray.RemoveObjectsAtIndexes(rows);
            DidChangeValue("contractModelArray");



        }

		partial void ButtonContractAdd_Action (AppKit.NSButton sender)
		{

            // A new local model that hides the shared field, so adding never changes the cached
            // ABI or lookup address.
            ContractModel contractModel = new ContractModel();
            NSAlert nSAlert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示"
            };
            contractModel.Name = TextFieldName.StringValue;
            contractModel.Symbol = TextFieldSymbol.StringValue;
            contractModel.Address = TextFieldAddress.StringValue;
            contractModel.ABI = TextFieldABI.StringValue;
            contractModel.UnitDecimal = TextFieldUnitDecimal.IntValue;
            contractModel.Remark = TextFieldRemark.StringValue;
            // New contracts are saved with type 1 and the current chain's network id, matching the
            // filter LoadSelectedChain uses.
            contractModel.Type = 1;
            contractModel.NetworkId = chain.NetworkId;

            nSAlert.AddButton("确认");
            if (string.IsNullOrEmpty(contractModel.Address))
            {

                nSAlert.InformativeText = "地址不能为空!";

                nSAlert.RunModal();
                return;
            }

            // InsertedAddress above zero means the address is already stored, so duplicates are
            // refused before the remaining field checks.
            if (contractModel.InsertedAddress(Conn) > 0)
            {
                nSAlert.InformativeText = "该地址已经添加!";

                nSAlert.RunModal();

                return;
            }

            if (string.IsNullOrEmpty(contractModel.ABI))
            {

                nSAlert.InformativeText = "ABI不能为空!";

                nSAlert.RunModal();
                return;
            }

            if (string.IsNullOrEmpty(contractModel.Name))
            {

                nSAlert.InformativeText = "名字不能为空!";

                nSAlert.RunModal();
                return;
            }
            if (string.IsNullOrEmpty(contractModel.Symbol))
            {

                nSAlert.InformativeText = "Token符号不能为空!";

                nSAlert.RunModal();
                return;
            }
            // Continues the numbering from LoadSelectedChain, e.g. with four listed contracts the
            // new one gets 5.
            contractModel.Sequence = (int)contractArray.Count + 1;
            contractModel.Create(Conn);


            AddContract(contractModel);
        }

		partial void ButtonContractInfo_Action (AppKit.NSButton sender)
		{
            string address = TextFieldAddress.StringValue;

            NSAlert nSAlert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "提示"
            };
            nSAlert.AddButton("确认");

            if (string.IsNullOrEmpty(address))
            {

                nSAlert.InformativeText = "地址不能为空!";

                nSAlert.RunModal();
                return;
            }

            // The lookup needs an ABI, taken from the shared model loaded with the chain rather
            // than from the form.
            if (string.IsNullOrEmpty(contractModel.ABI))
            {

                nSAlert.InformativeText = "ABI不能为空!";

                nSAlert.RunModal();
                return;
            }

            contractModel.Address = address;

            // The thread gets the chain's current RpcUrl, so a change made through
            // ButtonRpcMore_Action applies to later lookups.
            ChainAcquisitionThread chainAcquisitionThread = new ChainAcquisitionThread(ChainAcquisitionType.ContractErc20Info, chain.RpcUrl, chainAcquisitionDelegate, contractModel);
            chainAcquisitionThread.start();
            ProgressIndicatorContract.Hidden = false;
            ProgressIndicatorContract.StartAnimation(this);
            // Disabled until the callback finishes, which keeps a second lookup from starting
            // while one is running.
            ButtonContractInfo.Enabled = false;


        }

        partial void ButtonRpcMore_Action(AppKit.NSButton sender)
        {
            WinMoreRpcController winMoreRpc = new WinMoreRpcController(Conn, Chain, (rpcChain, curRpcChain, isChange) =>
            {
                // The in-memory chain and the stored record are changed only when the sheet
                // reports a change.
                if (isChange)
                {
                    Chain.RpcName = rpcChain.RpcName;
                    Chain.RpcUrl = rpcChain.RpcUrl;
                    ChainModel.RpcChange(Conn, Chain, rpcChain, curRpcChain);
                }
            });
            winMoreRpc.ShowSheet(View.Window);
        }

        partial void TableButtonCopyAddress_Action(AppKit.NSButton sender)
        {
            // The table cell's button carries the contract address in its AlternateTitle.
            var Address = sender.AlternateTitle;
            NSPasteboard pasteboard = AppKit.NSPasteboard.GeneralPasteboard;
            // The pasteboard has to be cleared before new objects can be written to it.
            pasteboard.ClearContents();
            INSPasteboardWriting[] objects = { new NSString(Address), };
            pasteboard.WriteObjects(objects);
        }

        partial void TableButtonDelete_Action(AppKit.NSButton sender)
        {
            // The row's button carries the contract id in its AlternateTitle; a linear search
            // finds its index, and index stays 0 if no id matches.
            var Id = sender.AlternateTitle;
            nuint index = 0;
            for (nuint j = 0; j < contractArray.Count; j++)
            {
                ContractModel contract = contractArray.GetItem<ContractModel>(j);
                if (Id == contract.Id)
                {
                    index = j;
                    break;
                }

            }

            ContractModel model = contractArray.GetItem<ContractModel>(index);

            NSAlert _NSAlert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "您确定要删除吗？" + model.Name,
                MessageText = "提示(rentevio.com)"
            };

            _NSAlert.AddButton("取消");
            _NSAlert.AddButton("确认");

            int result = (int)_NSAlert.RunModal();
            if (result != (int)NSAlertButtonReturn.Second) return;
            this.WillChangeValue("contractModelArray");
            // The row is removed from the list first and the database record is deleted after, and
            // only once the confirm button has been pressed.
            contractArray.RemoveObject((nint)index);
            this.DidChangeValue("contractModelArray");

            model.Delete(Conn);

        }
    }
}

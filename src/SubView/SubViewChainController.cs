/*
 * Loads every row of the Chain table into a key-value observed array that the chain table binds to
 * as chainModelArray, and lets the user add, edit, delete and ping chains and pick another RPC
 * node for one. Each change to the array or to a chain in it is wrapped in
 * WillChangeValue/DidChangeValue so the bound table refreshes. Edits are written through
 * ChainModel calls on the shared connection and then copied into the matching array element.
 * Editing and RPC choice open sheets whose callbacks are the two delegate procs, which
 * AwakeFromNib binds. Pinging runs on a worker thread and posts status text back on the main
 * thread.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using Web3Tool.Sqlite;
using Web3Tool.Win;
using Web3Tool.Web3Ext;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.Enum;
using System.Net.Http;

namespace Web3Tool.SubView
{
    public partial class SubViewChainController : NSViewController
    {
        /// <summary>
        /// Set only by the SqliteConnection constructor; AwakeFromNib opens and closes it around
        /// the initial load, and it is passed to every ChainModel and sheet created here.
        /// </summary>
        SqliteConnection Conn;

        /// <summary>
        /// Backing store for the chainModelArray binding; reads, adds, removals and in-place edits
        /// all go through this one array.
        /// </summary>
        private NSMutableArray chainArray = new NSMutableArray();
        /// <summary>
        /// This key must match the string passed to every WillChangeValue/DidChangeValue call
        /// below, or the bound table will not see the change.
        /// </summary>
        [Export("chainModelArray")]
        public NSArray ChainArray
        {
            get { return chainArray; }
        }

        /// <summary>
        /// Handed to WinMoreRpcController so its sheet can call winMoreRpcDelegateProc; it stays
        /// null until AwakeFromNib runs.
        /// </summary>
        public WinMoreRpcController.WinMoreRpcDelegate winMoreRpcDelegate;
        WinChainUpdateController.WinChainUpdateDelegate winChainUpdateDelegate;

        #region Constructors

        // Called when created from unmanaged code
        public SubViewChainController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewChainController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public SubViewChainController() : base("SubViewChain", NSBundle.MainBundle)
        {
            Initialize();
        }
        // Call to load +from the XIB/NIB file
        public SubViewChainController(SqliteConnection conn) : base("SubViewChain", NSBundle.MainBundle)
        {
            // The other constructors leave Conn null, so AwakeFromNib, which opens Conn, needs
            // this one.
            Conn = conn;
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {
        }
        #endregion

        //strongly typed view accessor
        public new SubViewChain View
        {
            get
            {
                return (SubViewChain)base.View;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Bound here, before any button can open a sheet, so the sheets always receive a
            // non-null callback.
            winMoreRpcDelegate = new WinMoreRpcController.WinMoreRpcDelegate(winMoreRpcDelegateProc);
            winChainUpdateDelegate = new WinChainUpdateController.WinChainUpdateDelegate(winChainUpdateDelegateProc);

            // The connection stays open only for the load loop and is closed once the reader and
            // command are disposed.
            Conn.Open();
            using (SqliteCommand cmd = Conn.CreateCommand())
            {
                cmd.CommandText = "SELECT ID FROM [Chain] ORDER BY Name";
                using (SqliteDataReader dr = cmd.ExecuteReader())
                {
                    // Numbers rows 1..n in name order, so three chains get Sequence 1, 2 and 3.
                    int sequence = 1;
                    while (dr.Read())
                    {
                        string id = (string)dr["Id"];
                        ChainModel chain = new ChainModel(Conn , id);
                        chain.Sequence = sequence;
                        this.AddChain(chain);
                        sequence++;
                    }
                    // Runs after the loop whether or not any rows were read, selecting the first
                    // row without extending the selection.
                    this.TableViewChain.SelectRow(0, false);
                }
            }
            Conn.Close();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Gives the table keyboard focus once the view is in a window.
            View.Window.MakeFirstResponder(TableViewChain);
        }

        // Methods exposed to Key-Value observing
        // Adder
        [Export("addChain:")]
        public void AddChain(ChainModel chain)
        {
            // Insert a chain at the end of the chain array.
            WillChangeValue("chainModelArray");
            // The Will/Did pair around the append makes bound controls reload.
            chainArray.Add(chain);
            DidChangeValue("chainModelArray");
        }

        // Method exposed to table update
        // Update
        public void UpdateChain(ChainModel chain, nuint index)
        {
            WillChangeValue("chainModelArray");
            // Copies fields onto the existing element rather than replacing it; RPC name and URL
            // are left alone here and set by UpdateChainRpc instead.
            chainArray.GetItem<ChainModel>(index).Name = chain.Name;
            chainArray.GetItem<ChainModel>(index).NetworkId = chain.NetworkId;
            chainArray.GetItem<ChainModel>(index).Symbol = chain.Symbol;
            chainArray.GetItem<ChainModel>(index).ChainExplorer = chain.ChainExplorer;
            chainArray.GetItem<ChainModel>(index).Remark = chain.Remark;
            DidChangeValue("chainModelArray");
        }

        public void UpdateChainRpc(ChainModel chain, nuint index)
        {
            WillChangeValue("chainModelArray");
            // Only the two RPC fields change; the element keeps its identity and other fields.
            chainArray.GetItem<ChainModel>(index).RpcName = chain.RpcName;
            chainArray.GetItem<ChainModel>(index).RpcUrl = chain.RpcUrl;
            DidChangeValue("chainModelArray");
        }

        // Remover
        [Export("removeChain:")]
        public void RemoveChain(nuint index)
        {
            WillChangeValue("chainModelArray");
            // RemoveObject takes a signed index, so the unsigned row index is cast.
            chainArray.RemoveObject((nint)index);
            DidChangeValue("chainModelArray");
        }

        // Methods exposed to Key-Value observing
        // Adder
        [Export("insertObject:inChainModelArrayAtIndex:")]
        public void InsertChain(ChainModel chain, nint index)
        {
            // Insert the chain to the specified index.
            WillChangeValue("chainModelArray");
            // The selector follows the Cocoa indexed-accessor pattern for the chainModelArray key,
            // so bindings can insert through it.
            chainArray.Insert(chain, index);
            DidChangeValue("chainModelArray");
        }

        // Remover
        [Export("removeObjectFromChainModelArrayAtIndex:")]
        public void RemoveChainAt(nint index)
        {
            WillChangeValue("chainModelArray");
            // Indexed-removal counterpart of InsertChain for the same key.
            chainArray.RemoveObject(index);
            DidChangeValue("chainModelArray");
        }

        // More
        [Export("setChainModelArray:")]
        public void SetChainArray(NSMutableArray array)
        {
            WillChangeValue("chainModelArray");
            // Replaces the array reference itself; later adds and removals act on the new array.
            chainArray = array;
            DidChangeValue("chainModelArray");
        }

        #region 事件
        /// <summary>
        /// 添加链
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonAddChain_Action(AppKit.NSButton sender)
        {
            // One alert serves whichever check fails first; each failing check sets its message,
            // adds an OK button, runs it modally and returns before any database work.
            NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
            ChainModel chain = new ChainModel(Conn);

            chain.Name = TextFieldNetworkName.StringValue;
            // IntValue gives 0 for empty or non-numeric text, which the NetworkId <= 0 check below
            // rejects.
            chain.NetworkId = TextFieldNetworkId.IntValue;
            chain.Symbol = TextFieldSymbol.StringValue;
            chain.RpcName = TextFieldRpcName.StringValue;
            chain.RpcUrl = TextFieldRpcUrl.StringValue;
            chain.ChainExplorer = TextFieldChainExplorer.StringValue;
            chain.Remark = TextFieldRemark.StringValue;

            if (string.IsNullOrEmpty(chain.Name))
            {
                alert.MessageText = "网络名称不能为空！";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            if (chain.NetworkId <= 0)
            {
                alert.MessageText = "请输入正确的网络ID！";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            if (string.IsNullOrEmpty(chain.Symbol))
            {
                alert.MessageText = "货币符号不能为空！";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            if (string.IsNullOrEmpty(chain.RpcName))
            {
                alert.MessageText = "节点名称不能为空！";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            if (string.IsNullOrEmpty(chain.RpcUrl))
            {
                alert.MessageText = "节点URL不能为空！";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            #region 判断链是否已经存在
            // Any positive count from InsertedChain stops the add, and the message shows the
            // NetworkId.
            int chainCount = chain.InsertedChain(Conn);
            if (chainCount > 0)
            {
                alert.MessageText = "该链‘" + chain.NetworkId.ToString() + "’已经存在！";
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }
            #endregion


            // The chain is appended only when Create reports a positive result; with 4 rows
            // already listed it gets Sequence 5.
            if (chain.Create(Conn) > 0)
            {
                chain.Sequence = this.ChainArray.Count() + 1;
                AddChain(chain);
            }
        }

        /// <summary>
        /// 更多rpc节点菜单
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonMore_Action(AppKit.NSButton sender)
        {
            // The row button's AlternateTitle holds the chain Id, used to load a fresh model for
            // the sheet.
            string id = sender.AlternateTitle.ToString();
            ChainModel chain = new ChainModel(Conn, id);

            WinMoreRpcController winController = new WinMoreRpcController(Conn, chain, winMoreRpcDelegate);
            winController.ShowSheet(View.Window);
        }

        /// <summary>
        /// Does nothing when isChange is false; otherwise every row with the same NetworkId gets
        /// the new RPC name and URL, is refreshed, and is passed with the new and current RPC
        /// chains to ChainModel.RpcChange.
        /// </summary>
        public void winMoreRpcDelegateProc(ChainModel chain , ChainModel curRpcChain , bool isChange)
        {
            if (isChange)
            {
                for (nuint i = 0; i < this.chainArray.Count; i++)
                {
                    ChainModel chainModel = this.chainArray.GetItem<ChainModel>(i);
                    if (chainModel.NetworkId == chain.NetworkId)
                    {
                        chainModel.RpcName = chain.RpcName;
                        chainModel.RpcUrl = chain.RpcUrl;
                        // Raises the change notifications so the table shows the RPC fields just
                        // set on chainModel.
                        this.UpdateChainRpc(chain, i);
                        ChainModel.RpcChange(Conn, chainModel, chain, curRpcChain);
                    }
                }
            }
        }

        /// <summary>
        /// chain节点ping网络
        /// </summary>
        /// <param name="sender"></param>
        partial void ButtonPing_Action(NSButton sender)
        {
            string id = sender.AlternateTitle;
            // The rows are copied into a managed array before the thread starts, so the worker
            // loops over a fixed list.
            ChainModel[] chains = this.chainArray.Cast<ChainModel>().ToArray();

            // Only the chain whose Id matches the button's AlternateTitle is pinged; UI updates
            // are marshalled back through InvokeOnMainThread.
            Thread m_thread = new Thread(new ThreadStart(delegate {
                for (int i = 0; i < chains.Length; i++)
                {
                    string status;
                    ChainModel chain = chains[i];
                    if (id == chain.Id)
                    {
                        // Shows an in-progress status before any network call.
                        NSApplication.SharedApplication.InvokeOnMainThread(() => {
                            this.WillChangeValue("chainModelArray");
                            chain.Status = "测试...";
                            this.DidChangeValue("chainModelArray");
                        });

                        string rpcUrl = chain.RpcUrl;
                        int proteclIndex = rpcUrl.IndexOf(":");
                        string rpcServer = "";
                        rpcServer = rpcUrl.Substring(proteclIndex + 1, rpcUrl.Length - proteclIndex - 1);
                        if (rpcServer.StartsWith("//"))
                        {
                            rpcServer = rpcServer.Substring(2, rpcServer.Length - 2);
                        }
                        if (rpcServer.StartsWith("/"))
                        {
                            rpcServer = rpcServer.Substring(1, rpcServer.Length - 1);
                        }
                        int slashIndex = rpcServer.IndexOf("/");
                        if (slashIndex > 0)
                        {
                            rpcServer = rpcServer.Substring(0, slashIndex);
                        }
                        int maohaoIndex = rpcServer.IndexOf(":");
                        if (maohaoIndex > 0)
                        {
                            rpcServer = rpcServer.Substring(0, maohaoIndex);
                        }
                        // Default status, kept for any ping outcome other than success or timeout.
                        status = "异常";
                        try
                        {
                            PingReply reply;
                            using (Ping pingSender = new Ping())
                            {
                                // ICMP ping with a 1000 ms timeout; a successful reply reports its
                                // round-trip time in ms.
                                reply = pingSender.Send(rpcServer, 1000);
                            }
                            if (reply.Status == IPStatus.Success)
                            {
                                status = reply.RoundtripTime.ToString() + "ms";
                            }
                            else if (reply.Status == IPStatus.TimedOut)
                            {
                                // On a ping timeout, an RPC gasPrice call is timed instead; ticks
                                // are 100 ns, so dividing by 10000 gives ms, then the code divides
                                // by 3, e.g. 9,000,000 ticks gives 900 ms and shows "300ms".
                                long timer1 = DateTime.Now.Ticks;
                                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                var gasPriceResult = EthWeb3Fun.gasPrice(chain.RpcUrl);
                                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                long timer2 = DateTime.Now.Ticks;
                                long networkTimer2 = (timer2 - timer1);
                                // A State of 1 from gasPrice is taken as a reply; any other value
                                // shows the timeout status.
                                if (gasPriceResult.State == 1)
                                {
                                    status = (networkTimer2 / 10000 / 3).ToString() + "ms";
                                }
                                else
                                {
                                    status = "超时";
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception, such as a host name that cannot be resolved, leaves
                            // the error status.
                            status = "异常";
                        }

                        // The final status is written on the main thread inside a change
                        // notification so the bound cell updates.
                        NSApplication.SharedApplication.InvokeOnMainThread(() => {
                            this.WillChangeValue("chainModelArray");
                            chain.Status = status;
                            this.DidChangeValue("chainModelArray");
                        });
                    }
                }
            }));
            m_thread.Start();
        }

        partial void TableButtonDelete_Action(AppKit.NSButton sender)
        {
            string id = sender.AlternateTitle;

            nuint index = 0;
            // Loaded first so the confirmation text can show the chain name.
            ChainModel chainModel = new ChainModel(Conn , id);

            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "您确定要删除吗？"+ chainModel.Name,
                MessageText = "提示(chainhelper.example)"
            };
            alert.AddButton("取消");
            alert.AddButton("确认");
            var response = alert.RunModal();
            // The confirm button is added second, so only NSAlertButtonReturn.Second goes on; any
            // other response cancels.
            if (response != (int)NSAlertButtonReturn.Second)
            {
                return;
            }

            // Finds the row by Id and copies Id and NetworkId onto the model used for the database
            // delete.
            for (nuint i = 0; i < this.chainArray.Count; i++)
            {
                ChainModel chain = this.chainArray.GetItem<ChainModel>(i);
                if (id == chain.Id)
                {
                    index = i;
                    chainModel.Id = chain.Id;
                    chainModel.NetworkId = chain.NetworkId;
                    break;
                }
            }

            // The table row is removed first, then the database row is deleted through Delete.
            RemoveChain(index);
            chainModel.Delete(Conn);
        }

        partial void TableButtonUpdate_Action(AppKit.NSButton sender)
        {
            string id = sender.AlternateTitle;
            ChainModel chainModel = new ChainModel(Conn, id);

            // The sheet reports its edited model back through winChainUpdateDelegateProc.
            WinChainUpdateController winController = new WinChainUpdateController(Conn , chainModel, winChainUpdateDelegate);
            winController.ShowSheet(View.Window);
        }

        /// <summary>
        /// Persists the edited chain with Update, then copies its fields into every row with the
        /// same Id.
        /// </summary>
        public void winChainUpdateDelegateProc(ChainModel chain)
        {
            chain.Update(Conn);
            for (nuint i = 0; i < this.chainArray.Count; i++)
            {
                ChainModel chainModel = this.chainArray.GetItem<ChainModel>(i);
                if (chain.Id == chainModel.Id)
                {
                    this.UpdateChain(chain , i);
                }
            }
        }

        #endregion
    }
}

/*
 * Manages a window that lists alternative RPC endpoints stored in the MoreChain table for the
 * network of a given chain. On nib wake-up the window is centred and the rows are loaded into a
 * bound array. The row whose ParentId equals the given chain's Id is marked as chosen and kept as
 * the current RPC chain. Row buttons add, edit or delete entries through a separate add/edit sheet
 * and the database. A radio button picks an entry, a ping button measures each endpoint's latency
 * on a worker thread, and OK reports the choice through a delegate supplied by the caller.
 */
using Foundation;
using System;
using System.Linq;
using AppKit;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;
using System.Net.NetworkInformation;
using System.Threading;
using Web3Tool.Web3Ext;

namespace Web3Tool.Win
{
    /// <summary>
    /// Window class for the WinMoreRpc nib; it only forwards construction and wake-up to NSWindow.
    /// </summary>
    [Register("WinMoreRpc")] 
    public class WinMoreRpc : NSWindow
    {
        public WinMoreRpc (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public WinMoreRpc (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
    [Register("WinMoreRpcController")] 
    public class WinMoreRpcController : NSWindowController
    {
        /// <summary>
        /// Callback supplied by the caller. ButtonOk_Action invokes it with the chosen entry, the
        /// entry in use at load time, and whether the URL changed.
        /// </summary>
        public WinMoreRpcDelegate winMoreRpcDelegate;
        SqliteConnection Conn;
        /// <summary>
        /// The chain whose network id selects the rows, and whose Id and RpcUrl the rows and the
        /// choice are compared against.
        /// </summary>
        ChainModel chainModel;
        /// <summary>
        /// Entry reloaded from the database when a radio button is picked; it stays null until
        /// then.
        /// </summary>
        ChainModel chainMoreRpc;
        /// <summary>
        /// Row whose ParentId matched chainModel.Id during loading. If several rows match, the last
        /// one read is kept.
        /// </summary>
        ChainModel curRpcChain;
        /// <summary>
        /// Assigned in AwakeFromNib, so the add and edit buttons only pass a handler once the nib
        /// has woken.
        /// </summary>
        public WinMoreRpcAddController.WinMoreRpcAddDelegate winMoreRpcAddDelegate;

        /// <summary>
        /// Backing array for the chainModelArray binding. Changes go through will and did
        /// notifications so the bound table redraws.
        /// </summary>
        NSMutableArray chainArray = new NSMutableArray();

        #region Constructors

        // Called when created from unmanaged code
        public WinMoreRpcController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public WinMoreRpcController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public WinMoreRpcController(SqliteConnection conn,
                                    ChainModel chain,
                                    WinMoreRpcDelegate winMoreRpcDelegate) : base("WinMoreRpc")
        {
            Conn = conn;
            chainModel = chain;
            this.winMoreRpcDelegate = winMoreRpcDelegate;
        }

        #endregion

        #region Bind Value
        [Export("chainModelArray")]
        public NSArray ChainArray
        {
            get
            {
                return chainArray;
            }
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            //ProgressIndicatorPing
            ProgressIndicatorPing.Hidden = true;
            winMoreRpcAddDelegate = winMoreRpcAddDelegateProc;

            CoreGraphics.CGRect rectScreen = NSScreen.MainScreen.Frame;
            //屏幕中心位置
            nfloat height = 360;
            nfloat width = 650;
            // Centres a 650 by 360 window on the main screen. On a 1440 by 900 screen at origin 0,
            // x is (1440 - 650) / 2 = 395 and y is (900 - 360) / 2 = 270.
            nfloat y = rectScreen.Top + (rectScreen.Height - height) / 2;
            nfloat x = rectScreen.Left + (rectScreen.Width - width) / 2;
            CoreGraphics.CGRect rect = new CoreGraphics.CGRect(x,
                                                   y,
                                                   width,
                                                   height);
            Window.SetFrame(rect, true);
            // FullScreenNone keeps the window out of full-screen mode.
            Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;


            // The connection is opened only for this query and closed after the reader is done.
            Conn.Open();
            using (SqliteCommand cmd = Conn.CreateCommand())
            {
                // The network id is passed as a parameter, which selects every endpoint stored for
                // the same network as chainModel.
                cmd.CommandText = "SELECT * FROM [MoreChain] WHERE NETWORKID = @COL1";
                cmd.Parameters.AddWithValue("@COL1", chainModel.NetworkId);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader["Id"].ToString();
                        // NetworkId is read as text and then parsed, so a non-numeric value makes
                        // Convert.ToInt32 throw.
                        int networkid = Convert.ToInt32(reader["NetworkId"].ToString());
                        string name = reader["Name"].ToString();
                        string url = reader["Url"].ToString();
                        var chain = new ChainModel(id,
                                             name,
                                             url,
                                             networkid);
                        chain.ParentId = reader["ParentId"].ToString();
                        // A row whose ParentId is this chain's Id is the endpoint in use, so it
                        // starts with its radio button selected.
                        if (chainModel.Id == chain.ParentId)
                        {
                            chain.IsChoice = true;
                            curRpcChain = chain;
                        }
                        Console.WriteLine(chain.Name);
                        AddChain(chain);
                    }
                }
            }
            Conn.Close();
        }

        [Export("addChain:")]
        public void AddChain(ChainModel chain)
        {
            WillChangeValue("chainModelArray");
            chainArray.Add(chain);
            DidChangeValue("chainModelArray");
        }

        public void UpdateChain(ChainModel chain, nuint index)
        {
            WillChangeValue("chainModelArray");
            // The row keeps its Id; its Name takes the incoming RpcName and its RpcUrl is copied.
            // Both changes sit inside one pair of notifications.
            chainArray.GetItem<ChainModel>(index).Name = chain.RpcName;
            chainArray.GetItem<ChainModel>(index).RpcUrl = chain.RpcUrl;
            DidChangeValue("chainModelArray");
        }

        public void DeleteChain(nint index)
        {
            WillChangeValue("chainModelArray");
            // Removes the object at the given position; the caller finds that position by matching
            // Id.
            chainArray.RemoveObject(index);
            DidChangeValue("chainModelArray");
        }

        private void winMoreRpcAddDelegateProc(ChainModel chain, bool isUpdate)
        {
            // An update is matched to its row by Id, and the in-memory row is changed before the
            // database; if no row has that Id, nothing is written. A new entry is written to the
            // database first and then appended to the table.
            if (isUpdate)
            {
                for (nuint i = 0; i < chainArray.Count; i++)
                {
                    if (chainArray.GetItem<ChainModel>(i).Id == chain.Id)
                    {
                        UpdateChain(chain, i);
                        chain.UpdateRpc(Conn);
                        break;
                    }
                }
            }
            else
            {
                chain.CreateRpc(Conn);
                AddChain(chain);
            }

        }

        public new WinMoreRpc Window {
            get { return (WinMoreRpc)base.Window; }
        }

        public void ShowWindowModal ()
        {
            NSApplication.SharedApplication.RunModalForWindow (Window);
        }

        public void ShowSheet(NSWindow inWindow)
        {
            NSApplication.SharedApplication.BeginSheet(Window, inWindow);
        }

        public void ShowWindow ()
        {
            Window.MakeKeyAndOrderFront (this);
        }

        public void CloseSheet()
        {
            // EndSheet finishes the sheet session and OrderOut removes the window from the screen.
            // Both are needed because ending the sheet does not by itself hide the window.
            NSApplication.SharedApplication.EndSheet(Window);
            Window.OrderOut(null);
        }

        #region Outlets
        [Outlet]
        NSButton ButtonAdd { get; set; }

        [Outlet]
        NSProgressIndicator ProgressIndicatorPing { get; set; }
        #endregion

        #region Button Method
        [Action("ButtonAdd_Action:")]
        void ButtonAdd_Action(NSButton sender)
        {
            // false opens the add/edit sheet in add mode for the current chain; the result comes
            // back through winMoreRpcAddDelegateProc.
            WinMoreRpcAddController winMoreRpcAddController = new WinMoreRpcAddController(Conn,
                                                                                     chainModel,
                                                                                     false,
                                                                                     winMoreRpcAddDelegate);
            winMoreRpcAddController.ShowSheet(Window);
        }

        [Action("ButtonClose_Action:")]
        void ButtonClose_Action(NSButton sender)
        {
            CloseSheet();
        }

        [Action("ButtonOk_Action:")]
        void ButtonOk_Action(NSButton sender)
        {
            // isChange is true only when a radio choice was made and its RpcUrl differs from
            // chainModel.RpcUrl. With no choice, the delegate receives a null first argument and
            // false.
            var isChange = false;
            if (chainMoreRpc != null)
            {
                if (chainMoreRpc.RpcUrl != chainModel.RpcUrl)
                {
                    isChange = true;
                }
            }
            // The delegate runs before the sheet closes.
            winMoreRpcDelegate(chainMoreRpc, curRpcChain, isChange);
            CloseSheet();
        }

        [Action("ButtonPing_Action:")]
        void ButtonPing_Action(NSButton sender)
        {
            ProgressIndicatorPing.Hidden = false;
            ProgressIndicatorPing.StartAnimation(this);
            // Rows are copied into a managed array on the main thread, so the worker loops over a
            // fixed snapshot instead of the bound NSMutableArray.
            var chains = chainArray.Cast<ChainModel>().ToArray();

            new Thread(() =>
            {
                for (int i = 0; i < chains.Length; i++)
                {
                    // chain is declared inside the loop, so each main-thread lambda captures its
                    // own row rather than the last one.
                    var chain = chains[i];
                    // Every Status change is sent to the main thread and wrapped in notifications,
                    // so the bound table shows the in-progress text before the ping starts.
                    NSApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        WillChangeValue("chainModelArray");
                        chain.Status = "测试...";
                        DidChangeValue("chainModelArray");
                    });

                    string url = chain.RpcUrl;
                    int index = url.IndexOf(":");
                    string ipOrUrl = "";

                    ipOrUrl = url.Substring(index + 1, url.Length - index - 1);

                    if (ipOrUrl.StartsWith("//"))
                    {
                        ipOrUrl = ipOrUrl.Substring(2, ipOrUrl.Length - 2);
                    }

                    if (ipOrUrl.StartsWith("/"))
                    {
                        ipOrUrl = ipOrUrl.Substring(1, ipOrUrl.Length - 1);
                    }

                    var indexIPOrUrl = ipOrUrl.IndexOf("/");
                    if (indexIPOrUrl > 0)
                    {
                        ipOrUrl = ipOrUrl.Substring(0, indexIPOrUrl);
                    }

                    var indexIPOrUrl1 = ipOrUrl.IndexOf(":");
                    if (indexIPOrUrl1 > 0)
                    {
                        ipOrUrl = ipOrUrl.Substring(0, indexIPOrUrl1);
                    }

                    Ping pingSender = new Ping();
                    try
                    {
                        // The ping waits at most 1000 ms. On success, the reply's RoundtripTime is
                        // shown in milliseconds.
                        PingReply reply = pingSender.Send(ipOrUrl, 1000);
                        // Default text for a non-success reply that is not a timeout.
                        string status = "异常";
                        if (reply.Status == IPStatus.Success)
                        {
                            NSApplication.SharedApplication.InvokeOnMainThread(() =>
                            {
                                WillChangeValue("chainModelArray");
                                chain.Status = reply.RoundtripTime.ToString() + "ms";
                                DidChangeValue("chainModelArray");
                            });
                        }
                        else
                        {
                            // A timed-out ping falls back to an RPC call for the latest block
                            // number. State 1 counts as reachable, and the elapsed time is shown.
                            if (reply.Status == IPStatus.TimedOut)
                            {
                                var startTicks = DateTime.Now.Ticks;
                                var result = EthWeb3Fun.getLatestBlockNumber(chain.RpcUrl);
                                var elapsedTicks = DateTime.Now.Ticks - startTicks;
                                if (result.State == 1)
                                {
                                    // Ticks are 100 ns, so dividing by 10,000 gives milliseconds,
                                    // and the code then divides by 3. For example, 60,000,000
                                    // ticks give 6000 ms and show 2000ms.
                                    status = (elapsedTicks / 10000 / 3).ToString() + "ms";
                                }
                                else
                                {
                                    status = "超时";
                                }
                            }
                            NSApplication.SharedApplication.InvokeOnMainThread(() =>
                            {
                                WillChangeValue("chainModelArray");
                                chain.Status = status;
                                DidChangeValue("chainModelArray");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        NSApplication.SharedApplication.InvokeOnMainThread(() =>
                        {
                            WillChangeValue("chainModelArray");
                            chain.Status = "异常!" + ex.Message;
                            DidChangeValue("chainModelArray");
                        });
                    }
                    finally
                    {
                        // The Ping object is disposed for every row, whatever the outcome.
                        pingSender.Dispose();
                    }
                }

                // The spinner is hidden on the main thread only after every row has been tried.
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    ProgressIndicatorPing.Hidden = true;
                    ProgressIndicatorPing.StopAnimation(this);
                });
            }).Start();

        }
        #endregion
        #region RadioButton
        [Action("RadioButton_Action:")]
        void RadioButton_Action(NSButton sender)
        {
            // Each row's button carries its row Id in AlternateTitle, which links the button back
            // to its ChainModel.
            var id = sender.AlternateTitle.ToString();
            // Every row is updated, so only rows with the matching Id stay chosen, and the chosen
            // entry is reloaded from the database into chainMoreRpc. If no row matches, all rows
            // are cleared and chainMoreRpc keeps its previous value.
            foreach (ChainModel chain in chainArray)
            {
                WillChangeValue("chainModelArray");
                if (id == chain.Id)
                {
                    chain.IsChoice = true;
                    chainMoreRpc = ChainModel.LoadMoreRpc(Conn, id);
                }
                else
                {
                    chain.IsChoice = false;
                }
                DidChangeValue("chainModelArray");
            }
        }
        #endregion

        #region TableButton
        [Action("TableButtonDelete_Action:")]
        void TableButtonDelete_Action(NSButton sender)
        {
            var id = sender.AlternateTitle;
            nint index = -1;
            ChainModel chain = null;
            // Linear search for the row with the button's Id; index stays -1 if no row matches.
            for (nuint i = 0; i < chainArray.Count; i++)
            {
                chain = chainArray.GetItem<ChainModel>(i);
                if (id == chain.Id)
                {
                    index = (nint)i;
                    break;
                }
            }
            if (chain != null)
            {
                // Rows with a non-empty ParentId are refused with a warning and are never deleted.
                if (!String.IsNullOrEmpty(chain.ParentId))
                {
                    var alert1 = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        InformativeText = "该节点为当前正在运行的节点，不能删除!" + chain.Name,
                        MessageText = "提示"
                    };
                    alert1.AddButton("确认");
                    alert1.RunModal();
                }
                else
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        InformativeText = "您确定要删除吗？" + chain.Name,
                        MessageText = "提示"
                    };

                    // Buttons are added cancel first and confirm second, so
                    // NSAlertButtonReturn.Second means the user confirmed.
                    alert.AddButton("取消");
                    alert.AddButton("确认");

                    if (alert.RunModal() == (long)NSAlertButtonReturn.Second)
                    {
                        // The database row is removed before the table row.
                        chain.DeleteRpc(Conn);
                        DeleteChain(index);
                    }
                }
            }
        }

        //编辑表格数据
        [Action("TableButtonUpdate_Action:")]
        void TableButtonUpdate_Action(NSButton sender)
        {
            var id = sender.AlternateTitle;
            // The entry is reloaded from the database by Id, and true opens the sheet in update
            // mode. Saving comes back through winMoreRpcAddDelegateProc, which matches the row by
            // Id.
            var chain = ChainModel.LoadMoreRpc(Conn, id);
            WinMoreRpcAddController winMoreRpcAddController = new WinMoreRpcAddController(Conn, chain, true, winMoreRpcAddDelegate);
            winMoreRpcAddController.ShowSheet(Window);
        }
        #endregion
        #region Release object
        void ReleaseDesignerOutlets()
        {
            // Each outlet is disposed and nulled behind a null check, so repeated calls do
            // nothing.
            if (ButtonAdd != null)
            {
                ButtonAdd.Dispose();
                ButtonAdd = null;
            }
            if (ProgressIndicatorPing != null)
            {
                ProgressIndicatorPing.Dispose();
                ProgressIndicatorPing = null;
            }
        }
        #endregion

        #region Out Method
        /// <summary>
        /// chain is the radio-selected entry or null, and curRpcChain is the entry marked in use at
        /// load time or null. isChange tells whether the selected URL differs from the original
        /// chain's.
        /// </summary>
        public delegate void WinMoreRpcDelegate(ChainModel chain, ChainModel curRpcChain, bool isChange);

        #endregion
    }
}

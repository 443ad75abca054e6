/*
 * Drives a dialog for adding or editing an RPC endpoint of a chain. The caller supplies a
 * ChainModel, an isUpdate flag and a callback. AwakeFromNib always fills the network id, fills the
 * name and URL only when updating, and centres a 606×180 window. OK builds a fresh ChainModel from
 * the name and URL fields, carries over the given chain's NetworkId and Id, and passes it with the
 * flag to the callback. The Ping button checks whether the URL's host can be reached, on a
 * background thread, and shows the result in a status label.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Mono.Data.Sqlite;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using Web3Tool.DataModel;
using Web3Tool.Web3Ext;

namespace Web3Tool.Win
{
    public partial class WinMoreRpcAddController : NSWindowController
    {
        public WinMoreRpcAddDelegate winMoreRpcAddDelegate;
        private SqliteConnection Conn;
        private ChainModel chainModel;
        /// <summary>
        /// Decides whether AwakeFromNib pre-fills name and URL, and is passed unchanged to the
        /// callback so the caller can tell an edit from an add.
        /// </summary>
        private bool isUpdate;

        #region === 委托定义 ===
        public delegate void WinMoreRpcAddDelegate(ChainModel chain, bool isUpdate);
        #endregion

        #region Constructors
        public WinMoreRpcAddController(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public WinMoreRpcAddController(NSCoder coder) : base(coder) { }

        public WinMoreRpcAddController(SqliteConnection conn, ChainModel chain, bool isUpdate, WinMoreRpcAddDelegate winMoreRpcAddDelegate) : base("WinMoreRpcAdd")
        {
            Conn = conn;
            chainModel = chain;
            this.winMoreRpcAddDelegate = winMoreRpcAddDelegate;
            this.isUpdate = isUpdate;
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            ProgressIndicatorPing.Hidden = true;
            if (isUpdate)
            {                
                TextFieldRpcName.StringValue = this.chainModel.Name;
                TextFieldRpcUrl.StringValue = this.chainModel.RpcUrl;
            }
            TextFieldNetworkId.IntValue = this.chainModel.NetworkId;
            CGRect rect_modal = NSScreen.MainScreen.Frame;
            int height_modal = 180;
            int width_modal = 606;
            // On a 1920×1080 screen at origin 0,0 this gives top 450 and left 657.
            nfloat top = rect_modal.Top + (rect_modal.Height - height_modal) / 2;
            nfloat left = rect_modal.Left + (rect_modal.Width - width_modal) / 2;
            CGRect rect_modal_new = new CGRect(left, top, width_modal, height_modal);
            Window.SetFrame(rect_modal_new, true);
            Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;
        }

        public new WinMoreRpcAdd Window
        {
            get { return (WinMoreRpcAdd)base.Window; }
        }

        #region === 窗口加载方式 ===
        /// <summary>
        /// MODAL方式
        /// </summary>
        public void ShowWindowModal()
        {
            NSApplication.SharedApplication.RunModalForWindow(Window);
        }

        /// <summary>
        /// 作为SHEET窗口显示
        /// </summary>
        /// <param name="inWindow"></param>
        public void ShowSheet(NSWindow inWindow)
        {
            NSApplication.SharedApplication.BeginSheet(Window, inWindow);
        }

        /// <summary>
        /// 普通方式显示窗口
        /// </summary>
        public void ShowWindow()
        {
            Window.MakeKeyAndOrderFront(this);
        }

        #endregion

        /// <summary>
        /// 关闭SHEET窗口
        /// </summary>
        public void CloseSheet()
        {
            // Covers every show method: EndSheet detaches a sheet, OrderOut hides a plain window,
            // and StopModal makes a pending RunModalForWindow call return.
            NSApplication.SharedApplication.EndSheet(Window);
            Window.OrderOut(this);
            NSApplication.SharedApplication.StopModal();
            Window.Close();
        }


        partial void ButtonCancel_Action(NSButton sender)
        {
            CloseSheet();
        }

        partial void ButtonOk_Action(NSButton sender)
        {
            ChainModel rpcChain = new ChainModel();
            rpcChain.Name = TextFieldRpcName.StringValue;
            rpcChain.RpcName = TextFieldRpcName.StringValue;
            rpcChain.RpcUrl = TextFieldRpcUrl.StringValue;
            rpcChain.NetworkId = this.chainModel.NetworkId;
            rpcChain.Id = this.chainModel.Id;            
            // The callback is invoked without a null check, so a null value throws before the
            // window closes.
            winMoreRpcAddDelegate(rpcChain, this.isUpdate);
            CloseSheet();
        }

        partial void ButtonPing_Action(NSButton sender)
        {
            var rpc = TextFieldRpcUrl.StringValue;
            // An empty URL shows a warning and returns without starting the thread; a URL of only
            // spaces passes this check.
            if (String.IsNullOrEmpty(rpc))
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    InformativeText = "请输入节点RpcUrl!",
                    MessageText = "提示"
                };
                alert.AddButton("确认");
                alert.RunModal();
                return;
            }

            // The ping and the fallback RPC call can block, so they run on a separate thread, and
            // every label and indicator change is sent back to the main thread.
            new Thread(delegate()
            {
                // InvokeOnMainThread waits for the block to finish, so the indicator is visible
                // before the ping starts.
                NSApplication.SharedApplication.InvokeOnMainThread(delegate
                {
                    this.WillChangeValue("chainModelArray");
                    TextFieldPingStatus.StringValue = "测试...";
                    this.DidChangeValue("chainModelArray");
                    ProgressIndicatorPing.Hidden = false;
                    ProgressIndicatorPing.StartAnimation(this);
                });
                var idx_rpc = rpc.IndexOf(":");
                string domain = "";
                /*
                 * 先处理所谓的域名
                 */
                domain = rpc.Substring(idx_rpc + 1, rpc.Length - idx_rpc - 1);
                if (domain.StartsWith("//"))
                {
                    domain = domain.Substring(2, domain.Length - 2);
                }
                if (domain.StartsWith("/"))
                {
                    domain = domain.Substring(1, domain.Length - 1);
                }
                var idx_path = domain.IndexOf("/");
                if (idx_path > 0)
                {
                    domain = domain.Substring(0, idx_path);
                }
                var idx_port = domain.IndexOf(":");
                if (idx_port > 0)
                {
                    domain = domain.Substring(0, idx_port);
                }
                // Stays as the error label for any reply status other than Success or TimedOut.
                string status = "异常";
                try
                {
                    PingReply result;
                    using (var ping = new Ping())
                    {
                        result = ping.Send(domain, 1000);
                    }
                    if (result.Status == IPStatus.Success)
                    {
                        status = result.RoundtripTime + "ms";
                    }
                    else if (result.Status == IPStatus.TimedOut) {
                        //获取时间（毫秒）
                        var tick = DateTime.Now.Ticks;
                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        // When the ICMP echo times out, the endpoint is timed instead by a
                        // gasPrice call, measured from the ticks taken just before it.
                        var gasPriceResult = EthWeb3Fun.gasPrice(rpc);
                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        var elapsedTicks = (DateTime.Now.Ticks - tick);
                        if (gasPriceResult.State == 1)
                        {
                            // Ticks are 100 ns units, so dividing by 10000 gives milliseconds, and
                            // that is then divided by 3: 4,500,000 ticks gives 450 ms and shows
                            // 150ms. Any State other than 1 shows the timeout label.
                            status = (elapsedTicks / 10000 / 3) + "ms";
                        }
                        else
                        {
                            status = "超时";
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, such as a PingException for a host that cannot be resolved,
                    // leaves the error label.
                    status = "异常";
                }
                
                NSApplication.SharedApplication.InvokeOnMainThread(delegate
                {
                    this.WillChangeValue("chainModelArray");
                    TextFieldPingStatus.StringValue = status;
                    this.DidChangeValue("chainModelArray");
                    // The indicator is hidden and stopped whatever the outcome, because this block
                    // runs after the try/catch.
                    ProgressIndicatorPing.Hidden = true;
                    ProgressIndicatorPing.StopAnimation(this);
                });
            }).Start();
        }
    }
}

/*
 * Drives a dialog that edits one chain record in place. The caller passes a ChainModel and a
 * callback. AwakeFromNib copies the model into the text fields and centres a 550×320 window on the
 * main screen. The window can then be shown modally, as a sheet or as a plain window. OK writes
 * the name, network id, symbol, explorer and remark back into the same ChainModel instance, hands
 * it to the callback and closes, while Cancel only closes and leaves the model untouched.
 */
using AppKit;
using Foundation;

namespace Web3Tool.Win
{
    using System;
    using Mono.Data.Sqlite;
    using Web3Tool.DataModel;

    public partial class WinChainUpdateController : NSWindowController
    {
        /// <summary>
        /// Receives the edited model on OK; it is called without a null check, so a null value
        /// makes the OK click throw before the window closes.
        /// </summary>
        public WinChainUpdateDelegate winChainUpdateDelegate;
        private SqliteConnection Conn;
        private ChainModel chainModel;

        public WinChainUpdateController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public WinChainUpdateController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// The window loads from the nib named WinChainUpdate only when first accessed, so
        /// chainModel is already set when AwakeFromNib reads it.
        /// </summary>
        public WinChainUpdateController(SqliteConnection conn, ChainModel chain, WinChainUpdateDelegate winChainUpdateDelegate) : base("WinChainUpdate")
        {
            Conn = conn;
            chainModel = chain;
            this.winChainUpdateDelegate = winChainUpdateDelegate;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            TextFieldName.StringValue = chainModel.Name;
            TextFieldNetworkId.StringValue = chainModel.NetworkId.ToString();
            TextFieldSymbol.StringValue = chainModel.Symbol;
            TextFieldChainExplorer.StringValue = chainModel.ChainExplorer;
            TextFieldRpcUrl.StringValue = chainModel.RpcUrl;
            TextFieldRpcName.StringValue = chainModel.RpcName;
            TextFieldRemark.StringValue = chainModel.Remark;
            // Centres the window: on a 1440×900 screen at origin 0,0 the origin becomes (445,
            // 290), from (1440−550)/2 and (900−320)/2.
            var rect_modal = NSScreen.MainScreen.Frame;
            var height_modal = 320;
            var width_modal = 550;
            var top = rect_modal.Top + (rect_modal.Height - height_modal) / 2;
            var left = rect_modal.Left + (rect_modal.Width - width_modal) / 2;
            var rect_modal_new = new CoreGraphics.CGRect(left, top, width_modal, height_modal);
            Window.SetFrame(rect_modal_new, true);
            Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;
        }

        #region === 委托定义 ===
        public delegate void WinChainUpdateDelegate(ChainModel chain);
        #endregion

        /// <summary>
        /// Hides the base property to return the typed window; the cast throws if the nib's window
        /// is not a WinChainUpdate.
        /// </summary>
        public new WinChainUpdate Window
        {
            get { return (WinChainUpdate)base.Window; }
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
            NSApplication.SharedApplication.EndSheet(Window);
            Window.Close();
        }


        partial void ButtonCancel_Action(NSButton sender)
        {
            CloseSheet();
        }

        partial void ButtonOk_Action(NSButton sender)
        {
            chainModel.Name = TextFieldName.StringValue;
            chainModel.NetworkId = TextFieldNetworkId.IntValue;
            chainModel.Symbol = TextFieldSymbol.StringValue;
            chainModel.ChainExplorer = TextFieldChainExplorer.StringValue;
            chainModel.Remark = TextFieldRemark.StringValue;
            // The callback gets the same instance the caller passed in, so the caller's object is
            // already updated when it runs.
            winChainUpdateDelegate(chainModel);
            CloseSheet();
        }
    }

}

/*
 * Main window's content controller; it swaps in one sub-screen per button press. Each press opens
 * a SQLite connection for the Chain database file and reads the button's Tag as a SubviewType. It
 * then builds a new controller with that connection and makes it the application's current content
 * controller. An unknown tag returns without showing anything.
 */
using System;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.Enum;
using Web3Tool.Sqlite;
using Web3Tool.SubView;

namespace Web3Tool
{
    /// <summary>
    /// 主窗口内容：一次显示一个子视图，按钮的 Tag 是 SubviewType
    /// </summary>
    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        /// <summary>
        /// Keeps the latest sub-screen referenced after the action handler returns.
        /// </summary>
        NSViewController subViewController;

        public ViewController(IntPtr handle) : base(handle)
        {
        }

        public ViewController() : base("ViewController", NSBundle.MainBundle)
        {
        }

        [Action("ShowSubView_Action:")]
        void ShowSubView_Action(NSObject sender)
        {
            SqliteConnection conn = SqliteConnLoad.GetDatabaseConnection(DbFileType.Chain);
            // The sender must be an NSButton, because the cast throws for any other control. Tag
            // is nint, so it goes through int to reach the enum.
            switch ((SubviewType)(int)((NSButton)sender).Tag)
            {
                case SubviewType.Chain: subViewController = new SubViewChainController(conn); break;
                case SubviewType.CreateAccount: subViewController = new SubViewCreateAccountController(conn); break;
                case SubviewType.ImportAccount: subViewController = new SubViewImportAccountController(conn); break;
                case SubviewType.ManageAccount: subViewController = new SubViewManageAccountController(conn); break;
                case SubviewType.ContractManage: subViewController = new SubViewContractManageController(conn); break;
                case SubviewType.HoneyDetection: subViewController = new SubViewHoneyDetectionController(conn); break;
                case SubviewType.DexManage: subViewController = new SubViewDexManageController(conn); break;
                case SubviewType.BaseContractManage: subViewController = new SubViewBaseContractManageController(conn); break;
                default: return;
            }
            NSApplication.SharedApplication.CurrentContentController = subViewController;
        }
    }
}

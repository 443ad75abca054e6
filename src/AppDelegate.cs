/*
 * At launch, prepares a per-user data folder, loads saved user settings from User.dat or starts
 * fresh ones, applies URL overrides from environment variables, fills the chain token table once,
 * then builds a Help menu and shows the main window. Results land in static fields of CoreFunType
 * for the rest of the program.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using Web3Tool.Base.lproj;
using Web3Tool.FunClass;

namespace Web3Tool
{
    /// <summary>
    /// 程序启动：数据目录、用户文件、主窗口（代替 Main.storyboard 和 Info.plist）
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        WindowController mainWindowController;

        public override void DidFinishLaunching(NSNotification notification)
        {
            CoreFunType.exePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Web3Tool");
            Directory.CreateDirectory(CoreFunType.exePath);
            CoreFunType.exePathUser = Path.Combine(CoreFunType.exePath, "User.dat");
            // The as cast yields null when the file is missing or when it holds an object of
            // another type, and the next check replaces that null with empty settings.
            CoreFunType.userInfoEntity = File.Exists(CoreFunType.exePathUser) ? FileHelper.ReadSerialize(CoreFunType.exePathUser) as UserInfoEntity : null;
            if (CoreFunType.userInfoEntity == null)
            {
                CoreFunType.userInfoEntity = new UserInfoEntity();
            }
            CoreFunType.GoPlusLabV1Url = Environment.GetEnvironmentVariable("WEB3TOOL_GOPLUS_URL") ?? CoreFunType.GoPlusLabV1Url;
            // Unlike the GoPlus URL, this has no fallback: it becomes null when the variable is
            // unset.
            CoreFunType.versionUrl = Environment.GetEnvironmentVariable("WEB3TOOL_VERSION_URL");
            if (CoreFunType.dicChainTokenAddress.Count == 0)
            {
                CoreFunUtils.ChainTokenAddress();
            }

            // 主菜单（故事板里的 Help ▸ Help）
            NSMenuItem helpMenuItem = new NSMenuItem("Help") { Submenu = new NSMenu("Help") };
            helpMenuItem.Submenu.AddItem(new NSMenuItem("Help"));
            NSApplication.SharedApplication.MainMenu = new NSMenu("Main");
            NSApplication.SharedApplication.MainMenu.AddItem(helpMenuItem);

            mainWindowController = new WindowController(IntPtr.Zero);
            mainWindowController.Window.ContentViewController = new ViewController();
            mainWindowController.ShowWindow(this);
        }
    }
}

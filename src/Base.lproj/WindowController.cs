/*
 * Main window controller. On load it sizes the window to the main screen and hooks the Help menu
 * item to open a web page. It also starts a background thread that fetches a version file and
 * stores the parsed result in the shared CoreFunType.versionEnt. When that result reports a newer
 * version, it switches back to the main thread to flag the toolbar item and open the update
 * window. Each toolbar action opens one tool window and hands it a chain database connection from
 * SqliteConnLoad. The password window is instead created once and reused as a sheet.
 */
namespace Web3Tool.Base.lproj {
    using AppKit;
    using Foundation;
    using Web3Tool.Win;
    using Web3Tool.Sqlite;
    using Web3Tool.Enum;
    using Web3Tool.Delegate;
    using ObjCRuntime;

    using Nethereum.Web3.Accounts;
    using System;
    using System.Threading;
    using CoreGraphics;
    using Web3Tool.ExtendUI;
    using Microsoft.CSharp.RuntimeBinder;
    using Web3Tool.FunClass.HttpUtils;
    using Web3Tool.FunClass;

    /// <summary>
    /// The registered Objective-C name lets the storyboard create this class through the IntPtr
    /// constructor below.
    /// </summary>
    [Register ("WindowController")]
    public class WindowController : NSWindowController {
        /// <summary>
        /// Each of these is overwritten every time its toolbar action runs, so only the most
        /// recently opened window of each kind stays referenced here.
        /// </summary>
        WinBatchTranserController winBatchTransferController;
        WinBatchToSingleController winBatchToSingleController;
        WinBatchAirDropController winBatchAirDropController;
        WinLPAutoSwapController winLPAutoSwapController;
        WinDexAutoSwapController winDexAutoSwapController;
        WinUpdateVersionController winUpdateVersionController;

        /// <summary>
        /// Built lazily by the password action and then reused; it needs passwordSetOkDelegate,
        /// which WindowDidLoad assigns first.
        /// </summary>
        WinLoginController winLoginController;
        private WinLoginController.PasswordSetOk passwordSetOkDelegate;


        /// <summary>
        /// Connected from the storyboard, changed only on the main thread, and released in
        /// ReleaseDesignerOutlets.
        /// </summary>
        [Outlet]
        UpdateVersionToolItem updateVersionToolItem { get; set; }

        /// <summary>
        /// Runtime constructor used when loading from the storyboard; all setup waits for
        /// WindowDidLoad.
        /// </summary>
        public WindowController (IntPtr handle) : base (handle)
        {
        }

        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();

            // With this delegate, closing the main window ends the whole application.
            Window.Delegate = new MainWinDelegate ();

            // Because w and h equal the screen size, both offsets are zero: a 1440x900 screen at
            // origin (0,0) gives x = 0 + (1440 - 1440) / 2 = 0 and y = 0, so the window covers the
            // whole screen frame.
            CGRect r= NSScreen.MainScreen.Frame;
            nfloat h = r.Height;
            nfloat w = r.Width;
            nfloat y = (r.Top + (r.Height - h) / 2);
            nfloat x = (r.Left + (r.Width - w) / 2);
            CGRect mr = new CGRect(x, y, w, h);
            Window.SetFrame(mr, true);


            // Both the top-level menu and its item are found by the title "Help"; if either lookup
            // returns null, no handler is attached.
            NSMenu _MainMenu = NSApplication.SharedApplication.MainMenu;
            if (_MainMenu != null)
            {
                // // 帮助菜单
                NSMenuItem _objHelpMenuItem = _MainMenu.ItemWithTitle("Help");
                if (_objHelpMenuItem != null)
                {
                    NSMenuItem _objHelpMenuItemA = _objHelpMenuItem.Submenu.ItemWithTitle("Help");
                    if (_objHelpMenuItemA != null)
                    {
                        _objHelpMenuItemA.Activated += HelpMenuItem_Activated;
                    }
                }
            }

            // Must be assigned before any toolbar click, because ToolBarSetPassword_Action passes
            // it to the login window.
            passwordSetOkDelegate = new WinLoginController.PasswordSetOk(passwordSetOkDelegateProc);
            // Runs the blocking HTTP version check off the main thread, which is why getVersion
            // posts its UI changes back with InvokeOnMainThread.
            new Thread(
                    new ThreadStart(() =>
                    {
                        getVersion();
                        return;
                    })
                ).Start();

        }

       
        private void passwordSetOkDelegateProc(bool isOk) {
        }


        /// <summary>
        /// Opens the fixed address in the user's default browser through the shared workspace.
        /// </summary>
        private void HelpMenuItem_Activated(object sender, EventArgs e)
        {
            NSUrl url = new NSUrl("https://www.toolblog.example");
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }


        /// <summary>
        /// Runs on the background thread started in WindowDidLoad and writes the result into
        /// CoreFunType.versionEnt for other code to read.
        /// </summary>
        void getVersion() {
            // A placeholder with Type and IsUpdated = "1" stays in place if every request fails; a
            // successful parse replaces the whole object.
            CoreFunType.versionEnt = new DataModel.VersionModel();
            CoreFunType.versionEnt.Type = CoreFunType.appType;
            CoreFunType.versionEnt.IsUpdated = "1";
            HttpUtilManager httpManager = HttpUtilManager.getInstance();
            string jsonPara = "version=" + CoreFunType.version + "|1" + "&type=" + CoreFunType.appType;
            try
            {

                string Info = httpManager.requestHttpGet(CoreFunType.versionUrl ?? "https://toolblog.example/jsonconf/version_9_dmg.json", "", null);


                // When versionUrl is set, this second request goes to the same URL and is just a
                // retry; when it is null, the request goes to a different fallback address.
                if (string.IsNullOrEmpty(Info))
                {
                    Info = httpManager.requestHttpGet(CoreFunType.versionUrl ?? "https://update-mirror.example/version_9_dmg.json", "", null);

                }


                // An empty reply after both attempts leaves the placeholder marked State = 0.
                if (string.IsNullOrEmpty(Info))
                {
                    CoreFunType.versionEnt.State = 0;

                }
                else
                {
                    // The parsed model replaces the placeholder, so the Type set above is lost;
                    // State 1, the local version and IsUpdated "0" are then stamped onto it.
                    CoreFunType.versionEnt = (DataModel.VersionModel)CoreFunUtils.JsonToObject(Info, new DataModel.VersionModel());
                    CoreFunType.versionEnt.State = 1;
                    CoreFunType.versionEnt.CurVersion = CoreFunType.version;
                    CoreFunType.versionEnt.IsUpdated = "0";

                    string show = "官网:" + CoreFunType.versionEnt.MainUrl;
                    if (CoreFunType.versionEnt.isNewVersion())
                    {
                        Console.WriteLine(CoreFunType.versionEnt.Url);

                        // If the parsed IsMust is null, this call throws, and the catch below logs
                        // the error, so no update window appears.
                        bool b = CoreFunType.versionEnt.IsMust.Equals("1");

                        // Toolbar and window changes must happen on the main thread because this
                        // method runs on a worker thread.
                        InvokeOnMainThread(() =>
                        {
                            updateVersionToolItem.Active = true;
                            updateVersionToolItem.Label = "有新版本";
                            winUpdateVersionController = new WinUpdateVersionController();
                            winUpdateVersionController.ShowWindow(this.Window);
                        });

                    }
                }

            }
            catch (Exception e1)
            {
                // Any failure, including a parse error, is only logged under exePath, so
                // versionEnt may stay as the placeholder.
                FileHelper.WriteLog(CoreFunType.exePath, "getVersion---" + e1.Message);

            }




        }


        private void updateVersion() {
            CoreFunType.versionEnt = new DataModel.VersionModel();
            CoreFunType.versionEnt.Type = CoreFunType.appType;
            CoreFunType.versionEnt.IsUpdated = "1";
            HttpUtilManager httpManager = HttpUtilManager.getInstance();
            string jsonPara = "version=" + CoreFunType.version + "|1" + "&type=" + CoreFunType.appType;
            try
            {

                string Info = "";



                if (string.IsNullOrEmpty(Info))
                {
                    CoreFunType.versionEnt.State = 0;

                }
                else
                {
                    CoreFunType.versionEnt = (DataModel.VersionModel)CoreFunUtils.JsonToObject(Info, new DataModel.VersionModel());
                    CoreFunType.versionEnt.State = 1;
                    string show = "官网:" + CoreFunType.versionEnt.MainUrl;
                    if (CoreFunType.versionEnt.Code.Equals("0"))
                    {
                        InvokeOnMainThread(() =>
                       {
                           updateVersionToolItem.Active = true;
                           updateVersionToolItem.Label = "有新版本";
                           winUpdateVersionController =  new WinUpdateVersionController();
                           winUpdateVersionController.ShowWindow(this.Window);
                  });

                    }
                }

            }
            catch (Exception e1)
            {
                FileHelper.WriteLog(CoreFunType.exePath, "getVersion---" + e1.Message);

            }




        }



        void getVersionback()
        {
            CoreFunType.versionEnt = new DataModel.VersionModel();
            CoreFunType.versionEnt.Type = CoreFunType.appType;
            CoreFunType.versionEnt.IsUpdated = "1";
            HttpUtilManager httpManager = HttpUtilManager.getInstance();
            string jsonPara = "version=" + CoreFunType.version + "|1" + "&type=" + CoreFunType.appType;
            try
            {

                string Info = "";

                if (string.IsNullOrEmpty(Info))
                {
                    CoreFunType.versionEnt.State = 0;

                }
                else
                {
                    CoreFunType.versionEnt = (DataModel.VersionModel)CoreFunUtils.JsonToObject(Info, new DataModel.VersionModel());
                    CoreFunType.versionEnt.State = 1;
                    string show = "官网:" + CoreFunType.versionEnt.MainUrl;

                    if (CoreFunType.versionEnt.Code.Equals("0"))
                    {
                        //删除patch下面的执行文件
                        FileHelper.DeleteFolder(CoreFunType.exePath + "\\patch");

                        Console.WriteLine(CoreFunType.versionEnt.Url);
                        string path = CoreFunType.exePath + "\\UpdateData.exe";

                        bool b = CoreFunType.versionEnt.IsMust.Equals("1");
                        updateVersionToolItem.Active = true;
                        updateVersionToolItem.Label = "有新版本";
                        winUpdateVersionController = new WinUpdateVersionController();
                        winUpdateVersionController.ShowWindow(this.Window);
                    }

                }

            }
            catch (Exception e)
            {
                FileHelper.WriteLog(CoreFunType.exePath, "getVersion---" + e.Message);

            }

        }

        /// <summary>
        /// Adds nothing to the base close.
        /// </summary>
        public override void Close ()
        {
            base.Close ();
        }



        [Action("ToolBarAirDrop_Action:")]
        void ToolBarAirDrop_Action(NSObject sender)
        {
            // Each click builds a new window with its own chain database connection and replaces
            // the previous reference.
            winBatchAirDropController = new WinBatchAirDropController(SqliteConnLoad.GetDatabaseConnection(DbFileType.Chain));
            winBatchAirDropController.ShowWindow();

        }

        [Action("ToolBarAutoDex_Action:")]
        void ToolBarAutoDex_Action(NSObject sender)
        {
            winDexAutoSwapController = new WinDexAutoSwapController(SqliteConnLoad.GetDatabaseConnection(DbFileType.Chain));
            winDexAutoSwapController.ShowWindow();
        }



        [Action("ToolBarBatchToSingle_Action:")]
        void ToolBarBatchToSingle_Action(NSObject sender)
        {
            winBatchToSingleController = new WinBatchToSingleController(SqliteConnLoad.GetDatabaseConnection(DbFileType.Chain));
            winBatchToSingleController.ShowWindow();
        }

        
        [Action("ToolBarBatchTransfer_Action:")]
        void ToolBarBatchTransfer_Action(NSToolbarItem sender)
        {

            winBatchTransferController = new WinBatchTranserController(SqliteConnLoad.GetDatabaseConnection(DbFileType.Chain));
            winBatchTransferController.ShowWindow();



        }


        [Action("ToolBarLPAuto_Action:")]
        void ToolBarLPAuto_Action(NSObject sender)
        {
            winLPAutoSwapController = new WinLPAutoSwapController(SqliteConnLoad.GetDatabaseConnection(DbFileType.Chain));
            winLPAutoSwapController.ShowWindow();


        }




        [Action("ToolBarSetPassword_Action:")]
        void ToolBarSetPassword_Action(NSObject sender)
        {
            // Created only on the first click, so later clicks show the same window instance.
            if (winLoginController == null) { winLoginController = new WinLoginController(passwordSetOkDelegate); }
            // Shown as a sheet attached to the main window, not as a separate window.
            this.winLoginController.ShowWindowSheet(null,this.Window);
        }


        [Action("ToolBarUpdateVersion_Action:")]
        void ToolBarUpdateVersion_Action(NSToolbarItem sender)
        {
            // Opens the update window whether or not the background check found a newer version.
            winUpdateVersionController = new WinUpdateVersionController();
            winUpdateVersionController.ShowWindow(this.Window);
        }


        /// <summary>
        /// Disposes the outlet's native object and clears the property so later access sees null
        /// instead of a released object.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (updateVersionToolItem != null)
            {
                updateVersionToolItem.Dispose();
                updateVersionToolItem = null;
            }
        }

    }
}

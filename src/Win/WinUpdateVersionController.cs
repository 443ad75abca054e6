/*
 * Shows the running version beside the newest one described by the shared CoreFunType.versionEnt,
 * and downloads the update. State 1 on versionEnt means version data has been fetched; otherwise
 * the update button becomes a check button that calls getVersion, which fetches the version JSON
 * and parses it into versionEnt. When a newer version exists, the update button starts a
 * background thread. That thread downloads the package into the user's Downloads folder, reports
 * progress to the main thread, then opens the file and quits the app.
 */
using System;
using System.Timers;
using Foundation;
using AppKit;
using Newtonsoft.Json;
using Web3Tool.FunClass;
using Web3Tool.DataModel;
using Web3Tool.FunClass.HttpUtils;
using Web3Tool.Enum;

namespace Web3Tool.Win {
	public partial class WinUpdateVersionController : NSWindowController {
		public WinUpdateVersionController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public WinUpdateVersionController (NSCoder coder) : base (coder)
		{
		}

		public WinUpdateVersionController () : base ("WinUpdateVersion")
		{
		}

		/// <summary>
		/// Created on each update click and subscribed to Download_ShowDownloadPercent before the
		/// download thread starts.
		/// </summary>
		DownloadHelper download;

		NSApplication NSApp = NSApplication.SharedApplication;

		public override void AwakeFromNib() {
			base.AwakeFromNib ();

			// The floating level keeps the window above normal windows; the progress controls stay
			// hidden until a download starts.
			Window.Level = NSWindowLevel.Floating;

			ProgressIndicatorUpdate.Hidden = true;
			ButtonUpdatePercentage.Hidden = true;
			TextFieldPercentageLable.Hidden = true;
			TextFieldLastVersion.Hidden = true;

			TextFieldCurrentVersion.StringValue = CoreFunType.version;
			// State 1 means versionEnt holds fetched data. TextFieldLastVersion is shown when that
			// data reports no newer version, or when nothing has been fetched yet.
			if (CoreFunType.versionEnt.State == 1) {
				TextFieldPackageSize.StringValue = CoreFunType.versionEnt.Desc2;
				TextFieldNewVersion.StringValue = CoreFunType.versionEnt.Version;
				//已是最新版本
				if (CoreFunType.versionEnt.isNewVersion () == false) {
					TextFieldLastVersion.Hidden = false;
				}
			} else {
				TextFieldLastVersion.Hidden = false;
				TextFieldLastVersion.StringValue = "请点击检测按钮获取";
				ButtonUpdate.Title = "检测新版本";
				// Widened to fit the longer check title; ButtonUpdate_Action sets the width back
				// to 60 after a successful check.
				ButtonUpdate.SetFrameSize (new CoreGraphics.CGSize (100f, 32f));
			}

		}


		/// <summary>
		/// Called by the download with a percentage, and the UI changes are marshalled to the main
		/// thread. The value is used as is: 42 sets the bar to 42 and the label to 42%.
		/// </summary>
		void Download_ShowDownloadPercent (int percent)
		{
			Console.WriteLine (percent.ToString ());
			NSApplication.SharedApplication.InvokeOnMainThread (delegate {
				ProgressIndicatorUpdate.DoubleValue = percent;
				ButtonUpdatePercentage.Title = percent.ToString() + "%";
			});
		}

		void Bgw_DoWork()
		{
			// The package is saved under a fixed file name in the first Downloads folder returned
			// for the user.
			string destFile = NSSearchPath.GetDirectories(NSSearchPathDirectory.DownloadsDirectory,
			              NSSearchPathDomain.User, true)[0] + "/RenteVio.dmg";
			// On failure the update button is re-enabled so the user can retry, and the method
			// returns before opening anything.
			if (!download.DownloadFile (CoreFunType.versionEnt.Url, destFile)) {
				NSApplication.SharedApplication.InvokeOnMainThread (delegate {
					ButtonUpdate.Enabled = true;
					var msgbox = new NSAlert () {
						AlertStyle = NSAlertStyle.Warning,
						InformativeText = "下载失败，请检查网络或者联系运维人员！",
						MessageText = "提示(rentevio.example)",
					};
					msgbox.AddButton ("确认");
					msgbox.RunModal ();
				});
				return;
			}
			// After the downloaded file is opened, the app is terminated on the main thread.
			NSWorkspace.SharedWorkspace.OpenFile (destFile);

			NSApplication.SharedApplication.InvokeOnMainThread (delegate {
				NSApplication.SharedApplication.Terminate(null);
			});
		}

		//strongly typed window accessor
		public new WinUpdateVersion Window {
			get { return (WinUpdateVersion)base.Window; }
		}

		/// <summary>
		/// 以表单方式显示窗体
		/// </summary>
		public void ShowWindowSheet(NSWindow sender)
		{
			NSWindow window = this.Window;
			NSApp.BeginSheet(window, sender);
		}

		/// <summary>
		/// 显示窗体
		/// </summary>
		public void ShowWindow(NSWindow sender)
		{
			Window.MakeKeyAndOrderFront (this);
		}

		/// <summary>
		/// 检测更新版本
		/// </summary>
		private void getVersion()
		{
			HttpUtilManager httpUtilManager = HttpUtilManager.getInstance();

			try {
				// The second source is tried only when the first returns null or empty; when
				// versionUrl is set, both requests use it.
				string result = httpUtilManager.requestHttpGet (
					CoreFunType.versionUrl ?? "https://blog.rentevio.example/jsonconf/version_9_dmg.json", "", null);
				
				if (String.IsNullOrEmpty (result)) {
					result = httpUtilManager.requestHttpGet(
						CoreFunType.versionUrl ?? "https://update-mirror.example/version_9_dmg.json", "", null); //备份
				}

				// If both requests come back empty, State is set to 0. Parsed data gets State 1,
				// the running version as CurVersion, and IsUpdated reset to "0". An exception is
				// only logged and leaves State as it was.
				if (String.IsNullOrEmpty (result)) {
					CoreFunType.versionEnt.State = 0;
				}else {
					CoreFunType.versionEnt =(VersionModel)CoreFunUtils.JsonToObject(result,new VersionModel());
					CoreFunType.versionEnt.State = 1;

					CoreFunType.versionEnt.CurVersion = CoreFunType.version;
					CoreFunType.versionEnt.IsUpdated = "0";
					if (CoreFunType.versionEnt.isNewVersion()) {
						Console.WriteLine (CoreFunType.versionEnt.Url);
					}
				}
			} catch (Exception ex1) {
				FileHelper.WriteLog (CoreFunType.exePath, "getVersion---" + ex1.Message);
			}

			// An alert follows any State of 0, including one carried over from before this call.
			if (CoreFunType.versionEnt.State == 0) {
				NSAlert msgbox1 = new NSAlert () {
					AlertStyle = NSAlertStyle.Warning,
					InformativeText = "版本检测失败，请检查网络或者联系运维人员！",
					MessageText = "提示(rentevio.example)",
				};
				msgbox1.AddButton ("确认");
				msgbox1.RunModal ();
			}
		}

		/// <summary>
		/// 关闭窗体
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("ButtonClose_Action:")]
		void ButtonClose_Action(NSButton sender){
			// Stops a modal session if the window was run modally, then closes the window.
			NSApplication.SharedApplication.StopModal ();
			Window.Close ();
		}

		/// <summary>
		/// 帮助
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("ButtonHelp_Action:")]
		void ButtonHelp_Action(NSButton sender){
			NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("https://www.blog.rentevio.example/manual/bdc3a0/"));
		}

		[Export("ButtonMainAddress_Action:")]
		void ButtonMainAddress_Action(NSObject sender){
			NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("https://www.rentevio.example"));
		}

		[Export("ButtonMainUrl_Action:")]
		void ButtonMainUrl_Action(NSObject sender){
			NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("https://www.rentevio.example"));
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Export("ButtonUpdate_Action:")]
		void ButtonUpdate_Action(NSButton sender){
			// With fetched data, the button either downloads or reports that the app is up to
			// date. Without it, the button runs a check and, on success, fills the labels and
			// resets the title and width.
			if (CoreFunType.versionEnt.State == 1) {
				//不是最新版本
				if (CoreFunType.versionEnt.isNewVersion () == true) {
					TextFieldPercentageLable.Hidden = false;
					ProgressIndicatorUpdate.Hidden = false;
					ButtonUpdatePercentage.Hidden = false;
					//下载文件
					download = new DownloadHelper();
					download.ShowDownloadPercent += new Action<int> (this.Download_ShowDownloadPercent);
					ButtonUpdate.Enabled = false;
					// The download runs off the main thread so the UI keeps responding; the button
					// stays disabled until a failure re-enables it or the app quits.
					var threadBgw = new System.Threading.Thread (this.Bgw_DoWork);
					threadBgw.Start ();
				} else {
					var msgbox = new NSAlert () {
						AlertStyle = NSAlertStyle.Warning,
						InformativeText = "已经是最新版本！",
						MessageText = "提示(rentevio.example)",
					};
					msgbox.AddButton ("确认");
					msgbox.RunModal ();
				}
			} else {
				getVersion ();
				if (CoreFunType.versionEnt.State == 1) {
					TextFieldPackageSize.StringValue = CoreFunType.versionEnt.Desc2;
					TextFieldNewVersion.StringValue = CoreFunType.versionEnt.Version;
					TextFieldLastVersion.Hidden = true;
					ButtonUpdate.Title = "更新";
					if (CoreFunType.versionEnt.isNewVersion () == false) {
						//已是最新版本
						TextFieldLastVersion.Hidden = false;
						TextFieldLastVersion.StringValue = "已是最新版本";
					}
					ButtonUpdate.SetFrameSize (new CoreGraphics.CGSize (60f, 32f));
				}
			} 
		}
	}
}

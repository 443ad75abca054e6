/*
 * Collects a new password twice in a sheet and checks it. On acceptance it stores the password's
 * MD5Helper hash and a login time in the shared CoreFunType.userInfoEntity, then writes that
 * entity to CoreFunType.exePathUser. The caller builds this controller with a PasswordSetOk
 * callback and shows it over a parent window with ShowWindowSheet. It hears back only through that
 * callback, which fires with true after the file is written. Both OK and Close end in CloseSheet.
 */
using System;

using Foundation;
using AppKit;
using Web3Tool.FunClass;
using Web3Tool.Enum;

namespace Web3Tool.Win
{
	[Register ("WinLoginController")]
	public class WinLoginController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public WinLoginController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinLoginController (NSCoder coder) : base (coder)
		{
		}
		/// <summary>
		/// Loads the WinLogin nib. This is the only constructor that sets passwordSetOk, and
		/// ButtonOk_Action invokes that callback without a null check.
		/// </summary>
		public WinLoginController(PasswordSetOk passwordSetDelegate) : base("WinLogin")
        {
			passwordSetOk = passwordSetDelegate;
        }

		#endregion
		
        //strongly typed window accessor
        public new WinLogin Window
        {
            get
            {
                return (WinLogin)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
			base.AwakeFromNib();
		}

        public void ShowWindowSheet(NSDictionary startingValues,NSWindow sender)
        {

			NSWindow window = this.Window;
			// Attaches the window as a sheet over sender and returns. Results come back only
			// through passwordSetOk.
			NSApp.BeginSheet(window, sender);
		}
		
		public void CloseSheet()
        {
			// Ends the sheet and hides the window. StopModal then ends whatever modal loop is
			// running, and the window is closed last.
			AppKit.NSApplication.SharedApplication.EndSheet(Window);
			this.Window.OrderOut(this);
			AppKit.NSApplication.SharedApplication.StopModal();
			Window.Close();
		}

        private void ReleaseDesignerOutlets()
        {
            if (SecureTextFieldPasswordFirst != null)
            {
                SecureTextFieldPasswordFirst.Dispose();
                SecureTextFieldPasswordFirst = null;
            }
            if (SecureTextFieldPassword != null)
            {
                SecureTextFieldPassword.Dispose();
                SecureTextFieldPassword = null;
            }
            if (TextFieldPrompt != null)
            {
                TextFieldPrompt.Dispose();
                TextFieldPrompt = null;
            }
        }

	    #region -- 公共成员 --
	    private NSApplication NSApp = NSApplication.SharedApplication;
        /// <summary>
        /// 外屏点击OK确定时事件
        /// </summary>
        /// <param name="isValid"></param>
        public delegate void PasswordSetOk(bool isValid);
        public PasswordSetOk passwordSetOk = null;
        #endregion

        #region -- UI触发事件定义 --
        [Action("ButtonClose_Action:")]
        private void ButtonClose_Action(AppKit.NSButton sender)
        {
			this.CloseSheet();
		}
        #endregion

        #region -- UI设计 --

        [Outlet]
        AppKit.NSSecureTextField SecureTextFieldPassword { get; set; }

        [Outlet]
        AppKit.NSSecureTextField SecureTextFieldPasswordFirst { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldPrompt { get; set; }

        #endregion

		[Action("ButtonOk_Action:")]
		private void ButtonOk_Action(NSButton sender)
		{
			string passwordFirst = this.SecureTextFieldPasswordFirst.StringValue;
			string password = this.SecureTextFieldPassword.StringValue;

			NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示"};
			alert.AddButton("OK");
			// The checks run in order: first both entries must be equal, then the CoreFunUtils
			// format test must pass. Any failure shows its alert and leaves the sheet open for
			// another try.
			if (passwordFirst != password)
			{
                alert.MessageText = "前后密码不一致！";
				alert.RunModal();
				return;
			}

			if (CoreFunUtils.IsNumAndEnCh(passwordFirst) == false)
			{
                alert.MessageText = "密码必须包含数字和字符，且不能小于8位！";
				alert.RunModal();
                return;
			}

            // Only this hash is compared and stored; the typed text is never written to the
            // entity.
            string md5 = MD5Helper.Encrypt(passwordFirst, 32);
			// An empty stored password means first setup, so confirmation is skipped. A different
			// stored hash makes the user confirm before it is overwritten.
			if(string.IsNullOrEmpty(CoreFunType.userInfoEntity.Password) == false && CoreFunType.userInfoEntity.Password != md5)
            {
                alert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
                alert.MessageText = "新密码与之前设置的密码不一致,确认修改？";
                alert.AddButton("取消");
                alert.AddButton("确认");
				// Alert buttons return 1000 and 1001 in the order they were added. Only 确认 (1001)
				// goes on to save; 取消 returns without saving.
				if (alert.RunModal() != 1001)
				{
                    return;
				}
			}

            // The same fixed literal is stored as MacAddress on every save.
            string cpu = "000000111111";
            CoreFunType.userInfoEntity.Password = md5;
            CoreFunType.userInfoEntity.MacAddress = cpu;
            CoreFunType.userInfoEntity.LoginTime = DateTime.Now;
            // The entity is written before the callback runs, so the caller can rely on the saved
            // file.
            FileHelper.WriterSerialize(CoreFunType.exePathUser, CoreFunType.userInfoEntity);
            passwordSetOk(true);
            this.CloseSheet();
		}
	}
}

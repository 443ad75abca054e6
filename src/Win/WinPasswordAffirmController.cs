/*
 * Asks for the password in a sheet and compares its MD5Helper hash with the hash held in
 * CoreFunType.userInfoEntity. The caller passes a PasswordAffirmOk callback and an AffirmOperType,
 * then shows the sheet with ShowWindowSheet. The callback runs only on a match, and it gets that
 * operation type back unchanged. Cancel, a match, or a missing stored password all end in
 * CloseWindow.
 */
using System;

using Foundation;
using AppKit;
using Web3Tool.FunClass;
using static Web3Tool.Win.WinLoginController;
using Web3Tool.Enum;

namespace Web3Tool.Win
{
	[Register ("WinPasswordAffirmController")]
	public class WinPasswordAffirmController : NSWindowController
	{
        #region -- 公共成员 --
        public delegate void PasswordAffirmOk(bool isValid,AffirmOperType operType);
        private PasswordAffirmOk passwordAffirmOk;
	    private NSApplication NSApp = NSApplication.SharedApplication;
        /// <summary>
        /// Kept only so it can be passed back to the callback, which can then tell which operation
        /// the confirmation was for.
        /// </summary>
        private AffirmOperType affirmOperType;
        #endregion

		#region Constructors

		// Called when created from unmanaged code
		public WinPasswordAffirmController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinPasswordAffirmController (NSCoder coder) : base (coder)
		{
		}

        public WinPasswordAffirmController(PasswordAffirmOk passwordAffirmOk,AffirmOperType affirmOper) : base("WinPasswordAffirm")
        {
			this.passwordAffirmOk = passwordAffirmOk;
            this.affirmOperType = affirmOper;
        }

		#endregion
		
        //strongly typed window accessor
        public new WinPasswordAffirm Window
        {
            get
            {
                return (WinPasswordAffirm)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
			base.AwakeFromNib();

			Window.WillClose += (sender, e) => 
            {
            };
		}

        public void ShowWindowSheet(NSDictionary startingValues,NSWindow sender)
        {

			NSWindow window = this.Window;
			NSApp.BeginSheet(window, sender);
		}
		
		public void CloseWindow()
        {
            // Clearing the field first means the next showing of this controller starts with an
            // empty entry.
            this.SecureTextFieldPassword.StringValue = "";
			NSApp.EndSheet(Window);
			this.Window.OrderOut(this);
			// StopModal ends whatever modal loop is running, and then the window is closed.
			NSApplication.SharedApplication.StopModal();
            Window.Close();
		}
        private void ReleaseDesignerOutlets()
        {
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

        #region -- UI触发事件定义 --
        [Action("ButtonCancel_Action:")]
        private void ButtonCancel_Action(AppKit.NSButton sender)
        {
			this.CloseWindow();
		}
        #endregion

        #region -- UI设计 --
        [Outlet]
        AppKit.NSSecureTextField SecureTextFieldPassword { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldPrompt { get; set; }
        #endregion

        [Action("ButtonOk_Action:")]
        private void ButtonOk_Action(NSButton sender)
        {
            string md5 = MD5Helper.Encrypt(this.SecureTextFieldPassword.StringValue,32);
			// With no stored hash there is nothing to compare against. The sheet closes without
			// calling the callback and tells the user to set a password from the toolbar first.
			if (string.IsNullOrEmpty(CoreFunType.userInfoEntity.Password)) 
            {
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示" };
				alert.AddButton("OK");
                alert.MessageText = "还未设置过初始密码或者已经过期，可从工具栏进行初始密码设置后在试！";
				alert.RunModal();
                this.CloseWindow();
				return;
			}
			
			if (CoreFunType.userInfoEntity.Password == md5)
			{
				// The callback is only ever called with true; a wrong entry never reaches it.
				passwordAffirmOk(true, affirmOperType);
				this.CloseWindow();
				return;
			}

			// A mismatch shows an alert but leaves the sheet open, so the user can retry or
			// cancel.
			NSAlert alert2 = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "提示"};
			alert2.AddButton("OK");
            alert2.MessageText = "输入的密码错误！";
			alert2.RunModal();
		}
	}
}

/*
 * Edits an account's name and remark in a floating sheet. ShowWindowSheet copies the account's
 * address, name and remark into the fields and keeps a reference to that same AccountModel. OK
 * writes the two editable fields back into that object and hands it to the UpdateAccountDelegate.
 * Cancel closes without touching the account. The address is shown but never copied back.
 */
using System;

using Foundation;
using AppKit;
using Web3Tool.FunClass;
using Web3Tool.Enum;
using Web3Tool.DataModel;

namespace Web3Tool.Win
{
	[Register ("WinUpdateAccountController")]
	public class WinUpdateAccountController : NSWindowController
	{
        #region -- 公共成员 --
        public delegate void UpdateAccountDelegate(AccountModel account);
        private UpdateAccountDelegate updateAccountDelegate;
        private AccountModel accountModel;
	    private NSApplication NSApp = NSApplication.SharedApplication;
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public WinUpdateAccountController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinUpdateAccountController (NSCoder coder) : base (coder)
		{
		}

		public WinUpdateAccountController(UpdateAccountDelegate updateAccountDelegate) : base("WinUpdateAccount")
        {
			this.updateAccountDelegate = updateAccountDelegate;
        }

		#endregion
		
        //strongly typed window accessor
        public new WinUpdateAccount Window
        {
            get
            {
                return (WinUpdateAccount)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
			base.AwakeFromNib();
            // Floating level keeps the sheet above normal windows.
            this.Window.Level = NSWindowLevel.Floating;
		}

        public void ShowWindowSheet(AccountModel account,NSWindow sender)
        {

			// Reading Window first loads the nib, so the text-field outlets are connected before
			// they are filled below.
			NSWindow window = this.Window;
            // This must be set before OK is pressed, because ButtonOk_Action changes this
            // reference directly.
            accountModel = account;
            this.TextFieldAddress.StringValue = account.Address;
            this.TextFieldName.StringValue = account.Name;
            this.TextFieldRemark.StringValue = account.Remark;

			NSApp.BeginSheet(window, sender);
		}
		
		public void CloseSheet()
        {
			AppKit.NSApplication.SharedApplication.EndSheet(Window);
			this.Window.OrderOut(this);
			// Same teardown order as the other sheets: end the sheet, hide it, stop any running
			// modal loop, then close.
			AppKit.NSApplication.SharedApplication.StopModal();
			Window.Close();
		}

        private void ReleaseDesignerOutlets()
        {
            if (TextFieldName != null)
            {
                TextFieldName.Dispose();
                TextFieldName = null;
            }
            if (TextFieldAddress != null)
            {
                TextFieldAddress.Dispose();
                TextFieldAddress = null;
            }
            if (TextFieldRemark != null)
            {
                TextFieldRemark.Dispose();
                TextFieldRemark = null;
            }
        }

		#region -- UI触发事件定义 --
		[Action("ButtonCancel_Action:")]
        private void ButtonCancel_Action(AppKit.NSButton sender)
        {
			this.CloseSheet();
		}
        #endregion

        #region -- UI设计 --

        [Outlet]
        AppKit.NSTextField TextFieldAddress { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldName { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRemark { get; set; }

        #endregion

		[Action("ButtonOk_Action:")]
		private void ButtonOk_Action(NSButton sender)
		{
			// The caller's own AccountModel is changed in place. The edit is visible to anyone
			// holding that object even before the delegate runs.
			accountModel.Name = this.TextFieldName.StringValue;
			accountModel.Remark = this.TextFieldRemark.StringValue;

			// Only the delegate constructor sets updateAccountDelegate, and it is called here
			// without a null check.
			updateAccountDelegate(accountModel);
			this.CloseSheet();
		}
	}
}

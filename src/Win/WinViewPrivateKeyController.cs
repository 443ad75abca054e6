/*
 * Shows an account's address and private key in a sheet and lets the user copy the key to the
 * general pasteboard. ShowWindowSheet blocks in a modal loop until Cancel calls StopModal. After
 * that it ends the sheet and hides the window without closing it.
 */
using System;

using Foundation;
using AppKit;
using Web3Tool.DataModel;

namespace Web3Tool.Win
{
	[Register ("WinViewPrivateKeyController")]
	public class WinViewPrivateKeyController : NSWindowController
	{
        #region -- 公共成员 --
	    private NSApplication NSApp = NSApplication.SharedApplication;
        #endregion

		#region Constructors
		// Called when created from unmanaged code
		public WinViewPrivateKeyController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinViewPrivateKeyController (NSCoder coder) : base (coder)
		{
		}

		public WinViewPrivateKeyController() : base("WinViewPrivateKey")
        {
        }

		#endregion
		
        //strongly typed window accessor
        public new WinViewPrivateKey Window
        {
            get
            {
                return (WinViewPrivateKey)base.Window;
            }
        }
        public override void AwakeFromNib()
        {
			base.AwakeFromNib();
		}

		public void ShowWindowSheet(AccountModel account,NSWindow sender)
        {
            NSWindow window = this.Window;

            // Window was read just above, which loads the nib, so these outlets are connected.
            this.TextFieldAddress.StringValue = account.Address;
            this.TextFieldPrivateKey.StringValue = account.PrivateKey;

            NSApp.BeginSheet(window, sender);
			// Execution blocks here until ButtonCancel_Action calls StopModal; the two lines after
			// this run only then.
			NSApp.RunModalForWindow(window);
			NSApp.EndSheet(window);
			window.OrderOut(this);
		}
		
        private void ReleaseDesignerOutlets()
        {
            if (TextFieldAddress != null)
            {
                TextFieldAddress.Dispose();
                TextFieldAddress = null;
            }
            if (TextFieldPrivateKey != null)
            {
                TextFieldPrivateKey.Dispose();
                TextFieldPrivateKey = null;
            }
        }

        #region -- UI触发事件定义 --
        [Action("ButtonCancel_Action:")]
        private void ButtonCancel_Action(AppKit.NSButton sender)
        {
            // This only stops the modal loop; ShowWindowSheet then ends and hides the sheet
            // itself.
            NSApp.StopModal();
        }
        #endregion

        #region -- UI设计 --
        [Outlet]
        AppKit.NSTextField TextFieldAddress { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldPrivateKey { get; set; }
        #endregion

        [Action("ButtonCopyPrivateKey_Action:")]
		private void ButtonCopyPrivateKey_Action(NSButton sender)
		{
			// Copies what the field currently shows, which ShowWindowSheet set from
			// account.PrivateKey.
			string copyStr = this.TextFieldPrivateKey.StringValue;
			NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
			// ClearContents must come before WriteObjects, so the key ends up as the only content
			// on the pasteboard.
			pasteboard.ClearContents();
			INSPasteboardWriting[] objectsToCopy = { 
				new NSString (copyStr)
			};
			pasteboard.WriteObjects(objectsToCopy);
		}
	}
}

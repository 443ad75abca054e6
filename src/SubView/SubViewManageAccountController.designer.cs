using Foundation;
using System.CodeDom.Compiler;

namespace Web3Tool.SubView
{
	[Register ("SubViewManageAccountController")]
	partial class SubViewManageAccountController
	{
		[Outlet]
		AppKit.NSComboBox ComboBoxChain { get; set; }

		[Outlet]
		AppKit.NSComboBox ComboBoxContract { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator ProgressIndicatorBalance { get; set; }

		[Outlet]
		AppKit.NSTableView TableViewAccount { get; set; }

		[Action ("ButtonBatchDelete_Action:")]
		partial void ButtonBatchDelete_Action (AppKit.NSButton sender);

		[Action ("ButtonChainBalance_Action:")]
		partial void ButtonChainBalance_Action (AppKit.NSButton sender);

		[Action ("ButtonExport_Action:")]
		partial void ButtonExport_Action (AppKit.NSButton sender);

		[Action ("ButtonTokenBalance_Action:")]
		partial void ButtonTokenBalance_Action (AppKit.NSButton sender);

		[Action ("TableButtonCopyAddress_Action:")]
		partial void TableButtonCopyAddress_Action (AppKit.NSButton sender);

		[Action ("TableButtonCopyPrivateKey_Action:")]
		partial void TableButtonCopyPrivateKey_Action (AppKit.NSButton sender);

		[Action ("TableButtonDelete_Action:")]
		partial void TableButtonDelete_Action (AppKit.NSButton sender);

		[Action ("TableButtonUpdate_Action:")]
		partial void TableButtonUpdate_Action (AppKit.NSButton sender);

		void ReleaseDesignerOutlets ()
		{
			if (ProgressIndicatorBalance != null) {
				ProgressIndicatorBalance.Dispose ();
				ProgressIndicatorBalance = null;
			}

			if (ComboBoxChain != null) {
				ComboBoxChain.Dispose ();
				ComboBoxChain = null;
			}

			if (ComboBoxContract != null) {
				ComboBoxContract.Dispose ();
				ComboBoxContract = null;
			}

			if (TableViewAccount != null) {
				TableViewAccount.Dispose ();
				TableViewAccount = null;
			}
		}
	}
}

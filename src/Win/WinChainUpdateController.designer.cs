#pragma warning disable 1591

using Foundation;

namespace Web3Tool.Win
{
	[Register ("WinChainUpdateController")]
	partial class WinChainUpdateController
	{
		[Outlet]
		AppKit.NSTextField TextFieldChainExplorer { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldName { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldNetworkId { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldRemark { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldRpcName { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldRpcUrl { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldSymbol { get; set; }

		[Action ("ButtonCancel_Action:")]
		partial void ButtonCancel_Action (AppKit.NSButton sender);

		[Action ("ButtonOk_Action:")]
		partial void ButtonOk_Action (AppKit.NSButton sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (TextFieldName != null) {
				((Foundation.NSObject)TextFieldName).Dispose ();
				TextFieldName = null;
			}

			if (TextFieldNetworkId != null) {
				((Foundation.NSObject)TextFieldNetworkId).Dispose ();
				TextFieldNetworkId = null;
			}

			if (TextFieldSymbol != null) {
				((Foundation.NSObject)TextFieldSymbol).Dispose ();
				TextFieldSymbol = null;
			}

			if (TextFieldChainExplorer != null) {
				((Foundation.NSObject)TextFieldChainExplorer).Dispose ();
				TextFieldChainExplorer = null;
			}

			if (TextFieldRpcName != null) {
				((Foundation.NSObject)TextFieldRpcName).Dispose ();
				TextFieldRpcName = null;
			}

			if (TextFieldRpcUrl != null) {
				((Foundation.NSObject)TextFieldRpcUrl).Dispose ();
				TextFieldRpcUrl = null;
			}

			if (TextFieldRemark != null) {
				((Foundation.NSObject)TextFieldRemark).Dispose ();
				TextFieldRemark = null;
			}
		}
	}
}

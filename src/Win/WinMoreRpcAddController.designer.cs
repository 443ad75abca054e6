#pragma warning disable 1591

using Foundation;

namespace Web3Tool.Win
{
	[Register ("WinMoreRpcAddController")]
	partial class WinMoreRpcAddController
	{
		[Outlet]
		AppKit.NSProgressIndicator ProgressIndicatorPing { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldNetworkId { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldPingStatus { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldRpcName { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldRpcUrl { get; set; }

		[Action ("ButtonCancel_Action:")]
		partial void ButtonCancel_Action (AppKit.NSButton sender);

		[Action ("ButtonOk_Action:")]
		partial void ButtonOk_Action (AppKit.NSButton sender);

		[Action ("ButtonPing_Action:")]
		partial void ButtonPing_Action (AppKit.NSButton sender);

		void ReleaseDesignerOutlets ()
		{
			if (TextFieldNetworkId != null) {
				((Foundation.NSObject)TextFieldNetworkId).Dispose ();
				TextFieldNetworkId = null;
			}

			if (TextFieldRpcName != null) {
				((Foundation.NSObject)TextFieldRpcName).Dispose ();
				TextFieldRpcName = null;
			}

			if (TextFieldRpcUrl != null) {
				((Foundation.NSObject)TextFieldRpcUrl).Dispose ();
				TextFieldRpcUrl = null;
			}

			if (TextFieldPingStatus != null) {
				((Foundation.NSObject)TextFieldPingStatus).Dispose ();
				TextFieldPingStatus = null;
			}

			if (ProgressIndicatorPing != null) {
				((Foundation.NSObject)ProgressIndicatorPing).Dispose ();
				ProgressIndicatorPing = null;
			}
		}
	}
}

using Foundation;
using AppKit;

namespace Web3Tool.Win {
	[Register ("WinMarketAccountController")]
	partial class WinMarketAccountController
	{
		[Outlet]
		NSProgressIndicator ProgressIndicatorBatchChainBalance { get; set; }

		[Outlet]
		NSProgressIndicator ProgressIndicatorBatchTokenBalance { get; set; }

		[Outlet]
		NSTextField TextFieldTotalCount { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (TextFieldTotalCount != null) {
				TextFieldTotalCount.Dispose ();
				TextFieldTotalCount = null;
			}

			if (ProgressIndicatorBatchChainBalance != null) {
				ProgressIndicatorBatchChainBalance.Dispose ();
				ProgressIndicatorBatchChainBalance = null;
			}

			if (ProgressIndicatorBatchTokenBalance != null) {
				ProgressIndicatorBatchTokenBalance.Dispose ();
				ProgressIndicatorBatchTokenBalance = null;
			}
		}
	}
}

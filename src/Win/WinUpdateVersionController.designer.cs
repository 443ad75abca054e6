using Foundation;
using AppKit;

namespace Web3Tool.Win {
	[Register ("WinUpdateVersionController")]
	partial class WinUpdateVersionController
	{
		[Outlet]
		NSButton ButtonUpdate { get; set; }

		[Outlet]
		NSButton ButtonUpdatePercentage { get; set; }

		[Outlet]
		NSProgressIndicator ProgressIndicatorUpdate { get; set; }

		[Outlet]
		NSTextField TextFieldCurrentVersion { get; set; }

		[Outlet]
		NSTextField TextFieldLastVersion { get; set; }

		[Outlet]
		NSTextField TextFieldNewVersion { get; set; }

		[Outlet]
		NSTextField TextFieldPackageSize { get; set; }

		[Outlet]
		NSTextField TextFieldPackageSizeLable { get; set; }

		[Outlet]
		NSTextField TextFieldPercentageLable { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ButtonUpdate != null) {
				ButtonUpdate.Dispose ();
				ButtonUpdate = null;
			}

			if (ButtonUpdatePercentage != null) {
				ButtonUpdatePercentage.Dispose ();
				ButtonUpdatePercentage = null;
			}

			if (ProgressIndicatorUpdate != null) {
				ProgressIndicatorUpdate.Dispose ();
				ProgressIndicatorUpdate = null;
			}

			if (TextFieldCurrentVersion != null) {
				TextFieldCurrentVersion.Dispose ();
				TextFieldCurrentVersion = null;
			}

			if (TextFieldLastVersion != null) {
				TextFieldLastVersion.Dispose ();
				TextFieldLastVersion = null;
			}

			if (TextFieldNewVersion != null) {
				TextFieldNewVersion.Dispose ();
				TextFieldNewVersion = null;
			}

			if (TextFieldPackageSize != null) {
				TextFieldPackageSize.Dispose ();
				TextFieldPackageSize = null;
			}

			if (TextFieldPackageSizeLable != null) {
				TextFieldPackageSizeLable.Dispose ();
				TextFieldPackageSizeLable = null;
			}

			if (TextFieldPercentageLable != null) {
				TextFieldPercentageLable.Dispose ();
				TextFieldPercentageLable = null;
			}
		}
	}
}

using System;
using Foundation;
using AppKit;

namespace Web3Tool.Win {
	/// <summary>
	/// The XIB names its custom class by this registered string, so both must match.
	/// </summary>
	[Register ("WinMarketAccount")]
	public class WinMarketAccount : NSWindow {
		// Called when created from unmanaged code
		public WinMarketAccount (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinMarketAccount (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}

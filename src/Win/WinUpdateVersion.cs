using System;
using Foundation;
using AppKit;

namespace Web3Tool.Win {
	/// <summary>
	/// The XIB refers to this window by this registered name; keep them identical.
	/// </summary>
	[Register ("WinUpdateVersion")]
	public class WinUpdateVersion : NSWindow {
		// Called when created from unmanaged code
		public WinUpdateVersion (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WinUpdateVersion (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}

/*
 * An NSView subclass registered with the Objective-C runtime for nib loading. Both constructors
 * call Initialize, which is empty, so behaviour is NSView's own.
 */
using System;
using AppKit;
using Foundation;

namespace Web3Tool.SubView
{
	[Register("SubViewHoneyDetection")]
	public partial class SubViewHoneyDetection : NSView
	{
		public SubViewHoneyDetection (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export ("initWithCoder:")]
		public SubViewHoneyDetection (NSCoder coder) : base (coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
	}
}

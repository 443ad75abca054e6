/*
 * An NSView subclass registered with the Objective-C runtime so a nib can create it. Both
 * constructors call Initialize, which is empty, so all behaviour is plain NSView.
 */
using System;
using AppKit;
using Foundation;

namespace Web3Tool.SubView
{
	[Register("SubViewBaseContractManage")]
	public partial class SubViewBaseContractManage : NSView
	{
		public SubViewBaseContractManage (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export ("initWithCoder:")]
		public SubViewBaseContractManage (NSCoder coder) : base (coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
	}
}

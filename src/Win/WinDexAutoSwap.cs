/*
 * Defines a native window class registered under "WinDexAutoSwap" so interface files can create
 * it; constructors only pass to the base.
 */
using System;

using Foundation;
using AppKit;

namespace Web3Tool.Win
{
	[Register ("WinDexAutoSwap")]
	public class WinDexAutoSwap : NSWindow
	{
		/// <summary>
		/// Called when the runtime wraps an existing native window instance.
		/// </summary>
		public WinDexAutoSwap (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public WinDexAutoSwap (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}

/*
 * Window type registered for nib loading as WinChain; its constructors and nib wake-up only defer
 * to NSWindow.
 */
using Foundation;
using System;
using AppKit;

namespace Web3Tool.Win
{
    [Register("WinChain")]
    public class WinChain : NSWindow
    {
        public WinChain (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public WinChain (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

/*
 * Window class bound by its registered name to a nib window; it adds nothing beyond the base
 * NSWindow construction and nib wake-up.
 */
using Foundation;
using System;
using AppKit;

namespace Web3Tool.Win
{
    [Register("WinBatchTranser")] 
    public class WinBatchTranser : NSWindow
    {
        public WinBatchTranser (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public WinBatchTranser (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

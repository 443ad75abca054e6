/*
 * Window class registered with the Objective-C runtime as WinLPAutoSwap, with only the handle and
 * decoder constructors nib loading needs and no behaviour of its own.
 */
using System;
using Foundation;
using AppKit;
using Web3Tool.DataModel;
using Mono.Data.Sqlite;

namespace Web3Tool.Win
{
    [Register ("WinLPAutoSwap")]
    public class WinLPAutoSwap : NSWindow
    {
        #region Constructors
        public WinLPAutoSwap (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public WinLPAutoSwap (NSCoder coder) : base (coder)
        {
        }
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
		
        #endregion
    }
}

/*
 * Native window class for the chain-edit dialog, registered with the Objective-C runtime so nib
 * loading can create it from a handle or a decoder.
 */
using System;
using Foundation;
using AppKit;
using Web3Tool.DataModel;
using Mono.Data.Sqlite;

namespace Web3Tool.Win
{
    [Register ("WinChainUpdate")]
    public class WinChainUpdate : NSWindow
    {
        #region Constructors
        public WinChainUpdate (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public WinChainUpdate (NSCoder coder) : base (coder)
        {
        }
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
		
        #endregion
    }
}

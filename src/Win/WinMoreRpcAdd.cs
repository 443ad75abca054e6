/*
 * Native window registered as WinMoreRpcAdd; WinMoreRpcAddController casts its base window to this
 * type, so the nib's window must be of this class.
 */
using System;
using Foundation;
using AppKit;
using Web3Tool.DataModel;
using Mono.Data.Sqlite;

namespace Web3Tool.Win
{
    [Register ("WinMoreRpcAdd")]
    public class WinMoreRpcAdd : NSWindow
    {
        #region Constructors
        public WinMoreRpcAdd (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public WinMoreRpcAdd (NSCoder coder) : base (coder)
        {
        }
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
		
        #endregion
    }
}

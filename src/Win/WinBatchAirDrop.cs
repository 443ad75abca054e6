using System;

using Foundation;
using AppKit;
using Nethereum.Web3;
using WebKit;
using CoreFoundation;
using System.Numerics;
namespace Web3Tool.Win
{
    /// <summary>
    /// Registers this name with the Objective-C runtime so a XIB can create the window by it.
    /// </summary>
    [Register("WinBatchAirDrop")]
    public class WinBatchAirDrop : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public WinBatchAirDrop(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public WinBatchAirDrop(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Runs once outlets are connected.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion

       
    }
}

using System;

using Foundation;
using AppKit;
using Web3Tool.DataModel;
using Web3Tool.FunClass;
using Nethereum.Web3;
using System.Linq;
using CoreGraphics;

namespace Web3Tool.Win
{
    /// <summary>
    /// Exposes this class to Objective-C under the name "WinBatchToSingle", the class name the
    /// window's XIB refers to.
    /// </summary>
    [Register ("WinBatchToSingle")]
    public class WinBatchToSingle : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public WinBatchToSingle (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WinBatchToSingle (NSCoder coder) : base (coder)
        {
        }

        #endregion

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

using System;

using Foundation;
using AppKit;

namespace Web3Tool.Win
{
    /// <summary>
    /// Registered under the name WinPasswordAffirm so a XIB can refer to this window class by that
    /// name.
    /// </summary>
    [Register ("WinPasswordAffirm")]
    public class WinPasswordAffirm : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public WinPasswordAffirm (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WinPasswordAffirm (NSCoder coder) : base (coder)
        {
        }

        #endregion

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

using System;

using Foundation;
using AppKit;
using Web3Tool.FunClass;

namespace Web3Tool.Win
{
    /// <summary>
    /// Registered under the name WinLogin so a XIB can create it; WinLoginController casts its
    /// window to this type.
    /// </summary>
    [Register ("WinLogin")]
    public class WinLogin : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public WinLogin (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WinLogin (NSCoder coder) : base (coder)
        {
        }

        #endregion

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

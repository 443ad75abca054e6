using System;

using Foundation;
using AppKit;

namespace Web3Tool.Win
{
    /// <summary>
    /// Registered under the name WinUpdateAccount so a XIB can create it;
    /// WinUpdateAccountController casts its window to this type.
    /// </summary>
    [Register ("WinUpdateAccount")]
    public class WinUpdateAccount : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public WinUpdateAccount (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WinUpdateAccount (NSCoder coder) : base (coder)
        {
        }

        #endregion

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

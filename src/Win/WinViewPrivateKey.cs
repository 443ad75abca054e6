using System;

using Foundation;
using AppKit;

namespace Web3Tool.Win
{
    /// <summary>
    /// Registered under the name WinViewPrivateKey so a XIB can create it;
    /// WinViewPrivateKeyController casts its window to this type.
    /// </summary>
    [Register ("WinViewPrivateKey")]
    public class WinViewPrivateKey : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public WinViewPrivateKey (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WinViewPrivateKey (NSCoder coder) : base (coder)
        {
        }

        #endregion

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}

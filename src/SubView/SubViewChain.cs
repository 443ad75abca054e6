using System;
using AppKit;
using Foundation;

namespace Web3Tool.SubView
{
    /// <summary>
    /// SubViewChainController.View casts to this type, so the SubViewChain nib's root view must use
    /// this class.
    /// </summary>
    [Register("SubViewChain")]
    public class SubViewChain:NSView
    {

        // Called when created from unmanaged code
        public SubViewChain(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewChain(NSCoder coder) : base(coder)
        {
            Initialize();
        }

       
        // Shared initialization code
        void Initialize()
        {
        }

       
    }
}

/*
 * Registers the SubViewManageAccount view class with the Objective-C runtime so the XIB can create
 * it; Initialize is an empty shared hook.
 */
using AppKit;
using Foundation;

namespace Web3Tool.SubView
{
    [Register("SubViewManageAccount")]
    public partial class SubViewManageAccount : NSView
    {
        public SubViewManageAccount(System.IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SubViewManageAccount(NSCoder coder) : base(coder) {
            Initialize();
        }

        void Initialize() {
        }
    }
}

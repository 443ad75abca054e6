/*
 * Registers the SubViewCreateAccount view class with the Objective-C runtime so the XIB can create
 * it; Initialize is an empty shared hook.
 */
using AppKit;
using Foundation;

namespace Web3Tool.SubView
{
    [Register("SubViewCreateAccount")]
    public partial class SubViewCreateAccount : NSView
    {
        public SubViewCreateAccount(System.IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SubViewCreateAccount(NSCoder coder) : base(coder) {
            Initialize();
        }

        void Initialize() {
        }
    }
}

using System;
using Foundation;
using AppKit;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using CoreGraphics;

namespace Web3Tool.SubView
{
    /// <summary>
    /// Registers the class under this name with the Objective-C runtime, so XIB files can
    /// instantiate it.
    /// </summary>
    [Register("SubViewContractManage")]
    public class SubViewContractManage : NSView
    {
        // Called when created from unmanaged code
        public SubViewContractManage(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewContractManage(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }
    }
}

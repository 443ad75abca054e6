// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using System;
using Foundation;
using System.CodeDom.Compiler;

namespace Web3Tool.SubView
{
	/// <summary>
	/// The registered name lets the Objective-C runtime and the XIB create this view; renaming the
	/// class alone keeps that name.
	/// </summary>
	[Register ("SubViewDexManage")]
	public class SubViewDexManage : AppKit.NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public SubViewDexManage(IntPtr handle) : base(handle)
        {
            // Both constructors call this so that shared setup runs whichever path creates the
            // view.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewDexManage(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

    }
}

using System;
using AppKit;
using Foundation;

namespace Web3Tool.SubView
{
	/// <summary>
	/// 账户导入
	/// </summary>
	[Register ("SubViewImportAccount")]
	public partial class SubViewImportAccount : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public SubViewImportAccount (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SubViewImportAccount (NSCoder coder) : base (coder)
		{
			// Every constructor must call Initialize, so shared setup runs however the view is
			// created.
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}


		#endregion
	}
}

/*
 * Defines a plain NSView subclass and a controller that shows it. The controller builds its view
 * in code: LoadView creates a SubViewMoreRpc and gives it a blue layer background, and the
 * strongly typed View property casts back to that type. The two-argument constructor keeps the
 * connection in Conn.
 */
using System;
using Foundation;
using AppKit;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;
using Web3Tool.DataSource;
using CoreGraphics;



namespace Web3Tool.SubView
{
    [Register("SubViewMoreRpc")]
    public class SubViewMoreRpc : NSView
    {
        public SubViewMoreRpc()
        {
            Initialize();
        }

        public SubViewMoreRpc(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewMoreRpc(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
    }

    [Register("SubViewMoreRpcController")]
    public class SubViewMoreRpcController : NSViewController
    {
        /// <summary>
        /// Assigned only by the constructor taking a connection and a chain.
        /// </summary>
        SqliteConnection Conn;

        // Called when created from unmanaged code
        public SubViewMoreRpcController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewMoreRpcController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public SubViewMoreRpcController() : base("SubViewMoreRpc", NSBundle.MainBundle)
        {
            Initialize();
        }

        public SubViewMoreRpcController(SqliteConnection conn,ChainModel chain) : base("SubViewMoreRpc", NSBundle.MainBundle)
        {
            Conn = conn;

            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }
        #region Methods
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }
        public override void LoadView()
        {
            // The typed View property is read-only, so the new view is assigned through base.View;
            // since base.LoadView is not called, the view comes from this line and not from the
            // SubViewMoreRpc nib.
            base.View = new SubViewMoreRpc();
            // Layer is null until WantsLayer is set, so this must precede the background colour
            // assignment.
            View.WantsLayer = true;//Enabling layer(s) for the View
            View.Layer.BackgroundColor = NSColor.Blue.CGColor;
        }
        #endregion
        #region Properties

        // Strongly typed view accessor
        public new SubViewMoreRpc View
        {
            // The cast holds for views created by LoadView, which always produces a
            // SubViewMoreRpc.
            get { return (SubViewMoreRpc)base.View; }
        }

        #endregion

    }
}

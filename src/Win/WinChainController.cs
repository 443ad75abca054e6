/*
 * Loads the WinChain nib and offers three ways to show its window: as an application-modal window,
 * as a plain front key window, or as a sheet attached to a given parent window. Window casts the
 * loaded base window to WinChain.
 */
using Foundation;
using System;
using AppKit;

namespace Web3Tool.Win
{
    [Register("WinChainController")] 
    public class WinChainController : NSWindowController
    {
        public WinChainController (IntPtr handle) : base (handle)
        {
        }
        [Export("initWithCoder:")]
        public WinChainController (NSCoder coder) : base (coder)
        {
        }

        public WinChainController () : base ("WinChain")
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }

        public new WinChain Window {
            get { return (WinChain)base.Window; }
        }

        public void ShowWindowModal ()
        {
            // RunModalForWindow blocks the caller until something ends the modal session.
            NSApplication.SharedApplication.RunModalForWindow (Window);
        }

        public void ShowWindow ()
        {
            Window.MakeKeyAndOrderFront (this);
        }

        public void ShowSheet(NSWindow inWindow)
        {
            NSApplication.SharedApplication.BeginSheet(Window, inWindow);
        }
    }
}

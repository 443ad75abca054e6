/*
 * Window delegate that quits the application when its window is asked to close.
 */
using System;
using AppKit;
using Foundation;

namespace Web3Tool.Delegate
{
    public class MainWinDelegate : NSWindowDelegate
    {
        public MainWinDelegate()
        {
        }

        /// <summary>
        /// Both branches call Terminate and return true, so closing the window always ends the app,
        /// whether or not any windows report unsaved changes.
        /// </summary>
        public override bool WindowShouldClose(NSObject sender)
        {
            NSArray dangerousWindows = NSApplication.SharedApplication.DangerousWindows;

             if (dangerousWindows.Count == 0)
             {
                  NSApplication.SharedApplication.Terminate(sender);
                  return true;
             }

             NSApplication.SharedApplication.Terminate(sender);
             return true;



        }



    }
}

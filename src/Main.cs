/*
 * Starts the Cocoa app: it initialises AppKit, installs AppDelegate, then enters the main event
 * loop.
 */
using AppKit;

namespace Web3Tool
{
    public static class MainClass
    {
        public static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }
    }
}

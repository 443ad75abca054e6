// Stand-in for Xamarin.Mac's AppKit (no Apple code; draws nothing): controls keep their values, windows and
// controllers load their "nibs" through StandIn (Runtime.cs), dialogs print and read their answer there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>
    /// Models AppKit's controls, tables, menus, alerts, panels and windows as plain objects that
    /// keep whatever is set on them. A view or window controller loads its view or window on first
    /// access, and after a successful load it calls its did-load hook. Setting a window's content
    /// view, or its content controller, links that view back to the window. A view's Window
    /// property follows those links, or else asks its superview. Alerts and panels run their modal
    /// loop on the main thread through StandIn.
    /// </summary>
    public interface INSPasteboardWriting : INativeObject { }
    public interface INSComboBoxDataSource : INativeObject { }
    public interface INSTableViewDelegate : INativeObject { }
    public interface INSWindowDelegate : INativeObject { }

    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }
    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }
    public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }
    public enum NSWindowLevel : long { Normal = 0, Floating = 3, ModalPanel = 8, PopUpMenu = 101 }
    [Flags] public enum NSWindowCollectionBehavior : ulong { Default = 0, FullScreenNone = 1 << 9 }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) { }
        public virtual bool BecomeFirstResponder() => true;
    }

    public class NSView : NSResponder
    {
        internal NSWindow window;              // set when the view is a window's content
        internal NSViewController controller;  // the controller whose View this is
        readonly List<NSView> subviews = new List<NSView>();
        CALayer layer;

        public NSView() { }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(NSCoder coder) { }

        public bool Hidden { get; set; }
        public string Identifier { get; set; }
        public CGRect Frame { get; set; }
        public bool WantsLayer { get; set; }
        public CALayer Layer { get => layer ?? (layer = new CALayer()); set => layer = value; }
        public bool NeedsLayout { get; set; }
        public virtual void Layout() { NeedsLayout = false; }
        public void SetFrameSize(CGSize size) { Frame = new CGRect(Frame.X, Frame.Y, size.Width, size.Height); }
        public virtual NSObject[] AccessibilityVisibleColumns => new NSObject[0];

        public NSView Superview { get; private set; }
        public void AddSubview(NSView view) { view.RemoveFromSuperview(); subviews.Add(view); view.Superview = this; }
        public void RemoveFromSuperview() { Superview?.subviews.Remove(this); Superview = null; }

        // The window showing this view: its own, its super view's, or the main window for the shown sub view.
        public NSWindow Window
        {
            get
            {
                if (window != null) return window;
                var app = NSApplication.SharedApplication;
                if (controller != null && controller == app.CurrentContentController) return app.MainWindow;
                return Superview?.Window;
            }
        }
    }

    public class NSControl : NSView
    {
        static readonly Regex Leading = new Regex(@"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");
        string text = "";

        public virtual string StringValue { get => text; set => text = value ?? ""; }
        // Like Cocoa: the leading number of the text, 0 when there is none.
        public double DoubleValue
        {
            get { var m = Leading.Match(StringValue); return m.Success ? double.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture) : 0; }
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }
        public int IntValue { get => (int)Math.Truncate(DoubleValue); set => StringValue = value.ToString(CultureInfo.InvariantCulture); }
        public bool Enabled { get; set; } = true;
        public NSFont Font { get; set; }
        public nint Tag { get; set; }
        public event EventHandler Activated;
        internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NSTextField : NSControl
    {
        public NSColor TextColor { get; set; }
        public event EventHandler Changed;
        internal void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
            NSNotificationCenter.DefaultCenter.PostNotificationName("NSTextFieldTextDidChangeNotification", this);
        }
    }

    public class NSSecureTextField : NSTextField { }

    public class NSButton : NSControl
    {
        public string Title { get; set; } = "";
        public string AlternateTitle { get; set; } = "";
        public NSCellStateValue State { get; set; }
        // A button's value is its state, as in Cocoa.
        public override string StringValue
        {
            get => ((long)State).ToString(CultureInfo.InvariantCulture);
            set => State = long.TryParse(value, out long v) ? (NSCellStateValue)Math.Sign(v) : NSCellStateValue.Off;
        }
    }

    public class NSComboBoxDataSource : NSObject, INSComboBoxDataSource
    {
        public virtual nint ItemCount(NSComboBox comboBox) => 0;
        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;
        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;
        public virtual string CompletedString(NSComboBox comboBox, string uncompletedString) => null;
    }

    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> items = new List<NSObject>();

        // With a data source the items are read through it, as with usesDataSource.
        public INSComboBoxDataSource DataSource { get; set; }
        NSComboBoxDataSource Source => DataSource as NSComboBoxDataSource;
        public nint Count => Source?.ItemCount(this) ?? items.Count;
        public nint SelectedIndex { get; internal set; } = -1;
        public event EventHandler SelectionChanged;
        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        public void Add(NSObject value) => items.Add(value);
        public void RemoveAll() { items.Clear(); SelectedIndex = -1; }
        public NSObject GetItemObject(nint index) => Source != null ? Source.ObjectValueForItem(this, index) : items[(int)index];
        public void SelectItem(nint index)
        {
            bool inRange = index >= 0 && index < Count;
            SelectedIndex = inRange ? index : -1;
            if (inRange) StringValue = GetItemObject(index)?.ToString() ?? "";
        }
        internal string[] Titles()
        {
            var titles = new List<string>();
            for (nint i = 0; i < Count; i++) titles.Add(GetItemObject(i)?.ToString() ?? "");
            return titles.ToArray();
        }
    }

    public class NSImageView : NSControl { }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }
        public bool Animating { get; private set; }
        public void StartAnimation(NSObject sender) => Animating = true;
        public void StopAnimation(NSObject sender) => Animating = false;
    }

    public class NSScrollView : NSView
    {
        public NSView DocumentView { get; set; }
        public bool HasHorizontalScroller { get; set; }
        public bool HasVerticalScroller { get; set; }
    }

    public class NSCell : NSObject { public string StringValue { get; set; } = ""; }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn() { }
        public NSTableColumn(string identifier) { Identifier = identifier; }
        public string Identifier { get; set; }
        public string Title { get; set; } = "";
        public NSCell DataCell { get; set; } = new NSCell();
    }

    public class NSTableRowView : NSView { public NSColor BackgroundColor { get; set; } }

    public class NSTableView : NSControl
    {
        // The nib's columns are unknown: 16 untitled ones (src's widest table has 14).
        readonly NSObject[] columns = Enumerable.Range(0, 16).Select(i => new NSTableColumn("column" + i)).ToArray<NSObject>();

        public INSTableViewDelegate Delegate { get; set; }
        public override NSObject[] AccessibilityVisibleColumns => columns;
        public NSIndexSet SelectedRows { get; private set; } = new NSIndexSet();
        public void SelectRow(nint row, bool byExtendingSelection) => SelectRows(NSIndexSet.FromIndex(row), byExtendingSelection);
        public void SelectRows(NSIndexSet rows, bool byExtendingSelection)
        {
            var set = new NSMutableIndexSet();
            if (byExtendingSelection) set.Add(SelectedRows);
            set.Add(rows);
            SelectedRows = set;
        }
        /// <summary>
        /// Does nothing here, so the delegate's GetViewForItem is never called. AppKit would ask
        /// the delegate again for the views of the visible rows.
        /// </summary>
        public void ReloadData() { }
        // No cell views: a control clicked in a row (e.g. a row's check box) is taken to be in the selected row.
        public nint RowForView(NSView view) => SelectedRows.Select(r => (nint)r).DefaultIfEmpty(-1).First();
        // No cell views come from a nib: callers make their own.
        public NSView MakeView(string identifier, NSObject owner) => null;
        /// <summary>
        /// Always returns a new, unattached row view, even for a row that is not visible and even
        /// when makeIfNecessary is false. AppKit returns the table's existing row view, or null
        /// when there is none and none may be made, so a colour set on the view returned here is
        /// not kept.
        /// </summary>
        public NSTableRowView GetRowView(nint row, bool makeIfNecessary) => new NSTableRowView();
    }

    public class NSTableViewDelegate : NSObject, INSTableViewDelegate
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual bool ShouldTrackCell(NSTableView tableView, NSCell cell, NSTableColumn tableColumn, nint row) => true;
    }

    public class NSToolbarItem : NSObject
    {
        public NSToolbarItem() { }
        public NSToolbarItem(IntPtr handle) : base(handle) { }
        public string Label { get; set; } = "";
        public nint Tag { get; set; }
    }

    public class NSFont : NSObject
    {
        NSFont(nfloat size) { PointSize = size; }
        public nfloat PointSize { get; }
        /// <summary>
        /// Keeps only the size. AppKit returns the bold system font at that size.
        /// </summary>
        public static NSFont BoldSystemFontOfSize(nfloat size) => new NSFont(size);
    }

    public class NSColor : NSObject
    {
        readonly nfloat r, g, b, a;
        NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { r = red; g = green; b = blue; a = alpha; }
        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
        public static NSColor Red => FromRgb(1, 0, 0);
        public static NSColor Green => FromRgb(0, 1, 0);
        public static NSColor Blue => FromRgb(0, 0, 1);
        /// <summary>
        /// Uses fixed components. AppKit's system green is a dynamic colour that changes with the
        /// appearance.
        /// </summary>
        public static NSColor SystemGreen => FromRgb(0.2f, 0.78f, 0.35f);
        public CGColor CGColor => new CGColor(r, g, b, a);
    }

    public class NSScreen : NSObject
    {
        public static NSScreen MainScreen { get; } = new NSScreen();
        /// <summary>
        /// Always a fixed 1440 by 900 frame, whatever the display. AppKit gives the actual frame of
        /// the main screen.
        /// </summary>
        public CGRect Frame => new CGRect(0, 0, 1440, 900);
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem() { }
        public NSMenuItem(string title) { Title = title; }
        public string Title { get; set; } = "";
        public NSMenu Submenu { get; set; }
        public event EventHandler Activated;
        // What choosing the item does; false when nothing listens.
        internal bool Activate() { var h = Activated; h?.Invoke(this, EventArgs.Empty); return h != null; }
    }

    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();
        public NSMenu() { }
        public NSMenu(string title) { Title = title; }
        public string Title { get; set; } = "";
        public void AddItem(NSMenuItem item) => items.Add(item);
        public NSMenuItem ItemWithTitle(string title) => items.FirstOrDefault(i => i.Title == title);
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();
        public NSAlertStyle AlertStyle { get; set; } = NSAlertStyle.Warning;
        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSButton[] Buttons => buttons.ToArray();
        public NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title, Tag = 1000 + buttons.Count };
            buttons.Add(b);
            return b;
        }

        // Prints the alert and reads the button's number (1000, 1001, ...) from the next input line;
        // an empty line, the end of input or a line that is no number (left for the command reader) answer 1000.
        public nint RunModal() => StandIn.OnMainThread(() =>
        {
            var names = buttons.Count == 0 ? new[] { "OK" } : buttons.Select(b => b.Title).ToArray();
            Console.WriteLine("alert " + AlertStyle + ": " + MessageText + " | " + InformativeText + " | "
                + string.Join("  ", names.Select((n, i) => (1000 + i) + "=" + n)));
            string line = StandIn.NextLine(false), answer = line?.Trim();
            if (!string.IsNullOrEmpty(answer) && !long.TryParse(answer, out _)) { StandIn.Unread(line); return (nint)1000; }
            if (line != null) Console.WriteLine("> " + line);
            return string.IsNullOrEmpty(answer) ? 1000 : (nint)long.Parse(answer);
        });
    }

    public class NSSavePanel : NSObject
    {
        public static NSSavePanel SavePanel => new NSSavePanel();
        public NSUrl DirectoryUrl { get; set; }
        public string NameFieldStringValue { get; set; } = "";
        public string[] AllowedFileTypes { get; set; }
        public NSUrl Url { get; protected set; }

        // Prints the panel and reads a path from the next input line: 1 (OK) with Url, or 0 (cancel) on an empty
        // line, the end of input or a command (left for the command reader).
        public nint RunModal() => StandIn.OnMainThread(() =>
        {
            Console.WriteLine(Describe());
            string line = StandIn.NextLine(false), answer = line?.Trim();
            if (StandIn.IsCommand(answer)) { StandIn.Unread(line); return (nint)0; }
            if (line != null) Console.WriteLine("> " + line);
            if (string.IsNullOrEmpty(answer)) return (nint)0;
            Url = NSUrl.FromFilename(Choose(answer));
            return (nint)1;
        });

        internal virtual string Describe() => "save panel: " + NameFieldStringValue + " in " + DirectoryUrl?.Path
            + (AllowedFileTypes == null ? "" : " (" + string.Join(", ", AllowedFileTypes) + ")");

        internal virtual string Choose(string answer)
        {
            string path = Path.IsPathRooted(answer) || DirectoryUrl == null ? answer : Path.Combine(DirectoryUrl.Path, answer);
            if (AllowedFileTypes?.Length > 0 && !AllowedFileTypes.Any(t => path.EndsWith("." + t, StringComparison.OrdinalIgnoreCase)))
                path += "." + AllowedFileTypes[0];
            return path;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        internal override string Describe() => "open panel: choose " + (CanChooseFiles ? "a file" : "")
            + (CanChooseFiles && CanChooseDirectories ? " or " : "") + (CanChooseDirectories ? "a directory" : "");
        internal override string Choose(string answer) => answer;
    }

    public class NSPasteboard : NSObject
    {
        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();
        nint changeCount;
        public nint ClearContents() => ++changeCount;
        public bool WriteObjects(INSPasteboardWriting[] objects)
        {
            // Only prints each object and returns true; nothing reaches the system pasteboard,
            // unlike in AppKit.
            foreach (var o in objects) Console.WriteLine("pasteboard " + o);
            return true;
        }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();
        /// <summary>
        /// Only prints the URL or path and returns true. AppKit would open it in its default
        /// application.
        /// </summary>
        public bool OpenUrl(NSUrl url) { Console.WriteLine("open " + url.AbsoluteString); return true; }
        public bool OpenFile(string fullPath) { Console.WriteLine("open " + fullPath); return true; }
    }

    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
    }

    public class NSWindow : NSResponder
    {
        NSView contentView;
        NSViewController contentViewController;

        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindow(NSCoder coder) { }

        public INSWindowDelegate Delegate { get; set; }
        public NSWindowLevel Level { get; set; }
        public NSWindowCollectionBehavior CollectionBehavior { get; set; }
        public CGRect Frame { get; private set; } = new CGRect(0, 0, 800, 600);
        public void SetFrame(CGRect frame, bool display) => Frame = frame;
        public NSWindowController WindowController { get; internal set; }
        public NSResponder FirstResponder { get; private set; }
        /// <summary>
        /// Sets the responder without asking anything and always returns true. AppKit first asks
        /// the current first responder to resign and the new one to become first responder, and
        /// returns false if either refuses.
        /// </summary>
        public bool MakeFirstResponder(NSResponder responder) { FirstResponder = responder; return true; }
        public NSWindow SheetParent { get; internal set; }

        public NSView ContentView
        {
            get => contentView;
            set { if (contentView != null) contentView.window = null; contentView = value; if (value != null) value.window = this; }
        }
        public NSViewController ContentViewController
        {
            get => contentViewController;
            set { contentViewController = value; ContentView = value?.View; }
        }

        public void MakeKeyAndOrderFront(NSObject sender) => StandIn.Open(this);
        public void OrderOut(NSObject sender) => StandIn.Close(this);
        public event EventHandler WillClose;
        /// <summary>
        /// The will-close notification goes only to the WillClose event and to the delegate. AppKit
        /// also posts it to the default notification center, where any other observers receive it.
        /// </summary>
        public virtual void Close()
        {
            StandIn.Close(this);
            WillClose?.Invoke(this, EventArgs.Empty);
            (Delegate as NSWindowDelegate)?.WillClose(new NSNotification("NSWindowWillCloseNotification", this));
        }
        // The close button: asks the delegate first.
        public void PerformClose(NSObject sender)
        {
            if ((Delegate as NSWindowDelegate)?.WindowShouldClose(sender) ?? true) Close();
        }
    }

    public class NSViewController : NSResponder
    {
        NSView view;
        bool loading;

        public NSViewController() { }
        public NSViewController(IntPtr handle) : base(handle) { }
        public NSViewController(NSCoder coder) { }
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; }

        public string NibName { get; }
        public bool ViewLoaded => view != null;

        // Loaded on first use: LoadView, then ViewDidLoad.
        public NSView View
        {
            get
            {
                if (view == null && !loading)
                {
                    loading = true;
                    try { LoadView(); } finally { loading = false; }
                    if (view != null) ViewDidLoad();
                }
                return view;
            }
            set { view = value; if (value != null) value.controller = this; }
        }

        public virtual void LoadView() => StandIn.LoadNib(this, typeof(NSView), NibName, v => View = (NSView)v);
        public virtual void ViewDidLoad() { }
        public virtual void ViewDidAppear() { }
    }

    public class NSWindowController : NSResponder
    {
        NSWindow window;
        bool loading;

        public NSWindowController() { }
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) { }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }

        public string WindowNibName { get; }
        public bool IsWindowLoaded => window != null;

        // Loaded on first use: LoadWindow, then WindowDidLoad.
        public NSWindow Window
        {
            get
            {
                if (window == null && !loading)
                {
                    loading = true;
                    try { LoadWindow(); } finally { loading = false; }
                    if (window != null) WindowDidLoad();
                }
                return window;
            }
            set { window = value; if (value != null) value.WindowController = this; }
        }

        public virtual void LoadWindow() => StandIn.LoadNib(this, typeof(NSWindow), WindowNibName, w => Window = (NSWindow)w);
        public virtual void WindowDidLoad() { }
        public virtual void ShowWindow(NSObject sender) => Window.MakeKeyAndOrderFront(sender);
        public virtual void Close() => window?.Close();
    }
}

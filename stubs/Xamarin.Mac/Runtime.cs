// Stand-in for Xamarin.Mac's application runtime (no Apple code; draws nothing): NSApplication, the main loop,
// the nib loader, and the typed commands on standard input that stand in for mouse and screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Foundation;

namespace AppKit
{
    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
    }

    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; private set; } = new NSApplication();

        // Starts afresh: a new shared application and notification center, no windows, no queued work.
        public static void Init()
        {
            StandIn.Reset();
            NSNotificationCenter.DefaultCenter = new NSNotificationCenter();
            SharedApplication = new NSApplication();
        }

        // Runs the main loop on the calling thread: Delegate.DidFinishLaunching, then commands from Console.In
        // until `quit`, the end of input or Terminate; then Delegate.WillTerminate. As AppKit's, it never returns:
        // the process ends with the main loop, its other threads with it, at once as AppKit's exit does
        // (Mono's Environment.Exit can wait forever for a thread that is inside a static constructor).
        public static void Main(string[] args)
        {
            StandIn.RunMain(SharedApplication);
            Console.Out.Flush();
            _exit(0);
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern void _exit(int status);

        // Runs one command line as the main loop would (see StandIn.Execute for the commands).
        public static void RunCommand(string line) => StandIn.Execute(line);

        NSApplication() { }

        public NSApplicationDelegate Delegate { get; set; }
        public NSMenu MainMenu { get; set; }
        public NSWindow[] Windows => StandIn.OpenWindows();
        public NSArray<NSWindow> DangerousWindows => new NSArray<NSWindow>(StandIn.OpenWindows());
        // The first open window that is no sheet.
        public NSWindow MainWindow => StandIn.OpenWindows().FirstOrDefault(w => w.SheetParent == null);

        NSViewController content;
        // Hook for the main window's view controller: the sub view controller that the main window currently shows.
        // Setting it loads its View, makes View.Window the main window and calls ViewDidAppear. `click`, `set` and
        // `show` fall back to it after the front window's controllers.
        public NSViewController CurrentContentController
        {
            get => content;
            set { content = value; if (value?.View != null) value.ViewDidAppear(); }
        }

        public void BeginSheet(NSWindow sheet, NSWindow docWindow) { sheet.SheetParent = docWindow; StandIn.Open(sheet); }
        /// <summary>
        /// AppKit's endSheet only ends the sheet's modal session and leaves it on screen until the
        /// caller orders it out; this stub removes it from the open windows at once and brings the
        /// last remaining window to the front.
        /// </summary>
        public void EndSheet(NSWindow sheet) => StandIn.Close(sheet);
        // Makes the window the front one and runs commands until StopModal; returns -1000 (stop), or -1001 (abort) on termination.
        public nint RunModalForWindow(NSWindow window) => StandIn.RunModal(window);
        public void StopModal() => StandIn.StopModal();
        /// <summary>
        /// AppKit's terminate first asks the delegate's ApplicationShouldTerminate, a method this
        /// stub's delegate does not have, and then ends the process without returning to the
        /// caller. This stub asks nothing and only sets a flag, so Terminate returns and the
        /// caller's later statements still run. The main loop stops at its next turn and calls
        /// WillTerminate only after that.
        /// </summary>
        public void Terminate(NSObject sender) => StandIn.Terminate();
    }

    // The stand-in's machinery: main-thread queue, input lines, open windows, nib loading and commands.
    internal static class StandIn
    {
        sealed class Modal { public bool Stopped; }

        sealed class State
        {
            public readonly object Gate = new object();
            public readonly Queue<(Action action, ManualResetEventSlim done)> Work = new Queue<(Action, ManualResetEventSlim)>();
            public readonly Queue<string> Lines = new Queue<string>();
            public string Unread;
            public bool ReaderStarted, Eof, Running, Terminated;
            public Thread MainThread;
            public readonly List<NSWindow> Windows = new List<NSWindow>();
            public NSWindow Front;
            public readonly Stack<Modal> Modals = new Stack<Modal>();
        }

        static State s = new State();
        static readonly Dictionary<string, Type> registered = new Dictionary<string, Type>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        internal static void Reset() => s = new State();

        // ---- main thread and main loop ----

        internal static void Invoke(Action action, bool wait)
        {
            // Without a running main loop the block runs at once on the calling thread.
            var st = s;
            var done = wait ? new ManualResetEventSlim() : null;
            bool queued = false;
            if (!wait || Thread.CurrentThread != st.MainThread)
                lock (st.Gate) if (st.Running && !st.Terminated) { st.Work.Enqueue((action, done)); Monitor.PulseAll(st.Gate); queued = true; }
            if (queued) done?.Wait(); else action();
        }

        internal static T OnMainThread<T>(Func<T> f)
        {
            T result = default(T);
            Invoke(() => result = f(), true);
            return result;
        }

        // Runs queued main-thread work; false when there was none.
        static bool RunWork(State st)
        {
            (Action action, ManualResetEventSlim done) item;
            lock (st.Gate) { if (st.Work.Count == 0) return false; item = st.Work.Dequeue(); }
            try { item.action(); } catch (Exception e) { Report(e); } finally { item.done?.Set(); }
            return true;
        }

        // The next input line (comments are echoed and skipped), running main-thread work while waiting;
        // null at the end of input or after Terminate. Without echo the caller echoes the line if it keeps it.
        internal static string NextLine(bool echo = true)
        {
            var st = s;
            StartReader(st);
            while (true)
            {
                if (RunWork(st)) continue;
                string line;
                lock (st.Gate)
                {
                    if (st.Terminated) return null;
                    if (st.Unread != null) { line = st.Unread; st.Unread = null; }
                    else if (st.Lines.Count > 0) line = st.Lines.Dequeue();
                    else
                    {
                        if (st.Eof) return null;
                        if (st.Work.Count == 0) Monitor.Wait(st.Gate);
                        continue;
                    }
                }
                if (line.TrimStart().StartsWith("#")) Console.WriteLine("> " + line);
                else { if (echo) Console.WriteLine("> " + line); return line; }
            }
        }

        // Gives a line back to be read (and echoed) again: an alert's answer that was a command.
        internal static void Unread(string line) { lock (s.Gate) s.Unread = line; }

        static void StartReader(State st)
        {
            lock (st.Gate) { if (st.ReaderStarted) return; st.ReaderStarted = true; }
            var input = Console.In;
            new Thread(() =>
            {
                try { for (string l; (l = input.ReadLine()) != null;) lock (st.Gate) { st.Lines.Enqueue(l); Monitor.PulseAll(st.Gate); } }
                catch (Exception) { }
                lock (st.Gate) { st.Eof = true; Monitor.PulseAll(st.Gate); }
            }) { IsBackground = true, Name = "stand-in input" }.Start();
        }

        // Runs main-thread work for that long.
        static void Wait(double seconds)
        {
            var st = s;
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                if (RunWork(st)) continue;
                lock (st.Gate)
                {
                    var left = end - DateTime.UtcNow;
                    if (st.Terminated || left <= TimeSpan.Zero) return;
                    if (st.Work.Count == 0) Monitor.Wait(st.Gate, left);
                }
            }
        }

        static void RunLoop(Func<bool> stop)
        {
            while (!stop())
            {
                string line = NextLine();
                if (line == null) { Terminate(); return; }
                Execute(line);
            }
        }

        internal static void RunMain(NSApplication app)
        {
            var st = s;
            st.MainThread = Thread.CurrentThread;
            st.Running = true;
            try
            {
                app.Delegate?.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", app));
                RunLoop(() => st.Terminated);
                app.Delegate?.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification", app));
            }
            finally
            {
                lock (st.Gate) { st.Terminated = true; st.Running = false; }
                while (RunWork(st)) { }
            }
        }

        internal static void Terminate() { var st = s; lock (st.Gate) { st.Terminated = true; Monitor.PulseAll(st.Gate); } }

        internal static nint RunModal(NSWindow window)
        {
            var st = s;
            var modal = new Modal();
            Open(window);
            st.Modals.Push(modal);
            try { RunLoop(() => modal.Stopped || st.Terminated); }
            finally { st.Modals.Pop(); }
            return modal.Stopped ? -1000 : -1001;
        }

        internal static void StopModal() { if (s.Modals.Count > 0) s.Modals.Peek().Stopped = true; }

        static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.WriteLine("! " + e);
        }

        // ---- windows ----

        internal static NSWindow[] OpenWindows() { lock (s.Gate) return s.Windows.ToArray(); }
        internal static NSWindow Front { get { lock (s.Gate) return s.Front; } }
        internal static void Open(NSWindow w) { lock (s.Gate) { if (!s.Windows.Contains(w)) s.Windows.Add(w); s.Front = w; } }
        internal static void Close(NSWindow w)
        {
            lock (s.Gate)
            {
                if (!s.Windows.Remove(w)) return;
                if (s.Front == w) s.Front = s.Windows.LastOrDefault();
            }
        }

        // Objects that commands go to, in order: the front window's controllers, the shown sub view, the main window's.
        static List<object> Targets()
        {
            var app = NSApplication.SharedApplication;
            NSWindow front = Front, main = app.MainWindow;
            var list = new List<object> { front?.WindowController ?? (object)front, front?.ContentViewController,
                app.CurrentContentController, main?.WindowController ?? (object)main, main?.ContentViewController };
            return list.Where(o => o != null).Distinct().ToList();
        }

        // ---- nib loading ----

        // Creates the nib's root (the class [Register]ed under the nib's name, else rootType), fills the [Outlet]s of
        // the owner and of the root with new controls, then calls AwakeFromNib on them, the root and the owner.
        internal static void LoadNib(NSObject owner, Type rootType, string nibName, Action<NSObject> setRoot)
        {
            if (nibName == null)
            {
                string name = owner.GetType().GetCustomAttribute<RegisterAttribute>()?.Name ?? owner.GetType().Name;
                nibName = name.EndsWith("Controller") ? name.Substring(0, name.Length - 10) : name;
            }
            Type type = FindRegistered(nibName);
            // AppKit builds the objects stored in the nib file and connects the outlets to them.
            // This stub reads no nib file. The root is the class whose [Register] name matches the
            // nib name, else rootType. Each empty outlet gets a new instance of its property type,
            // and outlets with the same name and a fitting type share one instance. The controls
            // therefore have none of the titles, items, layout or actions that a nib would set.
            var root = (NSObject)Create(type != null && rootType.IsAssignableFrom(type) ? type : rootType);
            setRoot(root);
            var made = new Dictionary<string, NSObject>();
            var created = new List<NSObject>();
            FillOutlets(owner, made, created, 0);
            FillOutlets(root, made, created, 0);
            foreach (var o in created) o.AwakeFromNib();
            root.AwakeFromNib();
            owner.AwakeFromNib();
        }

        // The [Register]ed classes of the loaded assemblies that use this one.
        static Type FindRegistered(string name)
        {
            lock (registered)
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!scanned.Add(a) || a.IsDynamic || !a.GetReferencedAssemblies().Any(r => r.Name == "Xamarin.Mac")) continue;
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                        if (t.GetCustomAttribute<RegisterAttribute>(false)?.Name is string n && !registered.ContainsKey(n)) registered[n] = t;
                }
            return registered.TryGetValue(name, out var found) ? found : null;
        }

        static object Create(Type t)
        {
            if (t.IsAbstract || t.IsInterface) return null;
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = t.GetConstructor(any, null, new[] { typeof(IntPtr) }, null);
            if (ctor != null) return ctor.Invoke(new object[] { IntPtr.Zero });
            return t.GetConstructor(any, null, Type.EmptyTypes, null)?.Invoke(null);
        }

        // The type and its bases up to NSObject, base first.
        static List<Type> Chain(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(NSObject); t = t.BaseType) chain.Insert(0, t);
            return chain;
        }

        static IEnumerable<PropertyInfo> Members(Type type, Func<PropertyInfo, bool> which)
        {
            return Chain(type).SelectMany(t => t.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(p => p.GetIndexParameters().Length == 0 && which(p));
        }

        static IEnumerable<PropertyInfo> Outlets(object o) => Members(o.GetType(), p => p.IsDefined(typeof(OutletAttribute), true));

        static void FillOutlets(NSObject owner, Dictionary<string, NSObject> made, List<NSObject> created, int depth)
        {
            foreach (var p in Outlets(owner))
            {
                if (!p.CanWrite || !p.CanRead || p.GetValue(owner) != null) continue;
                if (!made.TryGetValue(p.Name, out var o) || !p.PropertyType.IsInstanceOfType(o))
                {
                    o = Create(p.PropertyType) as NSObject;
                    if (o == null) continue;
                    made[p.Name] = o;
                    created.Add(o);
                    if (depth < 2) FillOutlets(o, made, created, depth + 1);
                }
                p.SetValue(owner, o);
            }
        }

        // ---- commands ----

        // Runs one command line:
        //   click SELECTOR [TEXT]      sends the action, as a button whose Title, AlternateTitle (and Tag when a number) are TEXT;
        //                              its State is On when TEXT is 1
        //   set OUTLET VALUE           types into a text field or combo box, selects a combo box item by title or index,
        //                              sets a check box to 0 or 1, or selects a table's row
        //   set KEY.ROW.PROPERTY VALUE sets an [Export]ed property of a row of an [Export]ed array
        //   show | windows | front N | close | menu TITLE/ITEM | wait SECONDS | quit
        internal static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int sp = line.IndexOfAny(new[] { ' ', '\t' });
            string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (cmd)
                {
                    case "click": Click(rest); break;
                    case "set": Set(rest); break;
                    case "show": Show(); break;
                    case "windows": ListWindows(); break;
                    case "front":
                        var all = OpenWindows();
                        if (int.TryParse(rest, out int n) && n >= 0 && n < all.Length) { lock (s.Gate) s.Front = all[n]; ListWindows(); }
                        else Console.WriteLine("? no window " + rest);
                        break;
                    case "close": Front?.PerformClose(Front); break;
                    case "menu": Menu(rest); break;
                    case "wait": Wait(double.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "quit": case "exit": Terminate(); break;
                    default: Console.WriteLine("? unknown command: " + cmd + " (" + string.Join(", ", Commands) + ")"); break;
                }
            }
            catch (Exception e) { Report(e); }
        }

        static readonly string[] Commands = { "click", "set", "show", "windows", "front", "close", "menu", "wait", "quit", "exit" };
        internal static bool IsCommand(string line) => line != null && Commands.Contains(Split(line).Item1);

        static (string, string) Split(string text)
        {
            int sp = text.IndexOfAny(new[] { ' ', '\t' });
            return sp < 0 ? (text, "") : (text.Substring(0, sp), text.Substring(sp + 1).Trim());
        }

        static void Click(string args)
        {
            var (selector, text) = Split(args);
            foreach (var target in Targets())
            {
                var method = Chain(target.GetType()).SelectMany(t => t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>(true)
                        .Any(a => a.Selector != null && a.Selector.TrimEnd(':') == selector.TrimEnd(':')));
                if (method == null) continue;
                var ps = method.GetParameters();
                method.Invoke(target, ps.Length == 0 ? null : new[] { Sender(ps[0].ParameterType, text) });
                return;
            }
            Console.WriteLine("? no action " + selector);
        }

        static object Sender(Type type, string text)
        {
            object o = type.IsAssignableFrom(typeof(NSButton)) ? new NSButton() : Create(type);
            if (o == null) return null;
            foreach (var name in new[] { "Title", "AlternateTitle", "Label", "Tag" })
            {
                var p = o.GetType().GetProperty(name);
                if (p?.CanWrite != true) continue;
                if (p.PropertyType == typeof(string)) p.SetValue(o, text);
                else if (p.PropertyType == typeof(nint) && long.TryParse(text, out long tag)) p.SetValue(o, (nint)tag);
            }
            if (o is NSButton b) b.State = text == "1" ? NSCellStateValue.On : NSCellStateValue.Off;
            else if (o is NSControl c) c.StringValue = text;
            return o;
        }

        // The objects whose outlets a target shows: itself and its loaded window or view.
        static IEnumerable<object> OutletOwners(object target)
        {
            yield return target;
            if (target is NSWindowController wc && wc.IsWindowLoaded) yield return wc.Window;
            if (target is NSViewController vc && vc.ViewLoaded) yield return vc.View;
        }

        static void Set(string args)
        {
            var (name, value) = Split(args);
            var parts = name.Split('.');
            if (parts.Length == 3 && int.TryParse(parts[1], out int row)) { SetCell(parts[0], row, parts[2], value); return; }
            foreach (var owner in Targets().SelectMany(OutletOwners))
            {
                var p = Outlets(owner).FirstOrDefault(o => o.Name == name);
                if (p == null) continue;
                SetControl(p.GetValue(owner), value);
                return;
            }
            Console.WriteLine("? no outlet " + name);
        }

        static void SetControl(object control, string value)
        {
            switch (control)
            {
                case NSComboBox cb:
                    int index = Array.IndexOf(cb.Titles(), value);
                    if (index < 0 && int.TryParse(value, out int i) && i >= 0 && i < cb.Count) index = i;
                    if (index >= 0) { cb.SelectItem(index); cb.RaiseSelectionChanged(); cb.RaiseActivated(); }
                    else { cb.StringValue = value; cb.SelectedIndex = -1; cb.RaiseChanged(); }
                    break;
                case NSButton b:
                    b.State = value == "1" ? NSCellStateValue.On : NSCellStateValue.Off;
                    b.RaiseActivated();
                    break;
                case NSTextField tf: tf.StringValue = value; tf.RaiseChanged(); break;
                case NSTableView t: t.SelectRow((nint)long.Parse(value, CultureInfo.InvariantCulture), false); break;
                case NSControl c: c.StringValue = value; c.RaiseActivated(); break;
                case NSProgressIndicator pi: pi.DoubleValue = double.Parse(value, CultureInfo.InvariantCulture); break;
                default: Console.WriteLine("? cannot set " + (control?.GetType().Name ?? "null")); break;
            }
        }

        static string ExportName(PropertyInfo p) => p.GetCustomAttribute<ExportAttribute>(true)?.Selector ?? p.Name;
        static IEnumerable<PropertyInfo> Exported(Type t) =>
            Members(t, p => p.CanRead && p.IsDefined(typeof(ExportAttribute), true) && !p.IsDefined(typeof(OutletAttribute), true));
        static IEnumerable<PropertyInfo> Arrays(object o) => Exported(o.GetType()).Where(p => typeof(NSArray).IsAssignableFrom(p.PropertyType));

        static void SetCell(string key, int row, string property, string value)
        {
            foreach (var target in Targets())
            {
                var arrayProperty = Arrays(target).FirstOrDefault(p => ExportName(p) == key || p.Name == key);
                if (arrayProperty == null) continue;
                var item = ((NSArray)arrayProperty.GetValue(target)).GetItem<NSObject>((nuint)row);
                var p = Exported(item.GetType()).FirstOrDefault(x => ExportName(x) == property || x.Name == property);
                if (p == null || !p.CanWrite) { Console.WriteLine("? no property " + property); return; }
                var nso = target as NSObject;
                nso?.WillChangeValue(ExportName(arrayProperty));
                p.SetValue(item, Convert(value, p.PropertyType));
                nso?.DidChangeValue(ExportName(arrayProperty));
                return;
            }
            Console.WriteLine("? no array " + key);
        }

        static object Convert(string value, Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(string) || t == typeof(object)) return value;
            if (t == typeof(NSString)) return new NSString(value);
            if (typeof(NSNumber).IsAssignableFrom(t)) return new NSDecimalNumber(value);
            if (t == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum) return Enum.Parse(t, value, true);
            if (t == typeof(nint)) return (nint)long.Parse(value, CultureInfo.InvariantCulture);
            if (t == typeof(nuint)) return (nuint)ulong.Parse(value, CultureInfo.InvariantCulture);
            var parse = t.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) });
            if (parse != null) return parse.Invoke(null, new object[] { value, CultureInfo.InvariantCulture });
            return t.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { value });
        }

        static void Show()
        {
            // One write, so that lines printed by other threads meanwhile do not land inside a table.
            var text = new System.Text.StringBuilder();
            var app = NSApplication.SharedApplication;
            var shown = new List<object> { Targets().FirstOrDefault() };
            if (Front != null && Front == app.MainWindow) shown.Add(app.CurrentContentController);
            foreach (var target in shown.Where(t => t != null).Distinct())
            {
                text.AppendLine(target.GetType().Name + (target is NSWindowController wc && wc.IsWindowLoaded ? " (window " + wc.Window.GetType().Name + ")" : ""));
                var outlets = new SortedDictionary<string, object>(StringComparer.Ordinal);
                foreach (var owner in OutletOwners(target))
                    foreach (var p in Outlets(owner).Where(p => !outlets.ContainsKey(p.Name))) outlets[p.Name] = p.GetValue(owner);
                foreach (var o in outlets) text.AppendLine("  " + o.Key + ": " + Describe(o.Value));
                foreach (var p in Arrays(target))
                {
                    var items = (p.GetValue(target) as NSArray)?.ToArray() ?? new NSObject[0];
                    text.AppendLine("  " + ExportName(p) + ": " + items.Length + " rows");
                    for (int i = 0; i < items.Length; i++)
                        text.AppendLine("    [" + i + "] " + string.Join("  ", Exported(items[i].GetType())
                            .Where(x => !typeof(NSArray).IsAssignableFrom(x.PropertyType))
                            .Select(x => ExportName(x) + "=" + Text(Get(x, items[i])))));
                }
            }
            Console.Write(text.ToString());
        }

        static object Get(PropertyInfo p, object o)
        {
            try { return p.GetValue(o); } catch (Exception e) { return "!" + (e.InnerException ?? e).GetType().Name; }
        }

        // A cell's text, long ones (an ABI) cut to 100 characters.
        static string Text(object v)
        {
            string t = v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";
            return t.Length > 100 ? t.Substring(0, 97) + "..." : t;
        }

        static string Describe(object o)
        {
            string q(string t) => "\"" + t + "\"";
            string text;
            switch (o)
            {
                case null: return "(none)";
                case NSComboBox cb: text = q(cb.StringValue) + " selected " + cb.SelectedIndex + " of [" + string.Join(" | ", cb.Titles()) + "]"; break;
                case NSButton b: text = q(b.Title) + " state " + (long)b.State; break;
                case NSTableView t: text = "table, selected [" + string.Join(", ", t.SelectedRows) + "]"; break;
                case NSControl c: text = q(c.StringValue); break;
                case NSProgressIndicator pi: text = "progress " + pi.DoubleValue + (pi.Animating ? " animating" : ""); break;
                case NSToolbarItem ti: text = q(ti.Label); break;
                default: text = o.GetType().Name; break;
            }
            if (o is NSView v && v.Hidden) text += " hidden";
            if (o is NSControl ctl && !ctl.Enabled) text += " disabled";
            return text;
        }

        static void ListWindows()
        {
            var all = OpenWindows();
            var main = NSApplication.SharedApplication.MainWindow;
            for (int i = 0; i < all.Length; i++)
            {
                var w = all[i];
                Console.WriteLine("  " + i + ": " + (w.WindowController?.GetType().Name ?? "-") + " (" + w.GetType().Name + ")"
                    + (w == main ? " main" : "") + (w.SheetParent != null ? " sheet" : "") + (w == Front ? " front" : ""));
            }
        }

        static void Menu(string path)
        {
            NSMenuItem item = null;
            var menu = NSApplication.SharedApplication.MainMenu;
            foreach (var title in path.Split('/'))
            {
                item = menu?.ItemWithTitle(title);
                menu = item?.Submenu;
            }
            if (item == null) Console.WriteLine("? no menu item " + path);
            else if (!item.Activate()) Console.WriteLine("? menu item " + path + " does nothing");
        }
    }
}

// Stand-in for Xamarin.Mac's Foundation (no Apple code; draws nothing): the types and members that src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;
using ObjCRuntime;

namespace ObjCRuntime
{
    public interface INativeObject { IntPtr Handle { get; } }
}

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : ExportAttribute
    {
        public ActionAttribute() { }
        public ActionAttribute(string selector) : base(selector) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : ExportAttribute
    {
        public OutletAttribute() { }
        public OutletAttribute(string name) : base(name) { }
    }

    public class NSObject : INativeObject, IDisposable
    {
        public NSObject() { }
        public NSObject(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }

        public virtual void AwakeFromNib() { }
        /// <summary>
        /// Foundation's description also shows the object's address after the class name; this stub
        /// gives only the .NET type name in angle brackets.
        /// </summary>
        public virtual string Description => "<" + GetType().Name + ">";
        public override string ToString() => Description;
        // Key-value observing has no observers here: no bindings engine.
        public virtual void WillChangeValue(string key) { }
        public virtual void DidChangeValue(string key) { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public void InvokeOnMainThread(Action action) => StandIn.Invoke(action, true);
        public void BeginInvokeOnMainThread(Action action) => StandIn.Invoke(action, false);

        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                // Null gives null in this stub, whereas Xamarin.Mac's FromObject returns
                // NSNull.Null for null.
                case null: return null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return new NSNumber(b ? 1 : 0);
                case decimal d: return new NSDecimalNumber(d);
                case IConvertible c: return new NSNumber(Convert.ToDecimal(c, CultureInfo.InvariantCulture));
                default: throw new ArgumentException("cannot convert " + obj.GetType() + " to NSObject");
            }
        }
    }

    public class NSCoder : NSObject { }
    public class NSDictionary : NSObject { }
    public class NSBundle : NSObject { public static NSBundle MainBundle { get; } = new NSBundle(); }

    public class NSString : NSObject, INSPasteboardWriting
    {
        readonly string value;
        public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }
        public static implicit operator string(NSString str) => str?.value;
        public override string Description => value;
    }

    public class NSNumber : NSObject
    {
        // A Foundation number: the value, or NaN (notANumber).
        internal readonly decimal Value;
        internal readonly bool IsNaN;
        public NSNumber(decimal value) { Value = value; }
        internal NSNumber(decimal value, bool nan) { Value = value; IsNaN = nan; }
        public double DoubleValue => IsNaN ? double.NaN : (double)Value;
        public string StringValue => Description;
        // Foundation prints no trailing zeros and no exponent: 1.50 -> "1.5".
        public override string Description => IsNaN ? "NaN" : (Value / 1.0000000000000000000000000000m).ToString(CultureInfo.InvariantCulture);
    }

    public struct NSDecimal
    {
        internal readonly decimal Value;
        internal readonly bool IsNaN;
        internal NSDecimal(decimal value, bool nan) { Value = value; IsNaN = nan; }
        public static implicit operator NSDecimal(int value) => new NSDecimal(value, false);
        public static implicit operator NSDecimal(decimal value) => new NSDecimal(value, false);
        public static implicit operator NSDecimal(double value) =>
            double.IsNaN(value) || double.IsInfinity(value) ? new NSDecimal(0, true) : new NSDecimal((decimal)value, false);
        public static explicit operator decimal(NSDecimal value) => value.Value;
        public override string ToString() => new NSDecimalNumber(this).Description;
    }

    public class NSDecimalNumber : NSNumber
    {
        static readonly Regex Leading = new Regex(@"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");

        public NSDecimalNumber(NSDecimal value) : base(value.Value, value.IsNaN) { }
        // Like decimalNumberWithString: the leading number of the text, NaN when there is none.
        public NSDecimalNumber(string value) : this(Parse(value)) { }

        static NSDecimal Parse(string text)
        {
            Match m = Leading.Match(text ?? "");
            if (!m.Success) return new NSDecimal(0, true);
            // decimal.Parse throws OverflowException for text beyond decimal's range of about
            // 7.9e28, such as 1e30. Foundation's decimal numbers accept exponents up to 127.
            return decimal.Parse(m.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        NSDecimalNumber Op(NSDecimalNumber other, Func<decimal, decimal, decimal> op) =>
            new NSDecimalNumber(IsNaN || other.IsNaN ? new NSDecimal(0, true) : op(Value, other.Value));
        public NSDecimalNumber Add(NSDecimalNumber d) => Op(d, (a, b) => a + b);
        public NSDecimalNumber Subtract(NSDecimalNumber d) => Op(d, (a, b) => a - b);
    }

    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        internal readonly List<NSObject> Items = new List<NSObject>();
        internal NSObject[] Snapshot() { lock (Items) return Items.ToArray(); }

        public nuint Count { get { lock (Items) return (nuint)Items.Count; } }
        public T GetItem<T>(nuint index) where T : class, INativeObject { lock (Items) return Items[checked((int)index)] as T; }
        public IEnumerator<NSObject> GetEnumerator() => ((IEnumerable<NSObject>)Snapshot()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSArray<T> : NSArray where T : class, INativeObject
    {
        public NSArray(IEnumerable<NSObject> items) { Items.AddRange(items); }
    }

    public class NSMutableArray : NSArray
    {
        public NSMutableArray() { }
        public void Add(NSObject obj) { lock (Items) Items.Add(obj ?? throw new ArgumentNullException(nameof(obj))); }
        public void Insert(NSObject obj, nint index) { lock (Items) Items.Insert((int)index, obj); }
        public void RemoveAllObjects() { lock (Items) Items.Clear(); }
        public void RemoveObject(nint index) { lock (Items) Items.RemoveAt((int)index); }
        public void RemoveObjectsAtIndexes(NSIndexSet indexes)
        {
            lock (Items) foreach (nuint i in indexes.Reverse()) Items.RemoveAt((int)i);
        }
    }

    public delegate void EnumerateIndexSetCallback(nuint idx, ref bool stop);

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        internal readonly SortedSet<nuint> Indexes = new SortedSet<nuint>();
        public NSIndexSet() { }
        public static NSIndexSet FromIndex(nint index) { var s = new NSIndexSet(); s.Indexes.Add((nuint)index); return s; }
        public void EnumerateIndexes(EnumerateIndexSetCallback callback)
        {
            bool stop = false;
            foreach (nuint i in Indexes.ToArray()) { callback(i, ref stop); if (stop) break; }
        }
        public IEnumerator<nuint> GetEnumerator() => Indexes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableIndexSet : NSIndexSet
    {
        public NSMutableIndexSet() { }
        public void Add(NSIndexSet other) { Indexes.UnionWith(other.Indexes); }
    }

    public class NSUrl : NSObject
    {
        readonly Uri uri;
        public NSUrl(string urlString) { uri = new Uri(urlString, UriKind.RelativeOrAbsolute); }
        public static NSUrl FromFilename(string path) => new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);
        public string AbsoluteString => uri.OriginalString;
        public string Path => !uri.IsAbsoluteUri ? uri.OriginalString : uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath);
        public override string Description => AbsoluteString;
    }

    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj) { Name = name; Object = obj; }
        public string Name { get; }
        public NSObject Object { get; }
    }

    public class NSNotificationCenter : NSObject
    {
        public static NSNotificationCenter DefaultCenter { get; internal set; } = new NSNotificationCenter();
        readonly List<(string name, NSObject obj, Action<NSNotification> handler, NSObject token)> observers = new List<(string, NSObject, Action<NSNotification>, NSObject)>();

        // A null object observes the notification from every sender, as in Foundation.
        public NSObject AddObserver(NSString name, Action<NSNotification> handler, NSObject fromObject = null)
        {
            var token = new NSObject();
            lock (observers) observers.Add((name, fromObject, handler, token));
            return token;
        }

        // Removes the observer that AddObserver returned.
        public void RemoveObserver(NSObject observer)
        {
            lock (observers) observers.RemoveAll(o => o.token == observer);
        }

        public void PostNotificationName(string name, NSObject obj)
        {
            var note = new NSNotification(name, obj);
            (string name, NSObject obj, Action<NSNotification> handler, NSObject token)[] list;
            lock (observers) list = observers.ToArray();
            foreach (var o in list)
                if (o.name == name && (o.obj == null || o.obj == obj)) o.handler(note);
        }
    }

    public class NSValueTransformer : NSObject
    {
        static readonly Dictionary<string, NSValueTransformer> named = new Dictionary<string, NSValueTransformer>();
        public NSValueTransformer() { }
        public virtual NSObject TransformedValue(NSObject value) => value;
        public virtual NSObject ReverseTransformedValue(NSObject value) => value;
        /// <summary>
        /// Registered transformers are only stored, because nothing in this stub reads the
        /// dictionary. Foundation looks them up by name for bindings.
        /// </summary>
        public static void SetValueTransformer(NSValueTransformer transformer, string name) { lock (named) named[name] = transformer; }
    }

    public enum NSSearchPathDirectory : ulong { DocumentDirectory = 9, DownloadsDirectory = 15 }
    public enum NSSearchPathDomain : ulong { User = 1 }

    public static class NSSearchPath
    {
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domain, bool expandTilde = true)
        {
            // $HOME as it is now (Mono reads UserProfile once at start), so that a run can point it elsewhere.
            string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Unlike Foundation's search-path lookup, which only returns paths, this creates the
            // folder when it is missing.
            string dir = directory == NSSearchPathDirectory.DownloadsDirectory ? "Downloads" : "Documents";
            // The user's folders exist on a Mac.
            return new[] { expandTilde ? System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, dir)).FullName : "~/" + dir };
        }
    }
}

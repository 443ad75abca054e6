// Stand-in for Xamarin.Mac's CoreGraphics, CoreAnimation and System.nfloat (no Apple code; draws nothing).
using System;
using System.Globalization;

namespace System
{
    // The native float of Xamarin.Mac: a double here.
    public readonly struct nfloat
    {
        readonly double v;
        public nfloat(double value) { v = value; }
        public static implicit operator nfloat(int value) => new nfloat(value);
        public static implicit operator nfloat(float value) => new nfloat(value);
        public static implicit operator nfloat(double value) => new nfloat(value);
        public static implicit operator double(nfloat value) => value.v;
        public static explicit operator float(nfloat value) => (float)value.v;
        public static nfloat operator +(nfloat a, nfloat b) => a.v + b.v;
        public static nfloat operator -(nfloat a, nfloat b) => a.v - b.v;
        public static nfloat operator *(nfloat a, nfloat b) => a.v * b.v;
        public static nfloat operator /(nfloat a, nfloat b) => a.v / b.v;
        /// <summary>
        /// Always formats with the invariant culture, so the decimal mark is '.' in any locale.
        /// Xamarin.Mac's nfloat formats as its double does, with the current culture.
        /// </summary>
        public override string ToString() => v.ToString(CultureInfo.InvariantCulture);
    }
}

namespace CoreGraphics
{
    public struct CGSize
    {
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public nfloat Left => X;
        public nfloat Top => Y;
        public CGSize Size => new CGSize(Width, Height);
        public override string ToString() => "{" + X + ", " + Y + ", " + Width + ", " + Height + "}";
    }

    public class CGColor
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { Components = new[] { red, green, blue, alpha }; }
        public nfloat[] Components { get; }
    }
}

namespace CoreAnimation
{
    public class CALayer : Foundation.NSObject
    {
        public CoreGraphics.CGColor BackgroundColor { get; set; }
    }
}

// Namespaces that src/ names in `using` lines and takes nothing from.
namespace CoreFoundation { internal static class Placeholder { } }
namespace WebKit { internal static class Placeholder { } }

// Stand-in of Silverlight's System.Windows.Media (colours, brushes, fonts, transforms, geometry, VisualTreeHelper)
// and of the font and decoration values Silverlight keeps in System.Windows. Values are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
    }

    // The fifteen colours Silverlight names in code.
    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); } }
        public static Color Blue { get { return Color.FromArgb(0xFF, 0x00, 0x00, 0xFF); } }
        public static Color Brown { get { return Color.FromArgb(0xFF, 0xA5, 0x2A, 0x2A); } }
        public static Color Cyan { get { return Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF); } }
        public static Color DarkGray { get { return Color.FromArgb(0xFF, 0xA9, 0xA9, 0xA9); } }
        public static Color Gray { get { return Color.FromArgb(0xFF, 0x80, 0x80, 0x80); } }
        public static Color Green { get { return Color.FromArgb(0xFF, 0x00, 0x80, 0x00); } }
        public static Color LightGray { get { return Color.FromArgb(0xFF, 0xD3, 0xD3, 0xD3); } }
        public static Color Magenta { get { return Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF); } }
        public static Color Orange { get { return Color.FromArgb(0xFF, 0xFF, 0xA5, 0x00); } }
        public static Color Purple { get { return Color.FromArgb(0xFF, 0x80, 0x00, 0x80); } }
        public static Color Red { get { return Color.FromArgb(0xFF, 0xFF, 0x00, 0x00); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Color Yellow { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00); } }
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    [ContentProperty("Color")]
    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : List<GradientStop>
    {
    }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush() { EndPoint = new Point(1, 1); }

        // As Silverlight: the gradient runs from (0,0) along the angle, in degrees.
        public LinearGradientBrush(GradientStopCollection gradientStopCollection, double angle)
        {
            GradientStops = gradientStopCollection;
            double r = angle * Math.PI / 180;
            EndPoint = new Point(Math.Cos(r), Math.Sin(r));
        }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public sealed class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public override string ToString() { return Source; }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        // Nothing is laid out, so a point stays where it is.
        public Point Transform(Point point) { return point; }
    }

    public abstract class Transform : GeneralTransform
    {
    }

    /// <summary>
    /// X and Y are only kept: Transform, inherited from GeneralTransform, returns every point
    /// unchanged, while Silverlight would move it by X and Y; the same holds for the rotate, scale
    /// and composite transforms below.
    /// </summary>
    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double SkewX { get; set; }
        public double SkewY { get; set; }
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    // A geometry keeps its path markup ("M0,20 L80,20"); nothing is drawn from it.
    public class Geometry : DependencyObject
    {
        string source;

        /// <summary>
        /// Any string is accepted and kept as it is, so bad path markup raises no error here, while
        /// Silverlight's XAML parser rejects it.
        /// </summary>
        public static Geometry Parse(string source) { return new Geometry { source = source }; }

        public override string ToString() { return source ?? ""; }
    }

    public sealed class PointCollection : List<Point>
    {
        // "x,y x,y ..." (commas or spaces between the numbers).
        public static PointCollection Parse(string source)
        {
            PointCollection points = new PointCollection();
            string[] parts = source.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                points.Add(new Point(double.Parse(parts[i], CultureInfo.InvariantCulture), double.Parse(parts[i + 1], CultureInfo.InvariantCulture)));
            return points;
        }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return VisualTreeHelperCore.Children(reference)[childIndex] as DependencyObject;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return VisualTreeHelperCore.Children(reference).Count;
        }
    }

    // The XAML loader's converter for attribute and element text of the media types.
    public static class MediaConvert
    {
        public static object FromString(Type t, string s)
        {
            s = s.Trim();
            if (t == typeof(Color)) return ParseColor(s);
            if (t == typeof(Brush) || t == typeof(SolidColorBrush)) return new SolidColorBrush(ParseColor(s));
            if (t == typeof(FontFamily)) return new FontFamily(s);
            if (t == typeof(FontWeight)) return Named(typeof(FontWeights), s);
            if (t == typeof(FontStyle)) return Named(typeof(FontStyles), s);
            if (t == typeof(TextDecorationCollection)) return s == "None" ? null : Named(typeof(TextDecorations), s);
            if (t == typeof(Geometry)) return Geometry.Parse(s);
            if (t == typeof(PointCollection)) return PointCollection.Parse(s);
            if (t == typeof(ImageSource) || t == typeof(BitmapSource) || t == typeof(BitmapImage))
                return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (t == typeof(InputScope))
            {
                InputScope scope = new InputScope();
                scope.Names.Add(new InputScopeName { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), s) });
                return scope;
            }
            return null;
        }

        // "#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB" or a colour name of Colors.
        static Color ParseColor(string s)
        {
            // Only the fifteen names of Colors are known, case ignored, and any other name throws
            // FormatException; Silverlight's XAML accepts the full list of named colours.
            if (!s.StartsWith("#")) return (Color)Named(typeof(Colors), s);
            string h = s.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                string full = "";
                foreach (char c in h) full += new string(c, 2);
                h = full;
            }
            if (h.Length == 6) h = "FF" + h;
            uint v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        static object Named(Type holder, string name)
        {
            PropertyInfo p = holder.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new FormatException("'" + name + "' is not a value of " + holder.Name + ".");
            return p.GetValue(null);
        }
    }
}

namespace System.Windows.Media.Effects
{
    // The app only names this namespace in a using line.
    public abstract class Effect : DependencyObject
    {
    }
}

namespace System.Windows
{
    public struct FontWeight
    {
        int weight;
        internal FontWeight(int weight) { this.weight = weight; }
        // A FontWeight nobody set is Normal, as in Silverlight.
        internal int Weight { get { return weight == 0 ? 400 : weight; } }
        public override bool Equals(object o) { return o is FontWeight && ((FontWeight)o).Weight == Weight; }
        public override int GetHashCode() { return Weight; }
        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }
        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }
        public override string ToString()
        {
            foreach (PropertyInfo p in typeof(FontWeights).GetProperties(BindingFlags.Public | BindingFlags.Static))
                if (((FontWeight)p.GetValue(null)).Weight == Weight) return p.Name;
            return Weight.ToString();
        }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }
        public static FontWeight ExtraLight { get { return new FontWeight(200); } }
        public static FontWeight Light { get { return new FontWeight(300); } }
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight Medium { get { return new FontWeight(500); } }
        public static FontWeight SemiBold { get { return new FontWeight(600); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
        public static FontWeight ExtraBold { get { return new FontWeight(800); } }
        public static FontWeight Black { get { return new FontWeight(900); } }
        public static FontWeight ExtraBlack { get { return new FontWeight(950); } }
    }

    public struct FontStyle
    {
        internal bool Italic;
        public override bool Equals(object o) { return o is FontStyle && ((FontStyle)o).Italic == Italic; }
        public override int GetHashCode() { return Italic ? 1 : 0; }
        public static bool operator ==(FontStyle a, FontStyle b) { return a.Italic == b.Italic; }
        public static bool operator !=(FontStyle a, FontStyle b) { return a.Italic != b.Italic; }
        public override string ToString() { return Italic ? "Italic" : "Normal"; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(); } }
        public static FontStyle Italic { get { return new FontStyle { Italic = true }; } }
    }

    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection() { }
    }

    public static class TextDecorations
    {
        static readonly TextDecorationCollection underline = new TextDecorationCollection();
        public static TextDecorationCollection Underline { get { return underline; } }
    }
}

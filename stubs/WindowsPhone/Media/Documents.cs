// Stand-in of Silverlight's System.Windows.Documents: the runs and line breaks a TextBlock holds in its Inlines.
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        /// <summary>
        /// These are plain properties with no DependencyProperty behind them, so an unset one keeps
        /// its type's default and takes nothing from the parent TextBlock, unlike Silverlight's
        /// inherited dependency properties.
        /// </summary>
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
    }

    public abstract class Inline : TextElement
    {
        public TextDecorationCollection TextDecorations { get; set; }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }

    public sealed class LineBreak : Inline
    {
    }

    public sealed class InlineCollection : List<Inline>
    {
    }
}

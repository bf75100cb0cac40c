/*
 * Attached properties that let a TextBlock or Hyperlink show text with every case-insensitive
 * occurrence of a search string drawn in highlight brushes. Changing the text, the search string
 * or either brush runs SelectionChanged. That method clears the element's inlines and rebuilds
 * them as alternating plain and highlighted Runs. Setting the text on any other element type
 * throws, while the other properties are ignored there. A static set guards each element against
 * re-entering the rebuild while it is running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuaviRex.Extensions
{
    public static class InlineSelectionHighlight
    {
        public static readonly DependencyProperty HighlightableTextProperty =
            DependencyProperty.RegisterAttached("HighlightableText", typeof(string), typeof(InlineSelectionHighlight), new FrameworkPropertyMetadata(null, HighlightableTextChanged));

        public static string GetHighlightableText(DependencyObject control)
        {
            return (string)control.GetValue(HighlightableTextProperty);
        }
        public static void SetHighlightableText(DependencyObject control, string value)
        {
            control.SetValue(HighlightableTextProperty, value);
        }

        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.RegisterAttached("Selection", typeof(string), typeof(InlineSelectionHighlight), new PropertyMetadata(null, SelectionChanged));

        public static string GetSelection(DependencyObject control)
        {
            return (string)control.GetValue(SelectionProperty);
        }
        public static void SetSelection(DependencyObject control, string value)
        {
            control.SetValue(SelectionProperty, value);
        }

        /// <summary>
        /// The background defaults to yellow and the foreground to black. Changing either brush
        /// rebuilds the inlines through the same callback.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty =
            DependencyProperty.RegisterAttached("HighlightBackground", typeof(Brush), typeof(InlineSelectionHighlight), new PropertyMetadata(Brushes.Yellow, SelectionChanged));

        public static Brush GetHighlightBackground(DependencyObject control)
        {
            return (Brush)control.GetValue(HighlightBackgroundProperty);
        }
        public static void SetHighlightBackground(DependencyObject control, Brush value)
        {
            control.SetValue(HighlightBackgroundProperty, value);
        }

        public static readonly DependencyProperty HighlightForegroundProperty =
            DependencyProperty.RegisterAttached("HighlightForeground", typeof(Brush), typeof(InlineSelectionHighlight), new PropertyMetadata(Brushes.Black, SelectionChanged));

        public static Brush GetHighlightForeground(DependencyObject control)
        {
            return (Brush)control.GetValue(HighlightForegroundProperty);
        }
        public static void SetHighlightForeground(DependencyObject control, Brush value)
        {
            control.SetValue(HighlightForegroundProperty, value);
        }
        /// <summary>
        /// Holds the TextBlocks whose inlines are being rebuilt. For a Hyperlink the key is null,
        /// so every Hyperlink shares one entry.
        /// </summary>
        private static readonly HashSet<TextBlock> _IsUpdatingSelectionChanged = new HashSet<TextBlock>();
        public static void SelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBlock) && !(d is Hyperlink)) return;
            TextBlock thisTextBlock = d as TextBlock;
            Hyperlink thisHyperlink = d as Hyperlink;
            // A nested change on the same element during the rebuild returns here. The finally
            // block removes the entry on every exit path, including the early returns.
            if (_IsUpdatingSelectionChanged.Contains(thisTextBlock)) return;
            _IsUpdatingSelectionChanged.Add(thisTextBlock);
            try
            {
                string text = GetHighlightableText(d);
                string selection = d.GetValue(SelectionProperty) as string;
                Brush background = d.GetValue(HighlightBackgroundProperty) as Brush;
                Brush foreground = d.GetValue(HighlightForegroundProperty) as Brush;
                int indexOf = 0;
                int indexStart = 0;
                // With no text set yet there is nothing to show, so the element is left untouched.
                if (text == null) return;
                // A blank selection shows the plain text. It also keeps an empty string out of
                // IndexOf, which would match at indexStart forever.
                if (string.IsNullOrWhiteSpace(selection))
                {
                    if (thisTextBlock != null) { thisTextBlock.Text = text; }
                    else if (thisHyperlink != null)
                    {
                        thisHyperlink.Inlines.Clear();
                        thisHyperlink.Inlines.Add(text);
                    }
                    return;
                }
                if (thisTextBlock != null) { thisTextBlock.Inlines.Clear(); }
                else if (thisHyperlink != null) { thisHyperlink.Inlines.Clear(); }
                Run r;
                // Trace for text "Cat catalog" and selection "cat": the match at 0 adds an empty
                // Run and a highlighted "Cat", and the match at 4 adds " " and "cat". With no
                // further match, the tail "alog" follows. Highlighted Runs copy their text from
                // the source, keeping its casing.
                while ((indexOf = text.IndexOf(selection, indexStart, StringComparison.InvariantCultureIgnoreCase)) >= 0)
                {

                    r = null;
                    r = new Run();
                    // The plain Run is empty when a match starts right at indexStart.
                    r.Text = text.Substring(indexStart, indexOf - indexStart);
                    if (thisTextBlock != null) { thisTextBlock.Inlines.Add(r); }
                    else if (thisHyperlink != null) { thisHyperlink.Inlines.Add(r); }

                    r = new Run();
                    r.Text = text.Substring(indexOf, selection.Length);
                    r.Background = background;
                    r.Foreground = foreground;
                    if (thisTextBlock != null) { thisTextBlock.Inlines.Add(r); }
                    else if (thisHyperlink != null) { thisHyperlink.Inlines.Add(r); }

                    indexStart = indexOf + selection.Length;
                }
                // indexStart stays 0 only when nothing matched, since any match moves it past that
                // match's end.
                if (indexStart == 0)
                {
                    // Setting Text replaces the inlines cleared above with the single plain
                    // string.
                    if (thisTextBlock != null) { thisTextBlock.Text = text; return; }
                    if (thisHyperlink != null)
                    {
                        thisHyperlink.Inlines.Clear();
                        thisHyperlink.Inlines.Add(text);
                        return;
                    }
                }
                else
                {
                    Run r3 = new Run();
                    // The text after the last match, which is empty when the text ends with a
                    // match.
                    r3.Text = text.Substring(indexStart);
                    if (thisTextBlock != null) { thisTextBlock.Inlines.Add(r3); return; }
                    else if (thisHyperlink != null) { thisHyperlink.Inlines.Add(r3); return; }
                }
            }
            finally { _IsUpdatingSelectionChanged.Remove(thisTextBlock); }
        }

        private static void HighlightableTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The exception comes from the property-change callback, so assigning
            // HighlightableText on a wrong element fails at that assignment. The event args are
            // passed on but not read.
            if (!(d is TextBlock) && !(d is Hyperlink)) { throw new Exception("TextBlockSelectionHighlight is only for TextBlock or Hyperlink controls"); }
            SelectionChanged(d, e);
        }
    }
}

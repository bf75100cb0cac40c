/*
 * Attached properties for a TextBlock. Setting HighlightableText checks that the target is a
 * TextBlock, copies the string into its Text, then calls SelectionChanged. Changes to Selection
 * and to either highlight brush also go straight to SelectionChanged, so all four properties meet
 * in that one handler.
 */
namespace QuaviRex.Controls
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;

    public static class TextBlockSelectionHighlight
    {
        /// <summary>
        /// Defaults to null. WPF does not raise the change callback for a default value, so Text is
        /// only written once a value is actually set.
        /// </summary>
        public static readonly DependencyProperty HighlightableTextProperty =
            DependencyProperty.RegisterAttached(
                "HighlightableText",
                typeof(string),
                typeof(TextBlockSelectionHighlight),
                new PropertyMetadata(null, HighlightableTextChanged));

        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.RegisterAttached(
                "Selection",
                typeof(string),
                typeof(TextBlockSelectionHighlight),
                new PropertyMetadata(null, SelectionChanged));

        /// <summary>
        /// Defaults to Brushes.Yellow. Changing it invokes SelectionChanged, not a handler of its
        /// own.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty =
            DependencyProperty.RegisterAttached(
                "HighlightBackground",
                typeof(Brush),
                typeof(TextBlockSelectionHighlight),
                new PropertyMetadata(Brushes.Yellow, SelectionChanged));

        /// <summary>
        /// Defaults to Brushes.Black and, like the background, routes changes to SelectionChanged.
        /// </summary>
        public static readonly DependencyProperty HighlightForegroundProperty =
            DependencyProperty.RegisterAttached(
                "HighlightForeground",
                typeof(Brush),
                typeof(TextBlockSelectionHighlight),
                new PropertyMetadata(Brushes.Black, SelectionChanged));

        /// <summary>
        /// These Get/Set pairs are the accessors XAML needs for attached properties. They accept
        /// any DependencyObject; only HighlightableTextChanged checks the type.
        /// </summary>
        public static string GetHighlightableText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(HighlightableTextProperty);
        }

        public static void SetHighlightableText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(HighlightableTextProperty, value);
        }

        public static string GetSelection(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(SelectionProperty);
        }

        public static void SetSelection(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(SelectionProperty, value);
        }

        public static Brush GetHighlightBackground(DependencyObject textBlock)
        {
            return (Brush)textBlock.GetValue(HighlightBackgroundProperty);
        }

        public static void SetHighlightBackground(DependencyObject textBlock, Brush value)
        {
            textBlock.SetValue(HighlightBackgroundProperty, value);
        }

        public static Brush GetHighlightForeground(DependencyObject textBlock)
        {
            return (Brush)textBlock.GetValue(HighlightForegroundProperty);
        }

        public static void SetHighlightForeground(DependencyObject textBlock, Brush value)
        {
            textBlock.SetValue(HighlightForegroundProperty, value);
        }

        public static void SelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
          
        }

        private static void HighlightableTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The check runs on every change, including setting the value back to null. A
            // non-TextBlock target gets a plain System.Exception.
            if (!(d is TextBlock))
            {
                throw new System.Exception("TextBlockSelectionHighlight is only for TextBlock controls");
            }

            (d as TextBlock).Text = GetHighlightableText(d as TextBlock);
            // The args passed on describe HighlightableTextProperty, so SelectionChanged cannot
            // assume e.Property is Selection or one of the brushes.
            SelectionChanged(d, e);
        }
    }
}

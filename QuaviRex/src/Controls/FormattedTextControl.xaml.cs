/*
 * Draws a string straight onto the control's surface with WPF FormattedText, wrapping it to the
 * control's current width. Setting Text invalidates both layout and rendering. MeasureOverride
 * then takes its height from the wrapped text, and OnRender draws that text at the top-left
 * corner. GetFormattedText builds a new FormattedText from the control's font properties and
 * Foreground on every measure and render pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
    public partial class FormattedTextControl : UserControl
    {
        private const string TAG = "FormattedTextControl";

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FormattedTextControl),
                new PropertyMetadata(null, new PropertyChangedCallback(TextChanged)));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FormattedTextControl()
        {
            InitializeComponent();

            // Default size for the drawn text, read by GetFormattedText. A FontSize set on the
            // instance after construction replaces it.
            FontSize = 18;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            FormattedText formattedText = GetFormattedText();

            drawingContext.DrawText(formattedText, new Point(0, 0));
        }
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedTextControl ctrl = d as FormattedTextControl;
            if (null != ctrl)
            {
                ctrl.TextChanged();
            }
        }
        private void TextChanged()
        {
            // Measure is invalidated as well as the visual because new text can wrap to a
            // different number of lines. A redraw alone would keep the old height.
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);

            FormattedText formattedText = GetFormattedText();

            // Keeps the width chosen by the base measure but takes the height from the wrapped
            // text, so the control grows as the text wraps onto more lines.
            size = new Size(size.Width, formattedText.Height);
            return size;
        }
        private FormattedText GetFormattedText()
        {
            // A null Text is drawn as an empty string. MaxTextWidth is the width from the last
            // layout pass, so wrapping follows the control's rendered width.
            return new FormattedText(
                Text != null ? Text : "",
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                Foreground)
            { MaxTextWidth = this.ActualWidth };
        }
    }
}

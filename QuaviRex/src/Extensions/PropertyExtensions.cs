/*
 * Declares attached properties that styles and templates read from controls: an opacity value,
 * background brushes for pointer-over, pressed and selected states, an inherited outline brush and
 * an overdue flag. A second group drives TextBlock content. FormattedText, the three UseLinks
 * flags, Selection and EmailLinkName each have a change callback that calls UpdateFormattedText,
 * which rereads all six values and rebuilds the text as links, a highlight or plain text.
 * TripleClickSelectLine attaches a mouse handler to a TextBox so that a triple click selects the
 * clicked line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace QuaviRex.Extensions
{
    /// <summary>
    /// Owner type for every attached property below; it holds only static members.
    /// </summary>
    public class PropertyExtensions
    {
        private const string TAG = "PropertyExtensions";


        /// <summary>
        /// OpacityOverride: Support setting the opacity of a given item (namely a
        /// ContentPresenter within a control style) since the opacity previously
        /// available was within the Brush and not the item itself.
        /// </summary>
        public static readonly DependencyProperty OpacityOverrideProperty =
            DependencyProperty.RegisterAttached("OpacityOverride", typeof(double), typeof(PropertyExtensions), new PropertyMetadata(1.0));
        /// <summary>
        /// Stores the value only; it changes appearance only where a template binds to it, and the
        /// default of 1.0 is fully opaque.
        /// </summary>
        public static void SetOpacityOverride(UIElement element, double value)
        {
            element.SetValue(OpacityOverrideProperty, value);
        }
        public static double GetOpacityOverride(UIElement element)
        {
            return (double)element.GetValue(OpacityOverrideProperty);
        }



        /// <summary>
        /// MouseOverBackground: We need a way to differentiate between the native/normal background and
        /// the color of the background when hovering over the item.  We've decided to store this
        /// difference within a property, allowing the ControlTemplate to adapt its usage of 
        /// converters as it needs.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.RegisterAttached("MouseOverBackground", typeof(Brush), typeof(PropertyExtensions),
                new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// An element that never sets this reports Brushes.Red; AffectsRender redraws the element
        /// on change without a new measure or arrange pass.
        /// </summary>
        public static void SetMouseOverBackground(UIElement element, Brush value)
        {
            element.SetValue(MouseOverBackgroundProperty, value);
        }
        public static Brush GetMouseOverBackground(UIElement element)
        {
            return (Brush)element.GetValue(MouseOverBackgroundProperty);
        }


        /// <summary>
        /// PressedBackground and SelectedBackground both default to null, so a template reading
        /// them gets no brush until one is set.
        /// </summary>
        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.RegisterAttached("PressedBackground", typeof(Brush), typeof(PropertyExtensions), new PropertyMetadata(null));
        public static void SetPressedBackground(UIElement element, Brush value)
        {
            element.SetValue(PressedBackgroundProperty, value);
        }
        public static Brush GetPressedBackground(UIElement element)
        {
            return (Brush)element.GetValue(PressedBackgroundProperty);
        }

        public static readonly DependencyProperty SelectedBackgroundProperty =
            DependencyProperty.RegisterAttached("SelectedBackground", typeof(Brush), typeof(PropertyExtensions), new PropertyMetadata(null));
        public static void SetSelectedBackground(UIElement element, Brush value)
        {
            element.SetValue(SelectedBackgroundProperty, value);
        }
        public static Brush GetSelectedBackground(UIElement element)
        {
            return (Brush)element.GetValue(SelectedBackgroundProperty);
        }


        /// <summary>
        /// Inherits lets a value set on a container flow to every descendant that does not set its
        /// own, so one setting can color a whole subtree.
        /// </summary>
        public static readonly DependencyProperty CategoryOutlineProperty =
            DependencyProperty.RegisterAttached("CategoryOutline", typeof(Brush), typeof(PropertyExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static void SetCategoryOutline(UIElement element, Brush value)
        {
            element.SetValue(CategoryOutlineProperty, value);
        }
        public static Brush GetCategoryOutline(UIElement element)
        {
            return (Brush)element.GetValue(CategoryOutlineProperty);
        }


        /// <summary>
        /// IsOverdue: Mark a particular control as overdue
        /// </summary>
        public static readonly DependencyProperty IsOverdueProperty =
            DependencyProperty.RegisterAttached("IsOverdue", typeof(bool), typeof(PropertyExtensions), new PropertyMetadata(false));
        /// <summary>
        /// Plain flag defaulting to false; nothing in this class reacts to it, so it matters only
        /// to styles or triggers that read it.
        /// </summary>
        public static void SetIsOverdue(UIElement element, bool value)
        {
            element.SetValue(IsOverdueProperty, value);
        }
        public static bool GetIsOverdue(UIElement element)
        {
            return (bool)element.GetValue(IsOverdueProperty);
        }


        /// <summary>
        /// The default is string.Empty, not null, so UpdateFormattedText still builds content when
        /// only a flag or Selection is set. AffectsMeasure requests a new measure pass on change,
        /// since the text length changes the TextBlock's size.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached(
                   "FormattedText",
                   typeof(string),
                   typeof(PropertyExtensions),
                   new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(PropertyExtensions.FormattedTextPropertyChanged)));
        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }
        public static string GetFormattedText(DependencyObject textBlock)
        {
            return (string) textBlock.GetValue(FormattedTextProperty);
        }
        /// <summary>
        /// Change callbacks run only when the value actually changes, so the default alone never
        /// reaches UpdateFormattedText.
        /// </summary>
        public static void FormattedTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handle the FormattedText property being changed...
            UpdateFormattedText(d as TextBlock);
        }

        /// <summary>
        /// Rebuilds the TextBlock from the current values of all six text properties, so the result
        /// is the same whichever one changed; setting several in a row runs it once per change.
        /// Links take precedence: if any UseLinks flag is true, CreateLinks gets the text, flags,
        /// Selection and EmailLinkName. Otherwise a non-blank Selection goes to CreateHighlight,
        /// and only with every flag false and a blank Selection is the text assigned as is.
        /// </summary>
        private static void UpdateFormattedText(TextBlock textBlock)
        {

            // Returns early unless DependencyObjectExtensions.HasDependencyProperty reports
            // FormattedText on this element.
            if (!DependencyObjectExtensions.HasDependencyProperty(textBlock, PropertyExtensions.FormattedTextProperty))
            {
                return;
            }

            bool bLinkWeb = PropertyExtensions.GetUseLinksWeb(textBlock);
            bool bLinkEmail = PropertyExtensions.GetUseLinksEmail(textBlock);
            bool bLinkPhone = PropertyExtensions.GetUseLinksPhone(textBlock);

            string formattedText = PropertyExtensions.GetFormattedText(textBlock);
            string selection = PropertyExtensions.GetSelection(textBlock);
            string sEmailLinkName = PropertyExtensions.GetEmailLinkName(textBlock);

            // Null can only come from an explicit set, since the default is empty; it leaves the
            // previous content in place.
            if (formattedText == null)
                return;

            if (textBlock != null)
            {
                // All three flags default to true, so this branch runs by default; the highlight
                // and plain-text branches need every flag turned off.
                if (bLinkWeb == true ||
                    bLinkEmail == true ||
                    bLinkPhone == true)
                {   // Using Links, specify which data to highlight
                    TextBlockExtensions.CreateLinks(textBlock, formattedText, bLinkWeb, bLinkEmail, bLinkPhone, selection, sEmailLinkName);
                }
                else
                {
                    // Not using links, but still want to highlight, do so now
                    if (!string.IsNullOrWhiteSpace(selection))
                    {
                        TextBlockExtensions.CreateHighlight(textBlock, formattedText, selection);
                    }
                    else
                    {
                        textBlock.Text = formattedText;
                    }
                }
            }
        }


        /// <summary>
        /// Like the email and phone flags, this defaults to true and reruns UpdateFormattedText on
        /// every change.
        /// </summary>
        public static readonly DependencyProperty UseLinksWebProperty =
                DependencyProperty.RegisterAttached(
                       "UseLinksWeb",
                       typeof(bool),
                       typeof(PropertyExtensions),
                       new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(PropertyExtensions.UseLinksWebPropertyChanged)));
        public static void SetUseLinksWeb(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(UseLinksWebProperty, value);
        }
        public static bool GetUseLinksWeb(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(UseLinksWebProperty);
        }
        public static void UseLinksWebPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handle the UseLinksWeb property being changed...
            UpdateFormattedText(d as TextBlock);
        }



        public static readonly DependencyProperty UseLinksEmailProperty =
                DependencyProperty.RegisterAttached(
                       "UseLinksEmail",
                       typeof(bool),
                       typeof(PropertyExtensions),
                       new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(PropertyExtensions.UseLinksEmailPropertyChanged)));
        public static void SetUseLinksEmail(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(UseLinksEmailProperty, value);
        }
        public static bool GetUseLinksEmail(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(UseLinksEmailProperty);
        }
        public static void UseLinksEmailPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handle the UseLinksEmail property being changed...
            UpdateFormattedText(d as TextBlock);
        }


        public static readonly DependencyProperty UseLinksPhoneProperty =
                DependencyProperty.RegisterAttached(
                       "UseLinksPhone",
                       typeof(bool),
                       typeof(PropertyExtensions),
                       new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(PropertyExtensions.UseLinksPhonePropertyChanged)));
        public static void SetUseLinksPhone(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(UseLinksPhoneProperty, value);
        }
        public static bool GetUseLinksPhone(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(UseLinksPhoneProperty);
        }
        public static void UseLinksPhonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handle the UseLinksPhone property being changed...
            UpdateFormattedText(d as TextBlock);
        }






        /// <summary>
        /// Registered under the name TripleClickSelectLineProperty; its callback subscribes or
        /// unsubscribes the mouse handler as the value changes.
        /// </summary>
        public static readonly DependencyProperty TripleClickSelectLineProperty =
                DependencyProperty.RegisterAttached(
                       "TripleClickSelectLineProperty",
                       typeof(bool),
                       typeof(PropertyExtensions),
                       new PropertyMetadata(false, TripleClickSelectLineChanged));

        public static void SetTripleClickSelectLine(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(TripleClickSelectLineProperty, value);
        }

        public static bool GetTripleClickSelectLine(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(TripleClickSelectLineProperty);
        }



        /// <summary>
        /// Only a TextBox is wired; on any other element the value is stored but has no effect. The
        /// callback fires only when the value changes, so setting true twice never adds the handler
        /// twice.
        /// </summary>
        private static void TripleClickSelectLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newVal = (bool)e.NewValue;
            TextBox tb = d as TextBox;

            if (tb != null)
            {
                if (newVal)
                {
                    tb.PreviewMouseDown += TextBlockTripleClick_PreviewMouseDown;
                }
                else
                {
                    tb.PreviewMouseDown -= TextBlockTripleClick_PreviewMouseDown;
                }
            }
        }

        /// <summary>
        /// PreviewMouseDown tunnels, so this runs before the TextBox's own handling; ClickCount
        /// reaches 3 on the third rapid click.
        /// </summary>
        private static void TextBlockTripleClick_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
            {
                TextBox tb = sender as TextBox;

                if (tb != null)
                {
                    Point mouseDownPoint = e.GetPosition(tb);
                    // The line is found by asking for the character nearest the left edge and the
                    // one nearest the right edge, less right margin and border, at the click's
                    // height; snapToText returns the closest character rather than -1 when the
                    // point is off the text.
                    int startIndex = tb.GetCharacterIndexFromPoint(new Point(0, mouseDownPoint.Y), snapToText: true);
                    int endIndex = tb.GetCharacterIndexFromPoint(new Point(tb.ActualWidth - tb.Margin.Right - tb.BorderThickness.Right, mouseDownPoint.Y), snapToText: true);

                    // Select takes a length, hence the +1 to include the end character: start 40
                    // and end 79 select 40 characters. If either lookup fails or both ends resolve
                    // to the same character, the whole text is selected instead.
                    if (startIndex >= 0 && endIndex >= 0 &&
                        startIndex < endIndex)
                    {
                        tb.Select(startIndex, endIndex - startIndex + 1);
                    }
                    else
                    {
                        tb.SelectAll();
                    }

                    // Marking the event handled stops it from reaching the TextBox's own
                    // mouse-down handling, which would otherwise apply its own selection.
                    e.Handled = true;
                }
            }
        }



        /// <summary>
        /// Selection: Used to highlight specified characters in a textblock
        /// </summary>
        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.RegisterAttached("Selection", typeof(string), typeof(PropertyExtensions), new PropertyMetadata(null, SelectionChanged));
        public static void SetSelection(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(SelectionProperty, value);
        }
        public static string GetSelection(DependencyObject textBlock)
        {
            return (string) textBlock.GetValue(SelectionProperty);
        }
        /// <summary>
        /// Null by default; a change reruns UpdateFormattedText, where a non-blank value goes to
        /// CreateLinks or CreateHighlight.
        /// </summary>
        public static void SelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateFormattedText(d as TextBlock);
        }



        /// <summary>
        /// EmailLinkName: Used to supply a different name that replaces the email portion of a formatted string.
        /// </summary>
        public static readonly DependencyProperty EmailLinkNameProperty =
            DependencyProperty.RegisterAttached("EmailLinkName", typeof(string), typeof(PropertyExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(PropertyExtensions.EmailLinkNamePropertyChanged)));
        /// <summary>
        /// Only passed to CreateLinks, so it has effect only while at least one UseLinks flag is
        /// true; with FrameworkPropertyMetadataOptions.None a change triggers no layout pass, only
        /// the callback.
        /// </summary>
        public static void SetEmailLinkName(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(EmailLinkNameProperty, value);
        }
        public static string GetEmailLinkName(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(EmailLinkNameProperty);
        }
        public static void EmailLinkNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handle the property being changed...
            UpdateFormattedText(d as TextBlock);
        }
    }
}

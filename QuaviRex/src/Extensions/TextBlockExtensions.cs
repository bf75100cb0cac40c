/*
 * Turns plain text in WPF TextBlocks into Runs and Hyperlinks for web addresses, email addresses
 * and phone numbers, and can highlight every case-insensitive occurrence of a search string in
 * both plain and linked text. CreateLinks and CreateHighlight fill a TextBlock's Inlines from
 * lists built by BuildInlinesForLinks and AddTextRun, and each generated Hyperlink sends its
 * RequestNavigate event to a static handler chosen by the kind of link. Attached properties make a
 * TextBlock mouse-selectable with Ctrl+C copy. The selection's start and end TextPointers and the
 * copy KeyBinding are stored on the TextBlock itself, so the mouse handlers and the copy command
 * share state only through those properties. Other helpers measure text overhang and natural size,
 * and build a sentence with one embedded link.
 */
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace QuaviRex.Extensions
{
    /// <summary>
    /// Static, so all members are extension methods, shared handlers or attached-property
    /// registrations; any per-TextBlock state lives in the attached properties below.
    /// </summary>
    public static class TextBlockExtensions
    {
        /// <summary>
        /// Tag passed to every Log call in this class.
        /// </summary>
        private const String TAG = "TextBlockExtensions";

        #region Phone / Email / Http links

        /// <summary>
        /// Reads the TextBlock's current Text and detects all three link kinds, with no highlight
        /// and no email display name.
        /// </summary>
        public static void CreateLinks(this TextBlock textBlock)
        {
            CreateLinks(textBlock, textBlock.Text, null);
        }

        /// <summary>
        /// Enables web, email and phone detection with no highlighting; sEmailLinkName becomes the
        /// Tag of each email Hyperlink.
        /// </summary>
        public static void CreateLinks(this TextBlock textBlock, String sText, String sEmailLinkName)
        {
            CreateLinks(textBlock, sText, true, true, true, null, sEmailLinkName);
        }

        /// <summary>
        /// Null or empty text clears the Inlines and returns. Otherwise the Inlines are replaced
        /// only when the builder returns a non-empty list, so an empty result leaves the previous
        /// content in place.
        /// </summary>
        public static void CreateLinks(this TextBlock textBlock, String sText, bool bIncludeWeb, bool bIncludeEmail, bool bIncludePhone, String sSelection, String sEmailLinkName)
        {
            if (String.IsNullOrEmpty(sText))
            {
                textBlock.Inlines.Clear();
                return;
            }

            try
            {
                List<Inline> list = new List<Inline>();
                // The empty list created above is discarded and replaced by the builder's result.
                list = BuildInlinesForLinks(sText, bIncludeWeb, bIncludeEmail, bIncludePhone, sSelection, sEmailLinkName);

                if (list != null && list.Count > 0)
                {
                    textBlock.Inlines.Clear();
                    textBlock.Inlines.AddRange(list);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so callers never see an exception from here.
                Log.e(TAG, "CreateLinks() failed", e);
                Log.d(TAG, "Text: " + sText);
            }
        }

        public static List<Inline> BuildInlinesForLinks(String sText, bool bIncludeWeb, bool bIncludeEmail, bool bIncludePhone, String sSelection, String sEmailLinkName)
        {
            List<Inline> list = new List<Inline>();

            try
            {
                Regex regexHttp = new Regex(@"http[s]?://[^\s<>\[\]]+", RegexOptions.Compiled);
                Regex regexWww = new Regex(@"www\.[^\s<>\[\]]+", RegexOptions.Compiled);
                // Letters, digits, dot, underscore and hyphen on both sides of the @, with a dot
                // and a final label required after it.
                Regex regexEmail = new Regex(@"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9_-]+)", RegexOptions.Compiled);
                // This pattern requires one non-digit character before the number but leaves it out
                // of the match, so it starts at the same position as the plain phone match.
                Regex regexPhoneWithNonDigitPrefix = new Regex(@"(?<=[^\d])\(?\d{3}\)?-? *\.?\d{3}-? *\.?-?\d{4}\d?\d?\d?", RegexOptions.Compiled);
                // Digits only, for a number at the very start of the text, where there is no
                // character before it for the prefixed pattern to check.
                Regex regexPhone = new Regex(@"\(?\d{3}\)?-? *\.?\d{3}-? *\.?-?\d{4}\d?\d?\d?", RegexOptions.Compiled);

                // Match indices below are relative to sNext, not to sText.
                String sNext = sText;
                // Declared outside the loop. A disabled kind stays null, so its success flag below
                // is always false; enabled kinds are re-matched on every pass.
                Match matchHttp = null;
                Match matchWww = null;
                Match matchEmail = null;
                Match matchPhoneWithPrefix = null;
                Match matchPhone = null;
                Match matchFirst = null;

                while (true)
                {
                    if (bIncludeWeb)
                    {
                        matchHttp = regexHttp.Match(sNext);
                        matchWww = regexWww.Match(sNext);
                    }
                    if (bIncludeEmail)
                    {
                        matchEmail = regexEmail.Match(sNext);
                    }
                    if (bIncludePhone)
                    {
                        matchPhoneWithPrefix = regexPhoneWithNonDigitPrefix.Match(sNext);
                        matchPhone = regexPhone.Match(sNext);
                    }

                    Boolean bHttpSuccess = (matchHttp != null && matchHttp.Success);
                    Boolean bWwwSuccess = (matchWww != null && matchWww.Success);
                    Boolean bEailSuccess = (matchEmail != null && matchEmail.Success);
                    Boolean bPhoneWithPrefixSuccess = (matchPhoneWithPrefix != null && matchPhoneWithPrefix.Success);
                    Boolean bPhoneSucccess = (matchPhone != null && matchPhone.Success);

                    // The loop ends when no enabled pattern matches anywhere in the remaining
                    // text.
                    if (bHttpSuccess == false && bWwwSuccess == false && bEailSuccess == false 
                        && bPhoneWithPrefixSuccess == false && bPhoneSucccess == false)
                    {
                        break;
                    }

                    // Reset each pass so a match from an earlier pass cannot be chosen again.
                    matchFirst = null;

                    if (bHttpSuccess)
                    {
                        matchFirst = matchHttp;
                    }
                    if (bWwwSuccess)
                    {
                        if (matchFirst == null || matchWww.Index < matchFirst.Index)
                        {
                            matchFirst = matchWww;
                        }
                    }
                    if (bEailSuccess)
                    {
                        if (matchFirst == null || matchEmail.Index < matchFirst.Index)
                        {
                            matchFirst = matchEmail;
                        }
                    }
                    if (bPhoneWithPrefixSuccess)
                    {
                        if (matchFirst == null || matchPhoneWithPrefix.Index < matchFirst.Index)
                        {
                            matchFirst = matchPhoneWithPrefix;
                        }
                    }
                    if (bPhoneSucccess)
                    {
                        if (matchFirst == null || matchPhone.Index < matchFirst.Index)
                        {
                            matchFirst = matchPhone;
                        }
                    }

                    // Text before the link becomes plain runs, with the selection highlighted
                    // inside it.
                    if (matchFirst.Index > 0)
                    {
                        AddTextRun(list, sNext.Substring(0, matchFirst.Index), sSelection);
                    }

                    // If building the Uri throws for a matched value, the catch adds the value as
                    // a single plain Run, without highlighting.
                    try
                    {
                        // ReferenceEquals tells which pattern produced matchFirst. The two phone
                        // patterns often match at the same index, and both lead to the same tel:
                        // link.
                        if (ReferenceEquals(matchFirst, matchHttp))
                        {
                            AddTextRun(list, matchFirst.Value, sSelection, new Uri(matchFirst.Value), Http_RequestNavigate);
                        }
                        else if (ReferenceEquals(matchFirst, matchWww))
                        {
                            AddTextRun(list, matchFirst.Value, sSelection, new Uri("https://" + matchFirst.Value), Http_RequestNavigate);
                        }
                        else if (ReferenceEquals(matchFirst, matchEmail))
                        {
                            // The display name travels as the Hyperlink's Tag, where
                            // Email_RequestNavigate reads it.
                            AddTextRun(list, matchFirst.Value, sSelection, new Uri("mailto:" + matchFirst.Value), Email_RequestNavigate, sEmailLinkName);
                        }
                        else if (ReferenceEquals(matchFirst, matchPhoneWithPrefix) || ReferenceEquals(matchFirst, matchPhone))
                        {
                            AddTextRun(list, matchFirst.Value, sSelection, new Uri("tel:" + matchFirst.Value), Phone_RequestNavigate);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.d(TAG, "BuildInlinesForLinks() failed with hyperlink: " + matchFirst.Value, e);
                        list.Add(new Run(matchFirst.Value));
                    }

                    // Every pattern needs at least one character, so each pass shortens sNext and
                    // the loop ends. Example: "call 555-123-4567 now" matches at 5 with length 12,
                    // which leaves " now".
                    sNext = sNext.Substring(matchFirst.Index + matchFirst.Value.Length);
                }

                if (sNext != null && sNext.Length > 0)
                {
                    // The tail is appended unless the list is exactly one Run whose text equals
                    // the tail.
                    if (!(list.Count == 1 && list[0] is Run && String.Equals(((Run)list[0]).Text, sNext)))
                    {
                        AddTextRun(list, sNext, sSelection);
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception, whatever was built so far is returned.
                Log.e(TAG, "BuildInlinesForLinks() failed", e);
                Log.d(TAG, "Text: " + sText);
            }

            return list;
        }

        #endregion

        #region Text Highlighting

        /// <summary>
        /// Blank text or a blank selection clears the Inlines and shows the text plainly. Otherwise
        /// the text is rebuilt as plain and yellow-highlighted runs.
        /// </summary>
        public static void CreateHighlight(this TextBlock textBlock, String sText, String sSelection)
        {
            if (String.IsNullOrWhiteSpace(sText) || String.IsNullOrWhiteSpace(sSelection))
            {
                textBlock.Inlines.Clear();
                textBlock.Text = sText;
                return;
            }

            try
            {
                List<Inline> list = new List<Inline>();
                AddTextRun(list, sText, sSelection);
                textBlock.Inlines.Clear();
                textBlock.Inlines.AddRange(list);
            }
            catch (Exception e)
            {
                Log.e(TAG, "CreateHighlight()", e);
            }
        }

        /// <summary>
        /// Plain-text form with no link target.
        /// </summary>
        private static void AddTextRun(List<Inline> list, String sText, String sHighlight)
        {
            AddTextRun(list, sText, sHighlight, null, null);
        }

        /// <summary>
        /// Splits sText around each case-insensitive occurrence of sHighlight into alternating
        /// normal and highlighted pieces. With a hyperlink, every piece is its own Hyperlink with
        /// the same NavigateUri, handler and Tag, so a click on any piece navigates. Example:
        /// "Abcab" with "ab" gives "", yellow "Ab", "c", yellow "ab", "". Empty pieces appear when
        /// an occurrence is at the start, at the end, or next to another.
        /// </summary>
        private static void AddTextRun(List<Inline> list, String sText, String sHighlight, Uri hyperlink, RequestNavigateEventHandler linkHandler, Object hyperlinkTag = null)
        {
            if (list == null)
            {
                return;
            }
            if (sText == null)
            {
                return;
            }

            // With a blank highlight the whole text becomes one Run or one Hyperlink.
            if (String.IsNullOrWhiteSpace(sHighlight))
            {
                //non highlighted (or link) text

                if (hyperlink == null)
                {
                    Run run = new Run(sText);
                    list.Add(run);
                }
                else
                {
                    Hyperlink linkUrl = new Hyperlink() { NavigateUri = hyperlink };
                    linkUrl.RequestNavigate += linkHandler;
                    linkUrl.Inlines.Add(sText);
                    if (hyperlinkTag != null)
                    {
                        linkUrl.Tag = hyperlinkTag;
                    }
                    list.Add(linkUrl);
                }
                return;
            }

            int nNext = 0;
            int nLast = 0;
            while (true)
            {
                // sHighlight is not blank here, so it is non-empty, nLast advances on each hit and
                // the loop terminates.
                nNext = sText.IndexOf(sHighlight, nLast, StringComparison.InvariantCultureIgnoreCase);
                if (nNext < 0)
                {
                    break;
                }

                Inline runRegular = null;

                // This is the text between the previous occurrence and this one, which may be
                // empty.
                if (hyperlink == null)
                {
                    runRegular = new Run(sText.Substring(nLast, nNext - nLast));
                    list.Add(runRegular);
                }
                else
                {
                    Hyperlink linkRegular = new Hyperlink() { NavigateUri = hyperlink };
                    linkRegular.RequestNavigate += linkHandler;
                    linkRegular.Inlines.Add(sText.Substring(nLast, nNext - nLast));
                    if (hyperlinkTag != null)
                    {
                        linkRegular.Tag = hyperlinkTag;
                    }
                    list.Add(linkRegular);
                }

                // Highlighted plain runs get yellow on black; highlighted hyperlinks only get a
                // yellow background and keep their link foreground.
                if (hyperlink == null)
                {
                    runRegular = new Run(sText.Substring(nNext, sHighlight.Length));
                    runRegular.Background = Brushes.Yellow;
                    runRegular.Foreground = Brushes.Black;
                    list.Add(runRegular);
                }
                else
                {
                    Hyperlink linkHighlight = new Hyperlink() { NavigateUri = hyperlink };
                    linkHighlight.RequestNavigate += linkHandler;
                    linkHighlight.Inlines.Add(sText.Substring(nNext, sHighlight.Length));
                    linkHighlight.Background = Brushes.Yellow;
                    if (hyperlinkTag != null)
                    {
                        linkHighlight.Tag = hyperlinkTag;
                    }
                    list.Add(linkHighlight);
                }

                // Searching resumes after the occurrence, so overlapping occurrences are skipped:
                // "aaa" with "aa" highlights only positions 0 and 1.
                nLast = nNext + sHighlight.Length;
            }

            // The remainder after the last occurrence is always added, even when it is empty.
            if (hyperlink == null)
            {
                list.Add(new Run(sText.Substring(nLast)));
            }
            else
            {
                Hyperlink link = new Hyperlink() { NavigateUri = hyperlink };
                link.RequestNavigate += linkHandler;
                link.Inlines.Add(sText.Substring(nLast));
                if (hyperlinkTag != null)
                {
                    link.Tag = hyperlinkTag;
                }
                list.Add(link);
            }
        }

        #endregion

        #region Link Handlers

        /// <summary>
        /// The event is marked handled only if the launch call returns without throwing; a failure
        /// is logged.
        /// </summary>
        private static void Http_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Utility.LaunchBrowserURL(e.Uri.ToString());
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "Http_RequestNavigate", ex);
            }
        }

        private static void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                object objTag = null;
                if (sender is Hyperlink)
                {
                    objTag = (sender as Hyperlink).Tag;
                }

                String sName = null;
                if (objTag != null && objTag is String)
                {
                    sName = objTag as String;
                }

                if (!String.IsNullOrWhiteSpace(sName))
                {
                    String sEmail = e.Uri.ToString();
                    Int32 nIndex = sEmail.IndexOf(":");
                    String sAddress = sEmail.Substring(nIndex + 1);

                    String sFull = sName + " <" + sAddress + ">";

                    Helpers.Email.LaunchEmail(sFull, null, null);
                }
                else
                {
                    Process.Start(e.Uri.ToString());
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "Email_RequestNavigate", ex);
            }
        }

        /// <summary>
        /// Looks for the enclosing BaseViewPage and dials through it, or hands the whole tel: URI
        /// to Process.Start when there is none.
        /// </summary>
        private static void Phone_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Pages.BaseViewPage baseViewPage = null;
                if (sender is FrameworkElement)
                {
                    baseViewPage = (sender as FrameworkElement).GetParentOfType<Pages.BaseViewPage>();
                }
                else if (sender is Hyperlink)
                {
                    baseViewPage = (((sender as Hyperlink).Parent as FrameworkElement))?.GetParentOfType<Pages.BaseViewPage>();
                }

                if (baseViewPage != null)
                {
                    String sPhone = e.Uri.ToString();
                    // The "tel:" prefix is removed case-insensitively, so only the matched number
                    // text reaches CallPhone.
                    if (sPhone != null && sPhone.StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sPhone = sPhone.Substring(4);
                    }

                    baseViewPage.CallPhone(sPhone, null, PhoneCallType.WindowsDialer);
                }
                else
                {
                    Process.Start(e.Uri.ToString());
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "Phone_RequestNavigate", ex);
            }
        }

        #endregion

        #region General Helpers

        /// <summary>
        /// Returns the TextPointer offset from the start of the first line to the position at the
        /// point, minus one, or 0 when no position is found. Offsets count content symbols, which
        /// include element boundaries as well as characters.
        /// </summary>
        public static int GetIndexAtPoint(this TextBlock textBlock, Point point)
        {
            TextPointer textPointerPosition = textBlock.GetPositionFromPoint(point, true);
            if (textPointerPosition == null)
            {
                return 0;
            }

            TextPointer startLineTextPosition = textBlock.GetPositionFromPoint(new Point(0, 0), true).GetLineStartPosition(0);
            int charPositionClicked = startLineTextPosition.GetOffsetToPosition(textPointerPosition) - 1;
            return charPositionClicked;
        }

        /// <summary>
        /// Returns 0 when Width, DesiredSize.Width and ActualWidth are all NaN, or when no typeface
        /// of the font family matches the style, weight and stretch. Otherwise it lays out Text at
        /// the first usable width, ActualWidth then Width then DesiredSize.Width. When the height
        /// reaches dMaxHeight it returns dMaxHeight minus the full height, which is zero or
        /// negative: a height of 60 with a maximum of 40 gives -20.
        /// </summary>
        public static double GetOverhang(this TextBlock textBlock, double dMaxHeight)
        {
            if (double.IsNaN(textBlock.Width))
            {
                if (double.IsNaN(textBlock.DesiredSize.Width) && double.IsNaN(textBlock.ActualWidth))
                {
                    return 0;
                }
            }

            Typeface typeface = null;
            foreach (var tf in textBlock.FontFamily.GetTypefaces())
            {
                if (tf.Style == textBlock.FontStyle && tf.Weight == textBlock.FontWeight && tf.Stretch == textBlock.FontStretch)
                {
                    typeface = tf;
                    break;
                }
            }

            if (typeface == null)
            {
                return 0;
            }

            // Only the plain Text string is measured, in left-to-right flow, with the TextBlock's
            // font settings.
            FormattedText ft = new FormattedText(textBlock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, textBlock.FontSize, textBlock.Foreground);

            if (textBlock.ActualWidth > 0)
            {
                ft.MaxTextWidth = textBlock.ActualWidth;
            }
            else if (!double.IsNaN(textBlock.Width))
            {
                ft.MaxTextWidth = textBlock.Width;
            }
            else if (!double.IsNaN(textBlock.DesiredSize.Width))
            {
                ft.MaxTextWidth = textBlock.DesiredSize.Width;
            }

            if (ft.Height < dMaxHeight)
            {
                return 0;
            }
            else
            {
                // The full height is read before MaxTextHeight is set, so the subtraction uses the
                // unconstrained height.
                double dHeight = ft.Height;
                ft.MaxTextHeight = dMaxHeight;
                return ft.MaxTextHeight - dHeight;
            }
        }

        /// <summary>
        /// Copies only the listed properties. Inlines, Foreground, FontStyle, wrapping and the
        /// attached properties of this class are not carried over.
        /// </summary>
        public static TextBlock CreateCopy(this TextBlock textBlock)
        {
            TextBlock copy = new TextBlock();
            copy.Style = textBlock.Style;
            copy.Text = textBlock.Text;
            copy.FontStretch = textBlock.FontStretch;
            copy.FontFamily = textBlock.FontFamily;
            copy.FontSize = textBlock.FontSize;
            copy.FontWeight = textBlock.FontWeight;
            copy.Margin = textBlock.Margin;
            copy.Padding = textBlock.Padding;
            copy.Visibility = textBlock.Visibility;
            return copy;
        }

        /// <summary>
        /// Measures a forced-visible copy in unlimited space, so a collapsed TextBlock still
        /// reports its natural, unwrapped size; the original is never changed.
        /// </summary>
        public static Size GetDesiredSizeIfVisible(this TextBlock textBlock)
        {
            TextBlock copy = textBlock.CreateCopy();
            copy.Visibility = Visibility.Visible;
            copy.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return copy.DesiredSize;
        }

        /// <summary>
        /// Splits sText at the first "{0}" into leading text, a Hyperlink that shows sName and
        /// opens sLink through Http_RequestNavigate, and trailing text. Example: "See {0} now"
        /// gives "See ", the link, and " now". Without "{0}" the list is empty. sLink must be an
        /// absolute URI, or new Uri throws here.
        /// </summary>
        public static List<Inline> GetInlines(String sText, String sName, String sLink)
        {
            List<Inline> inlines = new List<Inline>();

            int idx = sText.IndexOf("{0}");
            if (idx >= 0)
            {
                if (idx > 0)
                {
                    inlines.Add(new Run(sText.Substring(0, idx)));
                }

                Hyperlink link = new Hyperlink(new Run(sName));
                link.NavigateUri = new Uri(sLink);
                link.RequestNavigate += Http_RequestNavigate;
                inlines.Add(link);

                // The 3 is the length of "{0}". A placeholder at the very end adds no trailing
                // run.
                if (idx < sText.Length - 3)
                {
                    inlines.Add(new Run(sText.Substring(idx + 3)));
                }
            }

            return inlines;
        }

        #endregion

        #region TextBock IsTextSelectable property -and- keyboard copy

        /// <summary>
        /// Defaults to false; each change goes to IsTextSelectablePropertyChanged, which wires or
        /// unwires the mouse handlers and the copy binding.
        /// </summary>
        public static readonly DependencyProperty IsTextSelectableProperty =
            DependencyProperty.RegisterAttached("IsTextSelectable", typeof(bool), typeof(TextBlockExtensions), new PropertyMetadata(false, IsTextSelectablePropertyChanged));

        public static void SetIsTextSelectable(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(IsTextSelectableProperty, value);
        }

        public static bool GetIsTextSelectable(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(IsTextSelectableProperty);
        }

        /// <summary>
        /// Set on mouse down, cleared by IsTextSelectable_ClearSelection, and read by the selection
        /// painter and the copy command.
        /// </summary>
        public static readonly DependencyProperty IsTextSelectableSelectionStartProperty =
            DependencyProperty.RegisterAttached("IsTextSelectableSelectionStart", typeof(TextPointer), typeof(TextBlockExtensions));

        /// <summary>
        /// Written on each selection update, and set to null when there is no start or no end
        /// position.
        /// </summary>
        public static readonly DependencyProperty IsTextSelectableSelectionEndProperty =
            DependencyProperty.RegisterAttached("IsTextSelectableSelectionEnd", typeof(TextPointer), typeof(TextBlockExtensions));

        /// <summary>
        /// Holds the Ctrl+C binding, so turning selection off removes the same instance and turning
        /// it on again reuses it.
        /// </summary>
        public static readonly DependencyProperty IsTextSelectableKeyBindingCopyProperty =
            DependencyProperty.RegisterAttached("IsTextSelectableKeyBindingCopy", typeof(KeyBinding), typeof(TextBlockExtensions));

        /// <summary>
        /// The callback runs only when the value actually changes, so setting true twice does not
        /// subscribe the handlers twice.
        /// </summary>
        private static void IsTextSelectablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;

            if (((bool?)e.NewValue) ?? false)
            {
                textBlock.MouseDown += TextBlockIsTextSelectable_MouseDown;
                textBlock.MouseUp += TextBlockIsTextSelectable_MouseUp;
                textBlock.MouseMove += TextBlockIsTextSelectable_MouseMove;

                KeyBinding keyBinding = textBlock.GetValue(IsTextSelectableKeyBindingCopyProperty) as KeyBinding;
                if (keyBinding == null)
                {
                    keyBinding = new KeyBinding();
                    textBlock.SetValue(IsTextSelectableKeyBindingCopyProperty, keyBinding);
                    // Focus is set only when the binding is first created, because the TextBlock
                    // needs keyboard focus for Ctrl+C to reach its InputBindings.
                    textBlock.Focusable = true;
                    textBlock.Focus();
                    keyBinding.Key = Key.C;
                    keyBinding.Modifiers = ModifierKeys.Control;
                    keyBinding.CommandParameter = textBlock;
                    // The pointers are read when the command runs, not when the binding is made,
                    // so Ctrl+C copies the selection current at that moment, and nothing when
                    // either end is missing.
                    keyBinding.Command = new Helpers.FunctionCommand<TextBlock>(T =>
                    {
                        var startTextPoint = T.GetValue(IsTextSelectableSelectionStartProperty) as TextPointer;
                        var endTextPoint = T.GetValue(IsTextSelectableSelectionEndProperty) as TextPointer;

                        if (startTextPoint != null && endTextPoint != null)
                        {
                            var textRange = new TextRange(startTextPoint, endTextPoint);
                            Clipboard.SetText(textRange.Text);
                        }
                    });
                }
                textBlock.InputBindings.Add(keyBinding);
            }
            else // False
            {
                // The stored KeyBinding is removed from InputBindings but kept in the attached
                // property for later reuse.
                textBlock.MouseDown -= TextBlockIsTextSelectable_MouseDown;
                textBlock.MouseUp -= TextBlockIsTextSelectable_MouseUp;
                textBlock.MouseMove -= TextBlockIsTextSelectable_MouseMove;
                KeyBinding keyBinding3 = textBlock.GetValue(IsTextSelectableKeyBindingCopyProperty) as KeyBinding;
                if (keyBinding3 != null) { textBlock.InputBindings.Remove(keyBinding3); }
            }
        }

        /// <summary>
        /// Clears any earlier selection first. The start is recorded with snapping, but only when
        /// the unsnapped hit test finds text under the pointer; SubTree capture then keeps move and
        /// up events coming while the drag leaves the TextBlock. Otherwise capture is released with
        /// CaptureMode.None.
        /// </summary>
        private static void TextBlockIsTextSelectable_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            var mouseDown = e.GetPosition(textBlock);
            var startTextPosition = textBlock.GetPositionFromPoint(mouseDown, true);
            var textPointerPosition = textBlock.GetPositionFromPoint(mouseDown, false);

            IsTextSelectable_ClearSelection(textBlock);

            if (textPointerPosition != null)
            {
                textBlock.SetValue(IsTextSelectableSelectionStartProperty, startTextPosition);
                Mouse.Capture(textBlock, CaptureMode.SubTree);
            }
            else
            {
                Mouse.Capture(textBlock, CaptureMode.None);
            }
        }

        /// <summary>
        /// The final update uses the release point and then releases capture. With no recorded
        /// start, the selection end is simply cleared.
        /// </summary>
        private static void TextBlockIsTextSelectable_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            var mouseUp = e.GetPosition(textBlock);
            IsTextSelectable_SelectText(textBlock, mouseUp);
            Mouse.Capture(null);
        }

        /// <summary>
        /// The selection is extended only while the left button is held.
        /// </summary>
        private static void TextBlockIsTextSelectable_MouseMove(object sender, MouseEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            var mouseMove = e.GetPosition(textBlock);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsTextSelectable_SelectText(textBlock, mouseMove);
            }
        }

        /// <summary>
        /// The whole content's background is reset to the TextBlock's background, then the range
        /// from the stored start to the point is painted blue and its end stored, so only the
        /// latest range stays highlighted.
        /// </summary>
        private static void IsTextSelectable_SelectText(TextBlock textBlock, Point mouseUp)
        {
            if (textBlock == null)
            {
                return;
            }

            var endTextPosition = textBlock.GetPositionFromPoint(mouseUp, true);
            var startTextPosition = textBlock.GetValue(IsTextSelectableSelectionStartProperty) as TextPointer;

            if (startTextPosition != null && endTextPosition != null)
            {
                // Clear the selection --> Select full text.
                var fullTextRange = new TextRange(textBlock.ContentStart, textBlock.ContentEnd);
                fullTextRange.ApplyPropertyValue(TextElement.BackgroundProperty, textBlock.Background);

                // Set the selection
                var textRange = new TextRange(startTextPosition, endTextPosition);
                textRange.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Blue);

                textBlock.SetValue(IsTextSelectableSelectionEndProperty, endTextPosition);
            }
            else
            {
                textBlock.SetValue(IsTextSelectableSelectionEndProperty, null);
            }
        }

        /// <summary>
        /// Both foreground and background are reset over the whole content, which also removes
        /// yellow search highlights and black highlight text; then both stored pointers are
        /// cleared.
        /// </summary>
        private static void IsTextSelectable_ClearSelection(TextBlock textBlock)
        {
            if (textBlock == null)
            {
                return;
            }

            // Clear the selection --> Select full text.
            var fullTextRange = new TextRange(textBlock.ContentStart, textBlock.ContentEnd);
            fullTextRange.ApplyPropertyValue(TextElement.ForegroundProperty, textBlock.Foreground);
            fullTextRange.ApplyPropertyValue(TextElement.BackgroundProperty, textBlock.Background);

            textBlock.SetValue(IsTextSelectableSelectionStartProperty, null);
            textBlock.SetValue(IsTextSelectableSelectionEndProperty, null);
        }

        #endregion

        #region CopyText

        /// <summary>
        /// A plain string attached property with no default value or change callback; it is read
        /// and written only through the accessors below.
        /// </summary>
        public static readonly DependencyProperty CopyTextProperty = DependencyProperty.RegisterAttached("CopyText", typeof(string), typeof(TextBlockExtensions));

        public static void SetCopyText(DependencyObject textBlock, string sValue)
        {
            textBlock.SetValue(CopyTextProperty, sValue);
        }

        /// <summary>
        /// Written as an extension method, unlike SetCopyText, so it can be called directly on any
        /// DependencyObject; it returns null when the value is unset or not a string.
        /// </summary>
        public static string GetCopyText(this DependencyObject textBlock)
        {
            return textBlock.GetValue(CopyTextProperty) as string;
        }

        #endregion
    }
}

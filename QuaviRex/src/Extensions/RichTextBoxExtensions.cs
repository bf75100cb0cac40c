/*
 * Converts between a WPF RichTextBox's FlowDocument and a small HTML subset, and adds editing
 * helpers on top. ToHTML walks blocks and inlines recursively and emits tags for bold, italic,
 * underline, mark, links, lists and tables. LoadHTML runs a character-by-character scanner that
 * feeds tags and text into an HtmlTagBuilder, whose counters and stacks decide the formatting and
 * the container of each new paragraph. Other extensions insert hyperlinks, toggle list types on a
 * selection by splitting and merging List blocks, and map plain-text offsets back to TextPointers.
 * Attached properties drive a spell-check menu, HTML binding and search highlighting, and clearing
 * a search highlight round-trips the document through ToHTML and LoadHTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Text;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Helpers;

namespace QuaviRex.Extensions
{
    /// <summary>
    /// Extension methods for RichTextBox
    /// </summary>
    public static class RichTextBoxExtensions
    {
        /// <summary>
        /// Category string passed as the first argument to every Log call in this class.
        /// </summary>
        const string TAG = "RichTextBoxExtensions";
        /// <summary>
        /// Marker stored in Run.Tag by HighlightText. RunToString and HasSearchHighlights compare
        /// against it, so search highlights are never saved as &lt;mark&gt; and can be detected
        /// when they need clearing.
        /// </summary>
        const string TAG_SEARCH_HIGHLIGHT = "SearchHighlight";

        /// <summary>
        /// When true, the load and conversion paths log each block, tag and text piece. Nothing in
        /// this class sets it, so those extra calls stay skipped.
        /// </summary>
        private static bool LogLoad = false;

        //-----------------------------------------------------------------
        //                         INTERNAL TYPES                         
        //-----------------------------------------------------------------

        /// <summary>
        /// Class used to parse HTML
        /// </summary>
        class HtmlTagBuilder
        {
            /// <summary>
            /// The document being built. LoadHTML assigns it before parsing, and every Add* helper
            /// appends either to it or to a list, item or table cell already inside it.
            /// </summary>
            public FlowDocument Document;
            /// <summary>
            /// Stack of open List elements, innermost last. A &lt;ul&gt; or &lt;ol&gt; pushes, a
            /// closing &lt;/ul&gt; or &lt;/ol&gt; pops, and CurrentList reads the top, so items
            /// always go to the most recently opened list.
            /// </summary>
            public List<List> Lists = new List<List>();
            /// <summary>
            /// Stack of open tag names, read by CurrentTag to match closing tags in LoadHTML. Every
            /// tag handed to AddTagToDocument is pushed here, including unsupported names that fall
            /// through to its default branch.
            /// </summary>
            public List<string> ListTags = new List<string>();

            /// <summary>
            /// These are nesting depths rather than flags, so
            /// &lt;b&gt;&lt;b&gt;x&lt;/b&gt;y&lt;/b&gt; keeps y bold. The first close takes
            /// BoldCount from 2 to 1, and IsBold stays true until the second close.
            /// </summary>
            public int BoldCount;
            public int ItalicCount;
            public int UnderlineCount;
            public int MarkCount;

            /// <summary>
            /// Pushes a tag onto the current stack of tags, also increments bold/italic/underline count
            /// </summary>
            public void PushTag(string sTag)
            {
                // A null tag skips the counters but is still appended to ListTags below.
                if (sTag != null)
                {
                    if (sTag.Equals("b", StringComparison.InvariantCultureIgnoreCase))
                        BoldCount++;
                    else if (sTag.Equals("i", StringComparison.InvariantCultureIgnoreCase))
                        ItalicCount++;
                    else if (sTag.Equals("u", StringComparison.InvariantCultureIgnoreCase))
                        UnderlineCount++;
                    else if (sTag.Equals("mark", StringComparison.InvariantCultureIgnoreCase))
                        MarkCount++;
                }

                ListTags.Add(sTag);
            }

            /// <summary>
            /// Pops a tag from the current stack of tags, also decrements bold/italic/underline count
            /// </summary>
            public void PopTag(string sTag)
            {
                // Counters never drop below zero, so a stray closing tag with no matching opening
                // one leaves the formatting unchanged.
                if (sTag != null)
                {
                    if (sTag.Equals("b", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (BoldCount > 0)
                            BoldCount--;
                    }
                    else if (sTag.Equals("i", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (ItalicCount > 0)
                            ItalicCount--;
                    }
                    else if (sTag.Equals("u", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (UnderlineCount > 0)
                            UnderlineCount--;
                    }
                    else if (sTag.Equals("mark", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (MarkCount > 0)
                            MarkCount--;
                    }
                    else if (sTag.Equals("li", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Closing </li> ends the current item. Text that arrives later without a
                        // new <li> then starts a fresh item in CurrentList (see
                        // AddTextToDocument).
                        CurrentListItem = null;
                    }
                    else if (sTag.Equals("ul", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("ol", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Closing a list only drops the innermost List from the stack. The list
                        // itself stays in the document.
                        if (Lists.Count > 0)
                            Lists.RemoveAt(Lists.Count - 1);
                    }
                    else if (sTag.Equals("table", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // After </table>, CurrentTableRow and CurrentTableCell return null, so
                        // following text goes to the document instead of into the table.
                        CurrentTable = null;
                    }
                }

                // The name stack pops only when the closing tag matches its top, compared
                // case-insensitively. A mismatched close leaves ListTags alone, while the counters
                // above have already been adjusted.
                if (ListTags.Count > 0 && ListTags[ListTags.Count - 1].Equals(sTag, StringComparison.InvariantCultureIgnoreCase))
                    ListTags.RemoveAt(ListTags.Count - 1);
            }

            /// <summary>
            /// Formatting stays on while at least one matching tag is open. UpdateRunFontSettings
            /// reads these four properties for each run it formats.
            /// </summary>
            public bool IsBold
            {
                get { return BoldCount > 0; }
            }

            public bool IsItalic
            {
                get { return ItalicCount > 0; }
            }

            public bool IsUnderline
            {
                get { return UnderlineCount > 0; }
            }

            public bool IsMark
            {
                get { return MarkCount > 0; }
            }

            /// <summary>
            /// The innermost open list, or null when no &lt;ul&gt; or &lt;ol&gt; is open.
            /// </summary>
            public List CurrentList
            {
                get { return Lists.Count > 0 ? Lists[Lists.Count - 1] : null; }
            }

            /// <summary>
            /// The item receiving paragraphs. AddListItemToDocument sets it, and so does text
            /// arriving in a list with no open item. It is cleared by &lt;/li&gt; and by every
            /// newly opened list.
            /// </summary>
            public ListItem CurrentListItem { get; set; }

            /// <summary>
            /// The most recently pushed tag name, or null when the stack is empty. LoadHTML
            /// compares closing tags and the open-&lt;a&gt; case against it.
            /// </summary>
            public string CurrentTag
            {
                get { return ListTags.Count > 0 ? ListTags[ListTags.Count - 1] : null; }
            }

            /// <summary>
            /// Only one table is tracked, so a table opened inside a cell replaces it until its own
            /// &lt;/table&gt; sets this to null.
            /// </summary>
            public Table CurrentTable { get; set; }

            public TableRow CurrentTableRow
            {
                get
                {
                    // AddTableRowToDocument always adds rows to the first row group, so the last
                    // row of RowGroups[0] is the row being filled. Returns null when there is no
                    // table or no row yet.
                    Table table = CurrentTable;
                    return
                        table != null &&
                        table.RowGroups.Count > 0 &&
                        table.RowGroups[0].Rows.Count > 0 ?
                            table.RowGroups[0].Rows[table.RowGroups[0].Rows.Count - 1] : null;
                }
            }

            /// <summary>
            /// The last cell of the current row, which is the cell a &lt;td&gt; most recently
            /// added. AddTextToDocument places text here when no list is active.
            /// </summary>
            public TableCell CurrentTableCell
            {
                get
                {
                    TableRow row = CurrentTableRow;
                    return
                        row != null && row.Cells.Count > 0 ?
                            row.Cells[row.Cells.Count - 1] : null;
                }
            }
        }

        /// <summary>
        /// Public list kind taken by ToggleListSelection. ListTypeToMarkerStyle maps Ordered to
        /// Decimal, Unordered to Disc, and None to TextMarkerStyle.None.
        /// </summary>
        public enum ListType
        {
            None = 0,
            Ordered,
            Unordered
        }

        //-----------------------------------------------------------------
        //                         PRIVATE PROPERTIES                         
        //-----------------------------------------------------------------

        /// <summary>
        /// Gets the Thickness for the list item margin
        /// </summary>
        private static Thickness ListItemMargin
        {
            // Left indent of 5 applied to the first paragraph of each list item. A new Thickness
            // is returned on each get, and FixListItemMargins compares against it by value.
            get { return new Thickness(5, 0, 0, 0); }
        }

        /// <summary>
        /// Gets the Style for the list
        /// </summary>
        private static Style ListStyle
        {
            get
            {
                // The resource is looked up by key on every access. The as-cast gives null when
                // the resource is missing or is not a Style, and assigning that null leaves the
                // list with no explicit style.
                return App.CurrentApp.TryFindResource("RichTextBoxList") as Style;
            }
        }

        /// <summary>
        /// Gets the table border color
        /// </summary>
        private static System.Windows.Media.Color TableBorderColor
        {
            // Shared border colour for the tables and cells LoadHTML creates; a new
            // SolidColorBrush is built from it at each use.
            get { return System.Windows.Media.Colors.DarkGray; }
        }

        //-----------------------------------------------------------------
        //                       ToHTML METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Returns the text formatted as html
        /// </summary>
        public static string ToHTML(this RichTextBox textBox)
        {
            Log.d(TAG, "ToHTML()");
            // The output is plain concatenation of per-block strings. Paragraphs end in \r\n and
            // carry no <p> tags, so line structure is kept as newlines rather than markup.
            StringBuilder builder = new StringBuilder();

            // Any exception during conversion is logged and makes the result null rather than
            // partial HTML, so callers must handle a null return.
            try
            {
                // build the html
                FlowDocument doc = textBox.Document;
                Block previousBlock = null;
                // A box whose Document is null produces an empty string after Trim.
                if (doc != null)
                {
                    foreach (Block block in doc.Blocks)
                    {
                        // ListToString output has no trailing \r\n, so an extra \r\n goes in front
                        // of whatever block follows a list. Nothing is added after a list that is
                        // the last block.
                        if (previousBlock != null && previousBlock is List)
                        {
                            // add an extra line break after a list, grr
                            builder.Append("\r\n");
                        }

                        // BlockToString returns null for unsupported block types such as Section.
                        // StringBuilder.Append(null) adds nothing, so those blocks are left out of
                        // the HTML.
                        builder.Append(BlockToString(block));

                        previousBlock = block;
                    }
                }

                // cleanup some empty tags
                builder.Replace("<u></u>", "");
                // Empty pairs appear when a formatted run has empty text. The order matters: an
                // empty bold italic run gives <i><b></b></i>, removing <b></b> leaves <i></i>, and
                // the next line removes that too.
                builder.Replace("<b></b>", "");
                builder.Replace("<i></i>", "");
            }
            catch (Exception err)
            {
                Log.e(TAG, "ToHTML() failed", err);
                builder = null;
            }

            // Trim removes the \r\n that ends every paragraph, so a document holding one paragraph
            // "hi" returns "hi".
            return builder == null ? null : builder.ToString().Trim();
        }

        /// <summary>
        /// Converts a block to a string
        /// </summary>
        static string BlockToString(Block block)
        {
            // Dispatches on the concrete Block type. Tables are always written with HTML tags
            // here, and unknown block types are logged and yield null.
            if (block == null)
            {
                Log.d(TAG, "BlockToString() failed, invalid block");
                return null;
            }

            string sResult = null;

            if (RichTextBoxExtensions.LogLoad) Log.d(TAG, "BlockToString() " + block?.ToString());

            if (block is List)
                sResult = ListToString(block as List);
            else if (block is Paragraph)
                sResult = ParagraphToString(block as Paragraph);
            else if (block is Table)
                sResult = TableToString(block as Table, true);
            else
                Log.e(TAG, "BlockToString() Unsupported block type: " + block.ToString());

            return sResult;
        }

        /// <summary>
        /// Converts an inline to a string
        /// </summary>
        static string InlineToString(Inline inline)
        {
            if (inline == null)
            {
                Log.d(TAG, "InlineToString() failed, invalid inline");
                return null;
            }

            string sResult = null;

            // Hyperlink is tested before Span because Hyperlink derives from Span. In the other
            // order, links would go through SpanToString and lose their href.
            if (inline is Hyperlink)
                sResult = HyperlinkToString(inline as Hyperlink);
            else if (inline is Run)
                sResult = RunToString(inline as Run);
            else if (inline is LineBreak)
                sResult = "\r\n";
            else if (inline is Span)
                sResult = SpanToString(inline as Span);
            else
                Log.e(TAG, "InlineToString() Unsupported inline type: " + inline.ToString());

            return sResult;
        }

        /// <summary>
        /// Converts a paragraph to a string
        /// </summary>
        static string ParagraphToString(Paragraph paragraph)
        {
            if (paragraph == null)
            {
                Log.d(TAG, "ParagraphToString() failed, invalid paragraph");
                return null;
            }

            // Each paragraph is its inline strings joined and followed by \r\n. On load, LoadHTML
            // splits on that newline again, so one paragraph maps back to one line.
            StringBuilder builder = new StringBuilder();
            foreach (Inline inline in paragraph.Inlines)
                builder.Append(InlineToString(inline));

            builder.Append("\r\n");
            return builder.ToString();
        }

        /// <summary>
        /// Converts a run to a string
        /// </summary>
        static string RunToString(Run run)
        {
            if (run == null)
            {
                Log.d(TAG, "RunToString() failed, invalid run");
                return null;
            }

            // Tags wrap from the inside out: bold innermost, then italic, underline and mark. A
            // bold, italic, underlined run "x" becomes <u><i><b>x</b></i></u>.
            string sResult = run.Text;
            
            // Only exactly Bold counts; other weights such as SemiBold or ExtraBold produce no
            // tag.
            if (run.FontWeight == FontWeights.Bold)
                sResult = "<b>" + sResult + "</b>";

            if (run.FontStyle == FontStyles.Italic)
                sResult = "<i>" + sResult + "</i>";

            // Underline is searched among the run's own decorations first. If it is not found
            // there, the run's direct parent Span is searched; decorations on elements further up
            // are not looked at.
            bool found = false;
            foreach (TextDecoration decoration in run.TextDecorations)
            {
                if (decoration.Location == TextDecorationLocation.Underline)
                {
                    found = true;
                    break;
                }
            }
            if (!found && run.Parent is Span)
            {
                foreach (TextDecoration decoration in (run.Parent as Span).TextDecorations)
                {
                    if (decoration.Location == TextDecorationLocation.Underline)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (found)
                sResult = "<u>" + sResult + "</u>";
            
            // Any background other than the Brushes.Transparent instance produces <mark>, unless
            // the run carries the search-highlight tag. The comparison is by reference, so it is
            // the shared Brushes.Transparent object that is excluded.
            if (run.Background != null && run.Background != Brushes.Transparent && !object.Equals(run.Tag, TAG_SEARCH_HIGHLIGHT))
                sResult = "<mark>" + sResult + "</mark>";

            return sResult;
        }

        /// <summary>
        /// Converts a hyperlink to a string
        /// </summary>
        static string HyperlinkToString(Hyperlink hyperlink)
        {
            if (hyperlink == null)
            {
                Log.d(TAG, "HyperlinkToString() failed, invalid run");
                return null;
            }

            string sHTML = null;

            string sDisplayText = null;
            string sURL = null;

            try
            {
                // The display text is taken from the first Run child, and the loop stops there. A
                // Span child is rendered through SpanToString instead, and the loop continues, so
                // a later child can replace that text.
                foreach (Inline inline in hyperlink.Inlines)
                {
                    if (inline is Run)
                    {
                        sDisplayText = (inline as Run).Text;
                        break;
                    }
                    else if (inline is Span)
                    {
                        sDisplayText = SpanToString(inline as Span);
                        if (sDisplayText != null)
                        {
                            // The length check of 7 covers the two tags (3 + 4 characters). For
                            // "<u>Home</u>" (11 characters), Substring(3, 4) gives "Home".
                            if (sDisplayText.StartsWith("<u>", StringComparison.InvariantCultureIgnoreCase) && sDisplayText.EndsWith("</u>", StringComparison.InvariantCultureIgnoreCase) && sDisplayText.Length >= 7)
                                sDisplayText = sDisplayText.Substring(3, sDisplayText.Length - 7);
                        }
                    }
                    else
                        Log.e(TAG, "HyperlinkToString() failed, unexpected inline type: " + inline?.ToString());
                }

                // NavigateUri takes priority. Tag is the fallback that AddHyperlinkToDocument
                // stores when the href did not parse as a Uri, so such links still save their raw
                // text.
                if (hyperlink.NavigateUri == null && hyperlink.Tag != null)
                    sURL = hyperlink.Tag.ToString();
                else if (hyperlink.NavigateUri != null)
                    sURL = hyperlink.NavigateUri.ToString();

                if (string.IsNullOrWhiteSpace(sURL))
                    sURL = "";
                if (string.IsNullOrWhiteSpace(sDisplayText))
                    sDisplayText = "";

                // The URL is written inside a double-quoted href attribute, so a quote in it would
                // end the attribute early; quotes are removed first.
                sURL = sURL.Replace("\"", "");

                sHTML = "<a href=\"" + sURL + "\">" + sDisplayText + "</a>";
            }
            catch (Exception err)
            {
                // On an exception sHTML stays null, and the link contributes nothing to the
                // paragraph's output.
                Log.e(TAG, "HyperlinkToString()", err);
            }

            return sHTML;
        }

        /// <summary>
        /// Converts a list to a string
        /// </summary>
        static string ListToString(List list)
        {
            if (list == null)
            {
                Log.d(TAG, "ListToString() failed, invalid list");
                return null;
            }

            StringBuilder builder = new StringBuilder();

            // Decimal maps to <ol> and Disc to <ul>; any other marker style is logged and written
            // as <ul>. The closing switch below mirrors this one so the opening and closing tags
            // pair up.
            switch (list.MarkerStyle)
            {
                case TextMarkerStyle.Decimal:
                    {
                        builder.Append("<ol>");
                        break;
                    }

                case TextMarkerStyle.Disc:
                    {
                        builder.Append("<ul>");
                        break;
                    }

                default :
                    {
                        builder.Append("<ul>");

                        Log.e(TAG, "ListToString() Unexpected MarkerStyle: " + list.MarkerStyle.ToString());
                        break;
                    }
            }
            
            // Each block of each item becomes its own <li>, so an item holding two paragraphs
            // comes back as two items after LoadHTML. A nested List block is emitted whole inside
            // one <li>.
            foreach (ListItem item in list.ListItems)
            {
                foreach (Block block in item.Blocks)
                {
                    string sItem = BlockToString(block);
                    // Trim removes the paragraph's trailing \r\n. A null result from an
                    // unsupported block is skipped, so no empty <li> is written for it.
                    if (sItem != null)
                    {
                        sItem = sItem.Trim();
                        builder.Append("<li>" + sItem + "</li>");
                    }
                }
            }

            switch (list.MarkerStyle)
            {
                case TextMarkerStyle.Decimal:
                    {
                        builder.Append("</ol>");
                        break;
                    }

                case TextMarkerStyle.Disc:
                    {
                        builder.Append("</ul>");
                        break;
                    }

                default :
                    {
                        builder.Append("</ul>");
                        break;
                    }
            }
            
            return builder.ToString();
        }

        /// <summary>
        /// Converts a span to a string
        /// </summary>
        static string SpanToString(Span span)
        {
            if (span == null)
            {
                Log.d(TAG, "SpanToString() failed, invalid run");
                return null;
            }

            // Joins its children's strings, recursing through nested Spans and Hyperlinks via
            // InlineToString. The Span's own bold and italic settings are not emitted; only those
            // on its Runs are, plus underline, which RunToString reads from the direct parent.
            string sResult = "";
            foreach (Inline inline in span.Inlines)
                sResult += InlineToString(inline);

            return sResult;
        }

        /// <summary>
        /// Converts a table to a string
        /// </summary>
        static string TableToString(Table table, bool bUseHTML)
        {
            if (table == null)
            {
                Log.d(TAG, "TableToString() failed, invalid paragraph");
                return null;
            }

            // With bUseHTML false, cells are separated by tabs and rows start on a new line.
            // Within this class it is only called with true, from BlockToString.
            StringBuilder builder = new StringBuilder();
            if (bUseHTML)
                builder.Append("<table>");

            foreach (TableRowGroup rowGroup in table.RowGroups)
            {
                foreach (TableRow row in rowGroup.Rows)
                {
                    if (bUseHTML)
                        builder.Append("<tr>");
                    else if (builder.Length > 0)
                        builder.Append("\r\n");

                    foreach (TableCell cell in row.Cells)
                    {
                        if (bUseHTML)
                            builder.Append("<td>");

                        foreach (Block block in cell.Blocks)
                        {
                            string sBlock = BlockToString(block);

                            // Each cell block loses its trailing \r\n, so paragraphs inside a cell
                            // run together: paragraphs "a" and "b" give <td>ab</td>.
                            if (!string.IsNullOrEmpty(sBlock))
                            {
                                if (sBlock.EndsWith("\r\n"))
                                    sBlock = sBlock.Substring(0, sBlock.Length - 2);

                                builder.Append(sBlock);
                            }
                        }

                        if (bUseHTML)
                            builder.Append("</td>");
                        else
                            builder.Append("\t");
                    }

                    builder.Append("</tr>");
                }
            }

            if (bUseHTML)
                builder.Append("</table>");

            return builder.ToString();
        }

        //-----------------------------------------------------------------
        //                       LoadHTML METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Loads a subset of html tags using a very simple parser (does not support the full html specification)
        /// </summary>
        public static bool LoadHTML(this RichTextBox textBox, string sHTML)
        {
            // Empty or whitespace-only input replaces the document with an empty FlowDocument and
            // still reports success.
            if (string.IsNullOrWhiteSpace(sHTML))
            {
                textBox.Document = new FlowDocument();
                return true;
            }

            // No xml in the html so just do a quick load
            if (!HtmlHelper.IsHTML(sHTML))
            {
                // Plain-text path, taken when HtmlHelper.IsHTML returns false. No tags are
                // interpreted: each line becomes its own paragraph, and GetInlines turns link-like
                // text into hyperlinks.
                Log.d(TAG, "LoadHTML() No html detected, using quick loading logic");

                FlowDocument document = new FlowDocument();
                bool bRemovePotentialExtraBlankLines = false;

                // Double check no extra blank lines at the end of the document
                int nBlankLines = 0;
                // Lines are split on \n only. The Trim below also removes the trailing \r that
                // CRLF input leaves on each line.
                List<string> arTextLines = sHTML.ToList("\n");
                foreach (string sLine in arTextLines)
                {
                    if (string.IsNullOrWhiteSpace(sLine))
                        nBlankLines++;
                }

                // Blank lines are dropped only when there are more than 1000 of them and they are
                // over 80% of all lines. For example, 1200 blank lines out of 1400 (about 86%) are
                // dropped, while 1200 out of 2000 (60%) are all kept.
                if (nBlankLines > 1000 && nBlankLines > arTextLines.Count * 0.8)
                    bRemovePotentialExtraBlankLines = true;

                List<Block> blocks = new List<Block>();
                foreach (string sLine in arTextLines)
                {         
                    if (!bRemovePotentialExtraBlankLines || !string.IsNullOrWhiteSpace(sLine))
                    {
                        // Every kept line becomes a paragraph, blank ones included, so blank lines
                        // come back as empty paragraphs. Trim also strips leading indentation.
                        List<Inline> inlines = GetInlines(sLine.Trim());
                        Paragraph paragraph = new Paragraph();
                        paragraph.Inlines.AddRange(inlines);
                        blocks.Add(paragraph);
                    }
                }

                document.Blocks.AddRange(blocks);
                textBox.Document = document;
                return true;
            }
            
            Log.d(TAG, "LoadHTML() START");

            int iLength = 0;
            // Scanner state. sTag is null outside a tag and collects the tag name inside one,
            // sText gathers the text between tags, and sParameters collects attribute text after
            // the first space in a tag. bInAttribute flips on quote characters so that '/' and '>'
            // inside quoted values do not end the tag.
            string sTag = null;
            string sText = "";
            string sParameters = null;
            bool bInTag = false;
            bool bClosingTag = false;
            bool bInParameters = false;
            bool bLastCharWasSpace = false;
            bool bInAttribute = false;

            // The builder holds open-tag state and formatting counters for the whole scan. Each
            // text piece gets whatever formatting is open at the moment it is flushed.
            HtmlTagBuilder builder = new HtmlTagBuilder();
            builder.Document = new FlowDocument();

            // reset the formatting
            sHTML = sHTML.Replace("<u></u>", "");
            sHTML = sHTML.Replace("<b></b>", "");
            sHTML = sHTML.Replace("<i></i>", "");
            // Back-to-back closing and opening pairs are removed, so adjacent formatted runs
            // merge: <b>a</b><b>b</b> becomes <b>ab</b>.
            sHTML = sHTML.Replace("</u><u>", "");
            sHTML = sHTML.Replace("</b><b>", "");
            sHTML = sHTML.Replace("</i><i>", "");

            // FixFormattedTextIfHTML may strip every <b> and </b> when there are 100 or more bold
            // tags.
            sHTML = FixFormattedTextIfHTML(sHTML);

            iLength = sHTML.Length;
            bool bAddNewLineBeforeText = false;
            // Single pass over the characters. The first block (sTag != null) handles characters
            // inside a tag. The chain after it decides what to do with '<', '>', newlines and
            // ordinary text, and a '>' can be handled by both in the same iteration.
            for (int i=0; i<iLength; i++)
            {
                char c = sHTML[i];

                if (sTag != null)
                {
                    // A '/' anywhere in the tag outside quotes marks it as closing, and the name
                    // keeps collecting the characters after it, so </b> yields sTag "b" with
                    // bClosingTag set.
                    if (c == '/' && !bInAttribute)
                        bClosingTag = true;
                    else if (c == '>' && !bInAttribute)
                    {
                        if (bClosingTag)
                        {
                            // A closing tag is acted on only when it matches the innermost open
                            // tag. Otherwise sTag becomes empty and the chain below just leaves
                            // tag mode, so the mismatched close is ignored.
                            if (sTag.Equals(builder.CurrentTag, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // close the previous tag
                                if (!string.IsNullOrWhiteSpace(sText) && AddTagToDocument(builder, sTag, sText, sParameters))
                                    builder.PopTag(sTag);

                                builder.PopTag(sTag);

                                sTag = null;
                                sText = "";
                                sParameters = null;
                                bClosingTag = false;
                            }
                            else
                                sTag = "";

                        }
                        else if (sTag.Length > 0)
                        {
                            // An opening tag is registered as soon as its '>' arrives.
                            // AddTagToDocument pushes it and creates any list, item, table, row or
                            // cell it stands for, while text after it is collected separately and
                            // flushed at the next '<'.
                            if (bInTag && AddTagToDocument(builder, sTag, null, null))
                                sText = "";
                        }

                        bLastCharWasSpace = false;
                    }
                    else if (c == ' ' && bInTag != false)
                    {
                        // The first space inside a tag switches to attribute collection, and later
                        // spaces are kept as single separators. For <a href='x'>, sTag stays "a"
                        // and sParameters becomes "href='x'".
                        if (sParameters == null)
                            sParameters = "";
                        else
                            sParameters = sParameters + " ";

                        bLastCharWasSpace = true;
                    }
                    else if (sParameters != null && bLastCharWasSpace != false)
                    {
                        sParameters = sParameters + c.ToString();

                        // Either kind of quote flips bInAttribute, so a '>' or '/' inside a quoted
                        // href does not end the tag.
                        if (c == '"' || c == '\'')
                            bInAttribute = !bInAttribute;
                    }
                    else if (bInTag)
                        sTag = sTag + c.ToString();
                }

                // A '<' seen while already inside a tag is kept as literal text. A '>' outside any
                // tag is literal too, so "a > b" passes through unchanged.
                if (c == '<' && bInTag != false)
                    sText = sText + c.ToString();
                else if (c == '>' && !bInTag)
                    sText = sText + c.ToString();
                else if (c == '<')
                {
                    // Reaching '<' flushes the text collected since the last tag. Inside an open
                    // <a>, the text goes through AddTagToDocument, which builds a hyperlink from
                    // the href still held in sParameters; otherwise it becomes runs with the
                    // current formatting.
                    if (!string.IsNullOrEmpty(sText))
                    {
                        // bAddNewLineBeforeText is set after each newline. Prefixing \r\n tells
                        // AddTextToDocument to start a new paragraph instead of appending to the
                        // last one.
                        if (bAddNewLineBeforeText)
                        {
                            sText = "\r\n" + sText;
                            bAddNewLineBeforeText = false;
                        }

                        if (string.Equals(builder.CurrentTag, "a", StringComparison.InvariantCultureIgnoreCase))
                            AddTagToDocument(builder, builder.CurrentTag, sText, sParameters);
                        else
                            AddTextToDocument(builder, sText);

                        sText = "";
                    }

                    // Entering a tag resets the per-tag state; from the next character on, the
                    // in-tag block collects the name into sTag instead of sText.
                    sTag = "";
                    sParameters = null;
                    bClosingTag = false;
                    bInTag = true;
                    bLastCharWasSpace = false;
                }
                else if (c == '>')
                {
                    // After a newline, any following tag except a list tag keeps the break by
                    // seeding sText with \r\n. For <ol>, <ul> and <li>, the else branch below
                    // clears the flag without adding anything, so newlines between list tags
                    // create no empty paragraphs.
                    if (sTag != null && !sTag.Equals("ol", StringComparison.InvariantCultureIgnoreCase) && !sTag.Equals("ul", StringComparison.InvariantCultureIgnoreCase) && !sTag.Equals("li", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (bAddNewLineBeforeText)
                        {
                            sText = "\r\n" + sText;
                            bAddNewLineBeforeText = false;
                        }
                    }

                    // Unsupported tags are written back as literal text carrying the current
                    // formatting. Attributes went to sParameters, so <span class='x'> is written
                    // as the text "<span>".
                    if (sTag != null && sTag.Length > 0 && !IsTagSupported(sTag))
                    {        
                        AddTextToDocument(builder, "<" + sTag + ">");

                        bInTag = false;
                        bClosingTag = false;
                        sTag = null;
                    }
                    else
                    {
                        bInTag = false;
                        bClosingTag = false;
                        bAddNewLineBeforeText = false;
                    }

                    bLastCharWasSpace = false;
                }
                else if (c == '\n')
                {
                    // A newline ends the line: a trailing \r from CRLF input is dropped, pending
                    // text is flushed, and the next text will start a new paragraph. A tag still
                    // open at this point is abandoned; sTag is cleared and a '<' is put in front
                    // of the pending text.
                    if (sText.EndsWith("\r"))
                        sText = sText.Substring(0, sText.Length - 1);

                    if (bInTag)
                        sText = "<" + sText;

                    if (bAddNewLineBeforeText)
                    {
                        sText = "\r\n" + sText;
                        bAddNewLineBeforeText = false;
                    }

                    if (sText.Length > 0)
                        AddTextToDocument(builder, sText);

                    sText = "";
                    bAddNewLineBeforeText = true;
                    sTag = null;
                    bInTag = false;
                    bClosingTag = false;
                }
                else if (!bInTag)
                    sText = sText + c.ToString();              
            }

            // A '<' that was never closed by the end of input is restored the same way as at a
            // newline.
            if (bInTag)
                sText = "<" + sText;

            // Whitespace-only trailing text is dropped, so trailing spaces or a final newline add
            // no empty paragraph.
            if (!string.IsNullOrWhiteSpace(sText))
            {
                if (bAddNewLineBeforeText)
                {
                    sText = "\r\n" + sText;
                    bAddNewLineBeforeText = false;
                }

                AddTextToDocument(builder, sText);
                sText = "";
            }
            
            // The finished document replaces the box's document in one assignment, after the whole
            // scan.
            textBox.Document = builder.Document;

            // This path always returns true; problems inside the Add* helpers are logged rather
            // than reported.
            bool bResult = true;

            Log.d(TAG, "LoadHTML() END");

            return bResult;
        }

        /// <summary>
        /// Appends the tag/text/parameters to the builder
        /// </summary>
        static bool AddTagToDocument(HtmlTagBuilder builder, string sTag, string sText, string sParameters)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddTagToDocument() failed, invalid builder");
                return false;
            }
            if (string.IsNullOrWhiteSpace(sTag))
            {
                Log.e(TAG, "AddTagToDocument() failed, invalid tag");
                return false;
            }

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddTagToDocument(" + sTag + ")");

            bool bResult = true;

            // The tag is pushed before any branch runs, so every call grows ListTags. Callers
            // balance it with PopTag, and LoadHTML pops once more when pending text was added at a
            // closing tag.
            builder.PushTag(sTag);

            if (sTag.Equals("ol", StringComparison.InvariantCultureIgnoreCase))
            {
                AddOrderedListToDocument(builder);

                // Text passed along with a list tag is logged and then added anyway. With the new
                // list current and no open item, AddTextToDocument makes it the list's first item.
                if (!string.IsNullOrEmpty(sText))
                {
                    Log.e(TAG, "AddTagToDocument() Unexpected text in <ol> tag: " + sText);
                    AddTextToDocument(builder, sText);
                }
            }
            else if (sTag.Equals("ul", StringComparison.InvariantCultureIgnoreCase))
            {
                AddUnorderedListToDocument(builder);

                if (!string.IsNullOrEmpty(sText))
                {
                    Log.e(TAG, "AddTagToDocument() Unexpected text in <ul> tag: " + sText);
                    AddTextToDocument(builder, sText);
                }
            }
            else if (sTag.Equals("li", StringComparison.InvariantCultureIgnoreCase))
            {
                AddListItemToDocument(builder);
            }
            else if (sTag.Equals("b", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("i", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("u", StringComparison.InvariantCultureIgnoreCase))
            {
                // handled explicitly in PushTag
            }
            else if (sTag.Equals("a", StringComparison.InvariantCultureIgnoreCase))
            {
                // An <a> produces a link only when it has text and an href attribute, and the tag
                // is popped at once so the link never wraps later text. With no text it returns
                // false, and LoadHTML then skips the work tied to a successful add.
                if (!string.IsNullOrWhiteSpace(sText))
                {
                    Dictionary<string, string> parameters = ParametersToDictionary(sParameters);
                    // ParametersToDictionary lower-cases keys, so HREF and Href are found as
                    // "href".
                    if (parameters != null && parameters.ContainsKey("href"))
                    {
                        string sURL = parameters["href"];
                        AddHyperlinkToDocument(builder, sURL, sText);
                    }
                    builder.PopTag(builder.CurrentTag);
                }
                else
                {
                    bResult = false;
                }
            }
            else if (sTag.Equals("table", StringComparison.InvariantCultureIgnoreCase))
            {
                AddTableToDocument(builder);
            }
            else if (sTag.Equals("th", StringComparison.InvariantCultureIgnoreCase))
            {
                // A <th> adds a new bold row rather than a cell. Cells added to that row by later
                // <td> tags inherit its FontWeight.
                AddTableRowToDocument(builder, true);
            }
            else if (sTag.Equals("tr", StringComparison.InvariantCultureIgnoreCase))
            {
                AddTableRowToDocument(builder, false);
            }
            else if (sTag.Equals("td", StringComparison.InvariantCultureIgnoreCase))
            {
                AddTableColumnToDocument(builder);
            }
            else
            {
                // Any other tag, including mark (whose counter PushTag already raised) and
                // unsupported names, only adds the given text with the current formatting.
                if (!string.IsNullOrEmpty(sText))
                    AddTextToDocument(builder, sText);
            }

            return bResult;
        }

        /// <summary>
        /// Creates a run with the specified text
        /// </summary>
        static Run CreateTextRun(HtmlTagBuilder builder, string sText, bool bStripLastCRLF)
        {
            // At most one line ending is stripped, trying \r\n, then \n, then \r: "abc\r\n"
            // becomes "abc", and "abc\n\n" becomes "abc\n".
            if (bStripLastCRLF && sText.EndsWith("\r\n"))
                sText = sText.Substring(0, sText.Length - 2);
            else if (bStripLastCRLF && sText.EndsWith("\n"))
                sText = sText.Substring(0, sText.Length - 1);
            else if (bStripLastCRLF && sText.EndsWith("\r"))
                sText = sText.Substring(0, sText.Length - 1);

            Run run = new Run(sText);
            if (builder != null)
                UpdateRunFontSettings(builder, run);

            return run;
        }

        /// <summary>
        /// Updates the run bold/italic/underline/background settings based on the builder
        /// </summary>
        static void UpdateRunFontSettings(HtmlTagBuilder builder, Run run)
        {
            // This only switches formatting on. Properties the builder reports as off are left at
            // whatever the run already has.
            if (builder != null && run != null)
            {
                if (builder.IsBold)
                    run.FontWeight = FontWeights.Bold;
                if (builder.IsItalic)
                    run.FontStyle = FontStyles.Italic;
                if (builder.IsUnderline)
                    run.TextDecorations.Add(TextDecorations.Underline);
                // Mark is shown as a yellow background; RunToString writes any such background
                // back out as <mark>.
                if (builder.IsMark)
                    run.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Adds text and current formatting to the document
        /// </summary>
        static void AddTextToDocument(HtmlTagBuilder builder, string sText)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddTextToDocument() failed, invalid builder");
                return;
            }
            // Empty text is logged and ignored, so no empty paragraph is created for it.
            if (string.IsNullOrEmpty(sText))
            {
                Log.e(TAG, "AddTextToDocument() failed, invalid text");
                return;
            }

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddTextToDocument(" + sText + ")");

            bool bAddNewLineToStart = false;
            // A leading \r\n is how LoadHTML signals a new line. It is removed from the text and
            // only matters in the top-level case at the end, where it forces a new paragraph.
            if (sText.StartsWith("\r\n"))
            {
                bAddNewLineToStart = true;
                sText = sText.Substring(2, sText.Length - 2);
            }
            
            // convert the text to a set of runs/hyperlinks, this code checks for hyperlinks
            List<Inline> runs = GetInlines(sText);

            // apply the current formatting
            foreach (Inline inline in runs)
            {
                // Only Run inlines get the open formatting; other inlines, such as hyperlinks from
                // link detection, keep their own look.
                if (inline is Run)
                {
                    Run run = inline as Run;
                    UpdateRunFontSettings(builder, run);
                }
            }
            
            // The paragraph is built up front for the first three placements; the top-level case
            // may instead append the runs to the previous paragraph and not use it.
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.AddRange(runs);

            // Placement order: open list item first, then the innermost list (which starts a new
            // item), then the current table cell, then the document. An open list therefore wins
            // over an enclosing table.
            if (builder.CurrentListItem != null)
            {
                // Only the item's first paragraph gets ListItemMargin, the same block
                // FixListItemMargins adjusts.
                if (builder.CurrentListItem.Blocks.Count == 0)
                    paragraph.Margin = ListItemMargin;

                builder.CurrentListItem.Blocks.Add(paragraph);

                // Bold or italic is also set on the ListItem itself, so child paragraphs added to
                // it later inherit that weight or style.
                if (builder.IsBold)
                    builder.CurrentListItem.FontWeight = FontWeights.Bold;
                if (builder.IsItalic)
                    builder.CurrentListItem.FontStyle = FontStyles.Italic;
            }
            else if (builder.CurrentList != null)
            {
                // Text inside a list but outside any <li> opens a new item and makes it current.
                // Following text joins that item until </li> or a new list clears it.
                ListItem item = new ListItem();
                item.Blocks.Add(paragraph);
                builder.CurrentList.ListItems.Add(item);

                builder.CurrentListItem = item;
            }
            else if (builder.CurrentTableCell != null)
            {
                builder.CurrentTableCell.Blocks.Add(paragraph);
            }
            else
            {
                // Without a leading line break the runs join the last paragraph, so "<b>a</b>b" on
                // one line stays one paragraph. A leading \r\n, an empty document, or a last block
                // that is a list or table starts a new paragraph instead.
                if (builder.Document.Blocks.LastBlock is Paragraph && !bAddNewLineToStart)
                    (builder.Document.Blocks.LastBlock as Paragraph).Inlines.AddRange(runs);
                else
                    builder.Document.Blocks.Add(paragraph);
            }
        }

        /// <summary>
        /// Adds an ordered list (numbered list)
        /// </summary>
        static void AddOrderedListToDocument(HtmlTagBuilder builder)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddOrderedListToDocument() failed, invalid builder");
                return;
            }

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddOrderedListToDocument()");

            // Lists are always added at the document's top level, even when opened inside an <li>.
            // The builder's stack only tracks which list receives new items.
            List list = new List();
            list.MarkerStyle = TextMarkerStyle.Decimal;
            list.Style = ListStyle;
            builder.Lists.Add(list);

            // Clearing the current item makes the next text or <li> start an item in this list
            // rather than continue an item of an outer list.
            builder.CurrentListItem = null;
            builder.Document.Blocks.Add(list);
        }

        /// <summary>
        /// Adds an unordered list
        /// </summary>
        static void AddUnorderedListToDocument(HtmlTagBuilder builder)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddUnorderedListToDocument() failed, invalid builder");
                return;
            }

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddUnorderedListToDocument()");

            // Identical to AddOrderedListToDocument apart from the Disc marker, which ListToString
            // maps back to <ul>.
            List list = new List();
            list.MarkerStyle = TextMarkerStyle.Disc;
            list.Style = ListStyle;
            builder.Lists.Add(list);

            builder.CurrentListItem = null;
            builder.Document.Blocks.Add(list);
        }

        /// <summary>
        /// Adds an html table
        /// </summary>
        static void AddTableToDocument(HtmlTagBuilder builder)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddTableToDocument() failed, invalid builder");
                return;
            }

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddTableToDocument()");

            // Tables are added at the top level with a border of thickness 1 and no cell spacing,
            // so adjacent cell borders touch. The builder sends rows and cells to this table until
            // </table>.
            Table table = new Table();
            table.BorderBrush = new SolidColorBrush(RichTextBoxExtensions.TableBorderColor);
            table.BorderThickness = new Thickness(1);
            table.CellSpacing = 0;

            builder.Document.Blocks.Add(table);
            builder.CurrentTable = table;
        }

        /// <summary>
        /// Adds a row to a table
        /// </summary>
        static void AddTableRowToDocument(HtmlTagBuilder builder, bool bHeader)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddTableRowToDocument() failed, invalid builder");
                return;
            }

            // A <tr> or <th> outside any table is logged and ignored.
            if (builder.CurrentTable == null)
            {
                Log.e(TAG, "AddTableRowToDocument() failed, invalid CurrentTable");
                return;
            }

            Table table = builder.CurrentTable;
            TableRow tableRow = null;

            // All rows go into a single row group created with the first row; CurrentTableRow
            // relies on this when it reads RowGroups[0].
            if (table.RowGroups.Count == 0)
                table.RowGroups.Add(new TableRowGroup());

            TableRowGroup rowGroup = table.RowGroups[0];
            tableRow = new TableRow();
            rowGroup.Rows.Add(tableRow);

            if (bHeader)
                tableRow.FontWeight = FontWeights.Bold;
        }

        /// <summary>
        /// Adds a column to a table
        /// </summary>
        static void AddTableColumnToDocument(HtmlTagBuilder builder)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddTableColumnToDocument() failed, invalid builder");
                return;
            }

            if (builder.CurrentTable == null)
            {
                Log.e(TAG, "AddTableColumnToDocument() failed, invalid CurrentTable");
                return;
            }

            Table table = builder.CurrentTable;
            // A <td> before any row is logged and dropped. Text after it then finds no current
            // cell and is added to the document after the table.
            if (table.RowGroups.Count == 0 || table.RowGroups[0].Rows.Count == 0)
            {
                Log.e(TAG, "AddTableColumnToDocument() failed, no rows in CurrentTable");
                return;
            }

            TableRow tableRow = builder.CurrentTableRow;
            if (tableRow == null)
            {
                Log.e(TAG, "AddTableColumnToDocument() failed, invalid CurrentTableRow");
                return;
            }

            // Each cell gets its own border on top of the table border.
            TableCell cell = new TableCell();
            cell.BorderBrush = new SolidColorBrush(RichTextBoxExtensions.TableBorderColor);
            cell.BorderThickness = new Thickness(1);
            tableRow.Cells.Add(cell);
        }

        /// <summary>
        /// Adds a list item to the current list, if there is no current list an ordered list is added
        /// </summary>
        static void AddListItemToDocument(HtmlTagBuilder builder)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddListItemToDocument() failed, invalid builder");
                return;
            }

            // An <li> with no open list gets an ordered list created for it. That list stays on
            // the stack until a </ol> or </ul> pops it.
            if (builder.CurrentList == null)
            {
                Log.d(TAG, "AddListItemToDocument() failed, invalid CurrentList");
                AddOrderedListToDocument(builder);
            }

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddListItemToDocument()");

            // The item stays empty until text arrives, and AddTextToDocument then gives its first
            // paragraph ListItemMargin.
            ListItem item = new ListItem();
            builder.CurrentList.ListItems.Add(item);
            builder.CurrentListItem = item;
        }

        /// <summary>
        /// Adds a hyperlink to the document. If no valid url then the display text is added as text.
        /// </summary>
        static void AddHyperlinkToDocument(HtmlTagBuilder builder, string sURL, string sDisplayText)
        {
            if (builder == null)
            {
                Log.e(TAG, "AddHyperlinkToDocument() failed, invalid builder");
                return;
            }
            // With a blank URL or blank display text the method returns without adding anything.
            if (string.IsNullOrWhiteSpace(sURL))
                return;
            if (string.IsNullOrWhiteSpace(sDisplayText))
                return;

            if (RichTextBoxExtensions.LogLoad)
                Log.d(TAG, "AddHyperlinkToDocument(" + sURL + ") [" + sDisplayText + "]");

            // Remove leading spaces, etc. before block level links
            string sLeadingText = "";
            // Leading whitespace and line breaks are moved out of the link as plain text. For
            // "\r\nHome", the "\r\n" starts a new empty paragraph through AddTextToDocument, and
            // "Home" is then linked inside that paragraph.
            while (sDisplayText.StartsWith("\r") || sDisplayText.StartsWith("\n") || sDisplayText.StartsWith("\t") || sDisplayText.StartsWith(" "))
            {
                sLeadingText = sLeadingText + sDisplayText.Substring(0, 1);
                sDisplayText = sDisplayText.Substring(1);
            }
            if (sLeadingText.Length > 0)
                RichTextBoxExtensions.AddTextToDocument(builder, sLeadingText);

            Run run = new Run() { Text = sDisplayText };

            Hyperlink hyperlink = new Hyperlink(run);
            try
            {
                // new Uri(string) accepts only absolute URIs, so relative or malformed hrefs throw
                // UriFormatException. The raw string is then kept in Tag, where HyperlinkToString
                // reads it back when saving.
                hyperlink.NavigateUri = new Uri(sURL);
            }
            catch (UriFormatException)
            {
                Log.d(TAG, "AddHyperlinkToDocument() url invalid: " + sURL);
                hyperlink.Tag = sURL;
            }
            // Each link is wired to the static Link_RequestNavigate, which opens the target
            // itself.
            hyperlink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(Link_RequestNavigate);

            // Placement checks the open list item, then the innermost list, then the last
            // top-level paragraph; table cells are not looked at here.
            if (builder.CurrentListItem != null)
            {
                Paragraph paragraph = new Paragraph(hyperlink);

                if (builder.CurrentListItem.Blocks.Count == 0)
                    paragraph.Margin = ListItemMargin;

                builder.CurrentListItem.Blocks.Add(paragraph);
            }
            else if (builder.CurrentList != null)
            {
                ListItem item = new ListItem();
                item.Blocks.Add(new Paragraph(hyperlink));
                builder.CurrentList.ListItems.Add(item);

                builder.CurrentListItem = item;
            }
            else if (builder.Document.Blocks.Count > 0 && (builder.Document.Blocks.LastBlock is Paragraph))
            {
                (builder.Document.Blocks.LastBlock as Paragraph).Inlines.Add(hyperlink);
            }
            else
            {
                builder.Document.Blocks.Add(new Paragraph(hyperlink));
            }
        }

        /// <summary>
        /// Click event handler for mailto or link
        /// </summary>
        static void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Log.d(TAG, "Link_RequestNavigate()");

            string sURL = e.Uri.ToString();
            // Mailto links pass the text after the 7-character "mailto:" prefix to the email
            // helper, so "mailto:x" hands over "x". Every other URI goes to
            // Utility.LaunchBrowserURL.
            if (sURL.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
            {
                Helpers.Email.LaunchEmail(sURL.Substring(7), null, null);
            }
            else
            {
                Utility.LaunchBrowserURL(e.Uri.ToString());
            }

            // Marking the event handled stops further routing once the target has been launched
            // here.
            e.Handled = true;
        }

        /// <summary>
        /// Converts a parameters string to a parameter dictionary
        /// </summary>
        static Dictionary<string, string> ParametersToDictionary(string sParameters)
        {
            // Blank input gives null rather than an empty dictionary; AddTagToDocument checks for
            // null before looking up a key.
            if (string.IsNullOrWhiteSpace(sParameters))
                return null;

            Dictionary<string, string> results = new Dictionary<string, string>();

            // While sKey is null the parser is waiting for a name; while sValue is null it is
            // reading the name; an empty sValue means it has just passed '='. The first quote
            // after '=' picks the delimiter, and the next matching quote closes the value, so
            // href="a b" yields href → "a b".
            char cDelim = '"';
            string sKey = null;
            string sValue = null;

            sParameters = sParameters.Trim();
            foreach (char c in sParameters)
            {
                // The first '=' after a name starts its value; unquoted values are not closed by a
                // space.
                if (c == '=' && sValue == null)
                {
                    sValue = "";
                }
                else if (sKey == null)
                {
                    sKey = c.ToString();
                }
                else if (sValue == null)
                {
                    sKey = sKey + c.ToString();
                }
                else if (sValue.Length == 0 && c == '\'')
                {
                    cDelim = '\'';
                }
                else if (sValue.Length == 0 && c == '"')
                {
                    cDelim = '"';
                }
                else if (sValue.Length > 0 && c == cDelim)
                {
                    // Keys are lower-cased before storing, and a repeated attribute overwrites the
                    // earlier value.
                    results[sKey.ToLower()] = sValue;
                    sKey = null;
                    sValue = null;
                }
                else
                {
                    sValue = sValue + c.ToString();
                }
            }

            // A value whose closing quote never arrives is not added to the result.
            return results;
        }

        /// <summary>
        /// Converts text to a set of inlines, building hyperlinks when the text may contain links
        /// </summary>
        static List<Inline> GetInlines(string sText)
        {
            if (sText == null)
                return null;

            // Link detection runs only when the text contains "http" or "www" (ignoring case) or
            // an "@". Otherwise the text becomes a single plain Run, and
            // TextBlockExtensions.BuildInlinesForLinks is skipped.
            if (sText.IndexOf("http", StringComparison.InvariantCultureIgnoreCase) < 0 && sText.IndexOf("www", StringComparison.InvariantCultureIgnoreCase) < 0 && sText.IndexOf("@") < 0)
            {
                List<Inline> inlines = new List<Inline>();
                Run run = new Run(sText);
                inlines.Add(run);
                return inlines;
            }

            return TextBlockExtensions.BuildInlinesForLinks(sText, true, true, false, null, null);
        }

        /// <summary>
        /// Returns true if both inlines share the same weight, style and decorations
        /// </summary>
        static bool IsStyleEquals(Inline inline1, Inline inline2)
        {
            // Null on either side counts as different. Only weight, style and decorations are
            // compared; colour, background and size are ignored.
            if (inline1 == null || inline2 == null)
                return false;
            if (inline1.FontWeight != inline2.FontWeight)
                return false;
            if (inline1.FontStyle != inline2.FontStyle)
                return false;
            if (!IsTextDecorationsEqual(inline1.TextDecorations, inline2.TextDecorations))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true if both decoration collections hold the same decorations
        /// </summary>
        static bool IsTextDecorationsEqual(TextDecorationCollection decorations1, TextDecorationCollection decorations2)
        {
            if (decorations1 == null && decorations2 == null)
                return true;
            if (decorations1 == null || decorations2 == null)
                return false;
            // The counts must match, and each decoration in the first collection must be found in
            // the second, so order does not matter.
            if (decorations1.Count != decorations2.Count)
                return false;

            foreach (TextDecoration decoration in decorations1)
            {
                if (!decorations2.Contains(decoration))
                    return false;
            }

            return true;
        }
        
        //-----------------------------------------------------------------
        //                       AddURL METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Adds a URL at the current selection
        /// </summary>
        public static void AddURL(this RichTextBox richTextBox, string sURL, string sDisplayText)
        {
            if (string.IsNullOrWhiteSpace(sURL))
            {
                Log.e(TAG, "AddURL() failed, invalid url");
                return;
            }

            // Wrap this in try-catch since URL format can cause exceptions
            try
            {
                if (!sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) && !sURL.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
                    sURL = "https://" + sURL;

                sURL = sURL.Replace("\"", "");

                // A blank display text falls back to the normalized URL, including any scheme just
                // added.
                if (string.IsNullOrWhiteSpace(sDisplayText))
                    sDisplayText = sURL;

                // The URL is parsed before the document is touched, so a bad URL throws into the
                // catch and leaves the document unchanged.
                Uri url = new Uri(sURL);

                // keeping track of the caret position, this protects 
                // us as long as there are no editing operations
                TextPointer caretPos = richTextBox.CaretPosition;
                Run run = new Run();
                run.Text = sDisplayText;

                // BeginChange and EndChange group the insertion into one change block, and the
                // finally makes sure EndChange runs even if the Hyperlink constructor throws.
                richTextBox.BeginChange();
                try
                {
                    // This Hyperlink constructor inserts the link into the document at caretPos,
                    // with the run as its content.
                    Hyperlink hyperlink = new Hyperlink(run, caretPos);

                    // set the actual nav url
                    hyperlink.NavigateUri = url;
                }
                finally
                {
                    richTextBox.EndChange();
                }
            }
            catch (Exception err)
            {
                Log.e(TAG, "AddURL(" + sURL + ", " + sDisplayText + ")", err);
            }
        }

        /// <summary>
        /// Adds a URL at the specified selection
        /// </summary>
        public static void AddURL(this RichTextBox richTextBox, string sURL, string sDisplayText, TextSelection selection)
        {
            if (string.IsNullOrWhiteSpace(sURL))
            {
                Log.e(TAG, "AddURL() failed, invalid url");
                return;
            }

            // A null selection falls back to inserting at the caret. An empty but non-null
            // selection takes the path below and deletes zero characters.
            if (selection == null)
            {
                // no selection, the just paste instead
                RichTextBoxExtensions.AddURL(richTextBox, sURL, sDisplayText);
                return;
            }

            // Wrap this in try-catch since URL format can cause exceptions
            try
            {
                if (!sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) && !sURL.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
                    sURL = "https://" + sURL;

                sURL = sURL.Replace("\"", "");

                if (string.IsNullOrWhiteSpace(sDisplayText))
                    sDisplayText = sURL;

                Uri url = new Uri(sURL);

                // The selected text is read before editing because its length sets how much is
                // deleted.
                string sSelected = selection.Text;
                
                // The deletion and the insertion share one change block. The link is created at
                // selection.Start after the deletion, so it takes the place of the removed text.
                richTextBox.BeginChange();
                try
                {
                    // Remove the selected text (this modifies the doc / removes the carat position but whatever)
                    selection.Start.DeleteTextInRun(sSelected.Length);

                    // The link is embedded at the selection start
                    Hyperlink hyperlink = new Hyperlink(new Run() { Text = sDisplayText }, selection.Start);

                    // set the actual nav url
                    hyperlink.NavigateUri = url;
                }
                finally
                {
                    richTextBox.EndChange();
                }
            }
            catch (Exception err)
            {
                Log.e(TAG, "AddURL(" + sURL + ", " + sDisplayText + ")", err);
            }
        }

        //-----------------------------------------------------------------
        //                       FixListItemMargins METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Fixes the list item margin between List items, etc. This is necessary to convert from the older
        /// format to the newer format which ensure that the list item number/bullet are displayed.
        /// </summary>
        public static void FixListItemMargins(this RichTextBox richTextBox)
        {
            // Every top-level block is visited for margins and then for foreground colour. An
            // exception is logged and leaves any remaining blocks unprocessed.
            try
            {
                // Sometimes pasted text has foreground color that doesn't adapt to dark/light text
                FlowDocument document = richTextBox.Document;
                if (document != null)
                {
                    foreach (Block block in document.Blocks)
                    {
                        FixListItemMargins(block);
                        // Runs after the margin fix for the same block, before moving on to the
                        // next one.
                        FixForegroundColor(richTextBox, block);
                    }
                }
            }
            catch (Exception err)
            {
                Log.e(TAG, "FixListItemMargins()", err);
            }
        }

        /// <summary>
        /// Fixes the margins in the first paragraph block of each list item to be the ListItemMargin value
        /// </summary>
        static void FixListItemMargins(Block block)
        {
            // Lists get ListStyle re-applied and each item's first block set to ListItemMargin,
            // while top-level paragraphs lose all margins. Blocks nested inside list items are not
            // visited.
            if (block is List)
            {
                (block as List).Style = ListStyle;
                foreach (ListItem listItem in (block as List).ListItems)
                {
                    if (listItem.Blocks.Count > 0)
                    {
                        Block firstBlock = listItem.Blocks.First();
                        // Thickness compares by value, so a margin already equal to (5,0,0,0) is
                        // not reassigned.
                        if (!firstBlock.Margin.Equals(ListItemMargin))
                            firstBlock.Margin = ListItemMargin;
                    }
                }
            }
            else if (block is Paragraph)
            {
                (block as Paragraph).Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Replaces a fully transparent text color in the block with the foreground of the textbox
        /// </summary>
        static void FixForegroundColor(RichTextBox richTextBox, Block block)
        {
            // Recurses into list items but not into tables or sections. In a paragraph only its
            // direct inlines are examined, so children of a Span keep their colour.
            if (block is List)
            {
                foreach (ListItem listItem in (block as List).ListItems)
                {
                    foreach (Block childBlock in listItem.Blocks)
                    {
                        FixForegroundColor(richTextBox, childBlock);
                    }
                }
            }
            else if (block is Paragraph)
            {
                foreach (Inline inline in (block as Paragraph).Inlines)
                {
                    // Only a SolidColorBrush with alpha 0 is replaced; a colour with any alpha
                    // above 0, or any other brush type, is kept.
                    if (inline.Foreground is SolidColorBrush)
                    {
                        if ((inline.Foreground as SolidColorBrush).Color.A == 0)
                            inline.Foreground = richTextBox.Foreground;
                    }
                }
            }
        }

        //-----------------------------------------------------------------
        //                       ToggleListSelection METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Converts a ListType to a TextMarkerStyle
        /// </summary>
        static TextMarkerStyle ListTypeToMarkerStyle(ListType listType)
        {
            // None, and any value outside the enum, stays TextMarkerStyle.None.
            TextMarkerStyle markerStyle = TextMarkerStyle.None;

            switch (listType)
            {
                case ListType.Ordered:
                    {
                        markerStyle = TextMarkerStyle.Decimal;
                        break;
                    }

                case ListType.Unordered:
                    {
                        markerStyle = TextMarkerStyle.Disc;
                        break;
                    }
            }

            return markerStyle;
        }

        /// <summary>
        /// Converts a TextMarkerStyle to a ListType
        /// </summary>
        static ListType MarkerStyleToListType(TextMarkerStyle markerStyle)
        {
            // Only Disc and Decimal map back; other styles such as Circle give None. When a split
            // uses that, CreateList makes the new piece with no markers.
            ListType listType = ListType.None;

            switch (markerStyle)
            {
                case TextMarkerStyle.Disc:
                    {
                        listType = ListType.Unordered;
                        break;
                    }

                case TextMarkerStyle.Decimal:
                    {
                        listType = ListType.Ordered;
                        break;
                    }
            }

            return listType;
        }

        /// <summary>
        /// Creates a new list using the specified list type
        /// </summary>
        static List CreateList(ListType listType)
        {
            // Lists made here use the same ListStyle resource as the lists LoadHTML creates.
            return new List()
            {
                MarkerStyle = ListTypeToMarkerStyle(listType),
                Style = ListStyle
            };
        }

        /// <summary>
        /// Toggles the selection as a list item of the specified list type
        /// </summary>
        public static bool ToggleListSelection(this RichTextBox richTextBox, ListType listType)
        {
            // An empty selection returns false at once. Otherwise the result is true only when a
            // scenario below changed the document, and an exception is logged and returns whatever
            // result had been reached.
            if (richTextBox.Selection.IsEmpty)
                return false;

            bool bResult = false;

            try
            {
                TextPointer selectionStart = richTextBox.Selection.Start;
                TextPointer selectionEnd = richTextBox.Selection.End;

                List listStart = null;
                ListItem listItemStart = null;
                List listEnd = null;
                ListItem listItemEnd = null;

                DependencyObject parent = null;
                Paragraph paragraph = null;

                if (selectionEnd.Paragraph == null && selectionEnd.Parent is FlowDocument)
                {
                    // if we select an entire block, the end position is actually invalid so get the 
                    // real end position using GetNextInsertionPosition
                    selectionEnd = selectionEnd.GetNextInsertionPosition(LogicalDirection.Backward);
                }

                // look backwards to find the List/ListItem
                parent = selectionStart.Parent;
                // Walks up the logical tree from the selection start, remembering the ListItem
                // passed and stopping at the first List. A parent that is not a
                // FrameworkContentElement, such as the RichTextBox above the FlowDocument, ends
                // the walk.
                while (parent != null)
                {
                    if (parent is ListItem)
                    {
                        listItemStart = parent as ListItem;
                    }

                    if (parent is List)
                    {
                        listStart = parent as List;
                        break;
                    }

                    if (parent is FrameworkContentElement)
                        parent = (parent as FrameworkContentElement).Parent;
                    else
                        parent = null;
                }

                // look forward to find the List/ListItem
                parent = selectionEnd.Parent;
                // The end walk also records the Paragraph holding the end position, which scenario
                // 4 uses when the selection ends outside any list.
                while (parent != null)
                {
                    if (parent is ListItem)
                    {
                        listItemEnd = parent as ListItem;
                    }
                    else if (parent is Paragraph)
                    {
                        paragraph = parent as Paragraph;
                    }

                    if (parent is List)
                    {
                        listEnd = parent as List;
                        break;
                    }

                    if (parent is FrameworkContentElement)
                        parent = (parent as FrameworkContentElement).Parent;
                    else
                        parent = null;
                }

                // The scenarios run from most to least specific: the whole of one list, part of
                // one list, a selection spanning two lists, and a selection starting in a list and
                // ending in a paragraph after it. A selection starting outside any list matches
                // none of them and returns false.
                if (listStart != null && listEnd != null && 
                    listStart.ListItems.FirstListItem == listItemStart && listEnd == listStart && 
                    listEnd.ListItems.LastListItem == listItemEnd)
                {
                    // Scenario #1 - the list to overtype matches the list to change and matches their start/end items exactly
                    TextMarkerStyle newMarkerStyle = ListTypeToMarkerStyle(listType);
                    // Choosing the type the list already has changes nothing, and the method
                    // returns false.
                    if (listStart.MarkerStyle != newMarkerStyle)
                    {
                        listStart.MarkerStyle = newMarkerStyle;
                        bResult = true;
                    }
                }
                else if (listStart != null && listEnd != null && listEnd == listStart)
                {
                    // Scenario #2 - the list to overtype matches the list to change, split it
                    ListType originalListType = MarkerStyleToListType(listStart.MarkerStyle);

                    // Split the list before
                    SplitListBefore(listStart, listItemStart, originalListType);

                    // Set the list type to the new value
                    listStart.MarkerStyle = ListTypeToMarkerStyle(listType);

                    // Split the list after
                    SplitListAfter(listStart, listItemEnd, originalListType);

                    // Selecting items 2–3 of a five-item bulleted list and choosing ordered gives
                    // three lists: item 1 bulleted, items 2–3 numbered, items 4–5 bulleted.
                    bResult = true;
                }
                else if (listStart != null && listEnd != null && listEnd != listStart)
                {
                    // Scenario #3 - list start and end don't match, easy overtype!
                    ListType originalListType = MarkerStyleToListType(listStart.MarkerStyle);

                    // Split the list before
                    SplitListBefore(listStart, listItemStart, originalListType);

                    // Set the list type to the new value
                    listStart.MarkerStyle = ListTypeToMarkerStyle(listType);
                    // Both boundary lists take the new type. MergeSimilarLists then folds into
                    // listStart every list from there up to listEnd that now shares its marker
                    // style.
                    listEnd.MarkerStyle = ListTypeToMarkerStyle(listType);

                    // Split the list after
                    SplitListAfter(listEnd, listItemEnd, originalListType);

                    bResult = true;

                    // Merge any similar lists that are next to each other
                    MergeSimilarLists(listStart, listEnd);
                }
                else if (listStart != null && paragraph != null)
                {
                    // Scenario #4 - selection isn't starting from a list, bring stuff into a list!!! (MergeIntoList())

                    bResult = MergeIntoList(listStart, paragraph);
                    // The marker style is set whether or not MergeIntoList found the end
                    // paragraph.
                    listStart.MarkerStyle = ListTypeToMarkerStyle(listType);
                }
            }
            catch (Exception err)
            {
                Log.e(TAG, "ToggleListSelection()", err);
            }

            return bResult;
        }

        /// <summary>
        /// Splits the current list so that existing text is not overwritten.
        /// </summary>
        static void SplitListBefore(List list, ListItem listItem, ListType listType)
        {
            if (list == null)
            {
                Log.e(TAG, "SplitListBefore() failed, invalid list");
                return;
            }
            if (listItem == null)
            {
                Log.e(TAG, "SplitListBefore() failed, invalid listItem");
                return;
            }

            // if this is the first item in the list, do  nothing
            if (list.ListItems.FirstListItem == listItem)
                return;

            // Split the existing list into two
            List<ListItem> arBefore = new List<ListItem>();
            // Items before the first selected item are collected into a separate list first,
            // because removing them inside this foreach would change the collection being
            // enumerated.
            foreach (ListItem otherItem in list.ListItems)
            {
                if (otherItem == listItem)
                {
                    // we've reached the stop point
                    break;
                }

                arBefore.Add(otherItem);
            }

            // Move the items before the new list item to a new list
            List newList = CreateList(listType);
            // Each item is removed from the old list before being added to the new one, since a
            // ListItem can only have one parent.
            foreach (ListItem otherItem in arBefore)
            {
                list.ListItems.Remove(otherItem);
                newList.ListItems.Add(otherItem);
            }

            // Add the new list before the existing list
            if (list.Parent is FlowDocument)
                (list.Parent as FlowDocument).Blocks.InsertBefore(list, newList);
        }

        /// <summary>
        /// Splits the current list so that existing text is not overwritten.
        /// </summary>
        static void SplitListAfter(List list, ListItem listItem, ListType listType)
        {
            if (list == null)
            {
                Log.e(TAG, "SplitListAfter() failed, invalid list");
                return;
            }
            if (listItem == null)
            {
                Log.e(TAG, "SplitListAfter() failed, invalid listItem");
                return;
            }

            // if this is the last item in the list, do  nothing
            if (list.ListItems.LastListItem == listItem)
                return;

            // Split the existing list into two, starting with the item after the last item
            bool bFoundEndItem = false;
            // bFoundEndItem flips at the last selected item, so only items strictly after it are
            // collected. With items A, B, C, D and end item B, C and D move to a new list placed
            // after this one.
            List<ListItem> arAfter = new List<ListItem>();
            foreach (ListItem otherItem in list.ListItems)
            {
                if (otherItem == listItem)
                {
                    // we've reached the stop point
                    bFoundEndItem = true;
                }
                else if (bFoundEndItem)
                {
                    arAfter.Add(otherItem);
                }
            }

            // Move the items after the new list item to a new list
            List newList = CreateList(listType);
            foreach (ListItem otherItem in arAfter)
            {
                list.ListItems.Remove(otherItem);
                newList.ListItems.Add(otherItem);
            }

            // Add the new list after the existing list
            if (list.Parent is FlowDocument)
                (list.Parent as FlowDocument).Blocks.InsertAfter(list, newList);
        }
        
        /// <summary>
        /// Merges lists together as neccesary
        /// </summary>
        static void MergeSimilarLists(List listStart, List listEnd)
        {
            if (listStart == null)
            {
                Log.e(TAG, "MergeSimilarLists() failed, invalid listStart");
                return;
            }
            if (listEnd == null)
            {
                Log.e(TAG, "MergeSimilarLists() failed, invalid listEnd");
                return;
            }
            // If both ends are the same list, there is nothing to merge.
            if (listStart == listEnd)
                return;

            if (listStart.Parent is FlowDocument)
            {
                bool bFoundList = false;
                FlowDocument doc = listStart.Parent as FlowDocument;
                List listCurrent = null;

                List<Block> arTmp = new List<Block>();
                // The loop works over a copy of the blocks because merged lists are removed from
                // doc.Blocks during it.
                arTmp.AddRange(doc.Blocks);

                foreach (Block block in arTmp)
                {
                    if (block == listStart)
                    {
                        bFoundList = true;
                        listCurrent = listStart;
                    }
                    else if (bFoundList)
                    {
                        // From listStart up to and including listEnd, each List with the same
                        // marker style as listStart is emptied into it and removed. Other blocks,
                        // and lists with a different style, are skipped.
                        if (block is List)
                        {
                            List list = block as List;
                            if (listCurrent.MarkerStyle == list.MarkerStyle)
                            {
                                // merge this list into the current list
                                List<ListItem> arItems = new List<ListItem>();
                                foreach (ListItem item in list.ListItems)
                                    arItems.Add(item);

                                foreach (ListItem item in arItems)
                                {
                                    list.ListItems.Remove(item);
                                    listCurrent.ListItems.Add(item);
                                }
                                    
                                doc.Blocks.Remove(list);
                            }
                        }

                        if (block == listEnd)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if a paragraph is empty and can be skipped 
        /// </summary>
        static bool IsParagraphEmpty(Paragraph paragraph)
        {
            if (paragraph == null)
                return true;
            if (paragraph.Inlines.Count == 0)
                return true;
            // A single Run with empty text also counts as empty. Whitespace text, or a single
            // inline that is not a Run, does not.
            if (paragraph.Inlines.Count == 1)
            {
                var inline = paragraph.Inlines.FirstInline;
                if (inline is Run && string.IsNullOrEmpty((inline as Run).Text))
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Merges blocks into list that appear after list
        /// </summary>
        static bool MergeIntoList(List list, Block lastBlockItem)
        {
            if (list == null)
            {
                Log.e(TAG, "MergeIntoList() failed, invalid list");
                return false;
            }
            if (lastBlockItem == null)
            {
                Log.e(TAG, "MergeIntoList() failed, invalid last block item");
                return false;
            }

            bool bResult = false;

            // Only a list placed directly in the FlowDocument is handled; otherwise the method
            // returns false without changes.
            if (list.Parent is FlowDocument)
            {
                bool bFoundList = false;
                FlowDocument doc = list.Parent as FlowDocument;
                List<Block> arItems = new List<Block>();
                // Collects the top-level blocks after the list up to and including lastBlockItem.
                // bResult records whether that block was reached.
                foreach (Block block in doc.Blocks)
                {
                    if (block == list)
                    {
                        bFoundList = true;
                    }
                    else if (bFoundList)
                    {
                        arItems.Add(block);

                        if (block == lastBlockItem)
                        {
                            bResult = true;
                            break;
                        }
                    }
                }

                // An empty end paragraph is left out of the move, so selecting down into a blank
                // line adds no empty item.
                if (lastBlockItem is Paragraph && IsParagraphEmpty(lastBlockItem as Paragraph))
                    arItems.Remove(lastBlockItem);

                if (bResult)
                {
                    // Each moved block becomes its own new ListItem at the end of the list; a
                    // table or list lying in between becomes an item too.
                    foreach (Block item in arItems)
                    {
                        doc.Blocks.Remove(item);

                        ListItem listItem = new ListItem();
                        listItem.Blocks.Add(item);
                        list.ListItems.Add(listItem);
                    }
                }
                else
                {
                    Log.d(TAG, "MergeIntoList() failed to find last block item");
                }
            }

            return bResult;
        }

        /// <summary>
        /// Moves a lone list item at the caret into the list directly before it
        /// </summary>
        public static void FixListItems(this RichTextBox richTextBox)
        {
            // Acts only on a collapsed caret; a range selection returns at once.
            if (!richTextBox.Selection.IsEmpty)
                return;

            TextPointer selectionStart = richTextBox.Selection.Start;
            ListItem listItem = null;

            // sometimes paste leaves the Paragraph outside of a ListItem, testing here if a ListItem exists
            // The list items should be the child of a <List>
            if (selectionStart == null || selectionStart.Paragraph == null)
                return;

            if (selectionStart.Paragraph.Parent is ListItem)
                listItem = selectionStart.Paragraph.Parent as ListItem;

            if (listItem != null && listItem.Parent is List)
            {
                List list = listItem.Parent as List;
                // Applies when the caret's list holds a single item and sits directly in the
                // document after another list. The item moves to the end of the earlier list, and
                // the now-empty list is removed, whatever the marker styles of the two lists.
                if (list.ListItems.Count == 1 && list.Parent is FlowDocument)
                {
                    // check for the scenario where someone starts a list on an empty line
                    FlowDocument doc = list.Parent as FlowDocument;
                    Block previousBlock = null;
                    // Finds the block just before the list by walking the blocks until the list is
                    // reached; it stays null when the list is first.
                    foreach (Block block in doc.Blocks)
                    {
                        if (block == list)
                            break;

                        previousBlock = block;
                    }

                    if (previousBlock is List)
                    {
                        List previousList = previousBlock as List;

                        // sometimes empty lines may cause the list to think it begins with <ol> even though it is semantically within an unordered list,
                        // so moving the item into the already created list within that block
                        list.ListItems.Remove(listItem);
                        previousList.ListItems.Add(listItem);
                        doc.Blocks.Remove(list);
                    }
                }
            }
        }

        //-----------------------------------------------------------------
        //                       UTILITY METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Returns true if the specified tag is supported
        /// </summary>
        public static bool IsTagSupported(string sTag)
        {
            if (sTag == null)
                return false;

            // Names are matched case-insensitively. "a " with a trailing space is also accepted,
            // although LoadHTML passes names without attributes. LoadHTML writes tags outside this
            // set, such as p or br, back as literal text.
            if (sTag.Equals("b", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("i", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("u", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (sTag.Equals("ol", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("ul", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("li", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (sTag.StartsWith("a ", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("a", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (sTag.Equals("mark", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (sTag.Equals("table", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("td", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("tr", StringComparison.InvariantCultureIgnoreCase) || sTag.Equals("th", StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        //-----------------------------------------------------------------
        //                GetTextPointerAtStringOffset METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Returns the TextPointer at the string offset
        /// </summary>
        public static TextPointer GetTextPointerAtStringOffset(this RichTextBox richTextBox, int iIndex)
        {
            // Maps an offset in the GetTextNoHTML string to a document position by walking blocks
            // in the same order that string was built. Returns null when the offset lies past all
            // paragraph and list text.
            TextPointer textPointer = null;
            int iCurrentIndex = 0;
            // The plain text is built once and passed down so GetTextPointerInParagraph can check
            // for the \r\n that follows each run.
            string sText = richTextBox.GetTextNoHTML();

            foreach (Block block in richTextBox.Document.Blocks)
            {
                // The out parameter becomes the next block's starting offset, so iCurrentIndex
                // builds up across blocks.
                textPointer = GetTextPointerInBlock(block, sText, iIndex, iCurrentIndex, out iCurrentIndex);
                if (textPointer != null)
                    break;
            }

            return textPointer;
        }

        /// <summary>
        /// Returns the TextPointer at the string offset
        /// </summary>
        static TextPointer GetTextPointerInBlock(Block block, string sText, int iTargetIndex, int iCurrentIndex, out int iNewIndex)
        {
            // Blocks other than paragraphs and lists, such as tables, add no text to GetTextNoHTML,
            // so the running offset passes them unchanged.
            iNewIndex = iCurrentIndex;

            TextPointer textPointer = null;

            if (block is Paragraph)
            {
                textPointer = GetTextPointerInParagraph(block as Paragraph, sText, iTargetIndex, iCurrentIndex, out iNewIndex);
            }
            else if (block is List)
            {
                textPointer = GetTextPointerInList(block as List, sText, iTargetIndex, iCurrentIndex, out iNewIndex);
            }
            else
            {
                Log.e(TAG, "GetTextPointerInBlock() Unexpected block type: " + block?.ToString());
            }

            return textPointer;
        }

        /// <summary>
        /// Returns the TextPointer at the string offset
        /// </summary>
        static TextPointer GetTextPointerInParagraph(Paragraph paragraph, string sText, int iTargetIndex, int iCurrentIndex, out int iNewIndex)
        {
            iNewIndex = 0;

            TextPointer textPointer = null;
            int iTextIndex = iCurrentIndex;

            foreach (Inline inline in paragraph.Inlines)
            {
                if (inline is Run)
                {
                    Run run = inline as Run;

                    // A run shorter than the remaining distance is skipped, and the offset moves
                    // past its text plus the \r\n that ParagraphToStringNoHTML adds after each
                    // run. With runs "ab" and "cd", giving "ab\r\ncd\r\n", target 5 skips "ab"
                    // (index 2, then 4 after \r\n) and lands at offset 1 in "cd", just before "d".
                    if (run.Text.Length < iTargetIndex - iTextIndex)
                    {
                        iTextIndex += run.Text.Length;

                        // newlines don't show up in some paragraphs
                        if (sText.Length > iTextIndex && sText[iTextIndex] == '\r')
                            iTextIndex++;
                        if (sText.Length > iTextIndex && sText[iTextIndex] == '\n')
                            iTextIndex++;
                    }
                    else
                    {
                        // GetPositionAtOffset counts symbols from the run's content start, and
                        // inside plain run text each character is one symbol.
                        textPointer = run.ContentStart.GetPositionAtOffset(iTargetIndex - iTextIndex);
                        iTextIndex = iTargetIndex;
                    }
                }
                else
                {
                    // Non-Run inlines are skipped here just as ParagraphToStringNoHTML skips them,
                    // which keeps the two offsets aligned.
                    Log.e(TAG, "GetTextPointerInParagraph() Unexpected inline type: " + inline?.ToString());
                }

                if (textPointer != null)
                    break;
            }

            // Returns the offset reached, which equals the target once a position was found.
            iNewIndex = iTextIndex;
            
            return textPointer;
        }

        /// <summary>
        /// Gets the TextPointer within a List
        /// </summary>
        static TextPointer GetTextPointerInList(List list, string sText, int iTargetIndex, int iCurrentIndex, out int iNewIndex)
        {
            TextPointer textPointer = null;
            foreach (ListItem listItem in list.ListItems)
            {
                foreach (Block block in listItem.Blocks)
                {
                    // Recurses through every block of every item, threading the running offset the
                    // same way ListToStringNoHTML joined their text.
                    textPointer = GetTextPointerInBlock(block, sText, iTargetIndex, iCurrentIndex, out iCurrentIndex);
                    if (textPointer != null)
                        break;
                }

                if (textPointer != null)
                    break;
            }

            iNewIndex = iCurrentIndex; 
            
            return textPointer;
        }

        //-----------------------------------------------------------------
        //                      GetTextNoHTML METHODS                             
        //-----------------------------------------------------------------

        /// <summary>
        /// Returns the text with no HTML using \r\n for line breaks
        /// </summary>
        public static string GetTextNoHTML(this RichTextBox richTextBox)
        {
            StringBuilder builder = new StringBuilder();
            // Unlike ToHTML there is no trimming and no extra break after lists, so
            // GetTextPointerAtStringOffset can count exactly the same characters.
            foreach (Block block in richTextBox.Document.Blocks)
                builder.Append(BlockToStringNoHTML(block));

            return builder.ToString();
        }

        /// <summary>
        /// Converts a block to a string
        /// </summary>
        static string BlockToStringNoHTML(Block block)
        {
            if (block == null)
                return null;

            string sResult = null;

            if (block is Paragraph)
                sResult = ParagraphToStringNoHTML(block as Paragraph);
            else if (block is List)
                sResult = ListToStringNoHTML(block as List);

            return sResult;
        }

        /// <summary>
        /// Converts a paragraph to a string
        /// </summary>
        static string ParagraphToStringNoHTML(Paragraph paragraph)
        {
            if (paragraph == null)
                return null;

            StringBuilder builder = new StringBuilder();
            foreach (Inline inline in paragraph.Inlines)
            {
                // Each Run, not each paragraph, is followed by \r\n. Runs "a" and "b" yield
                // "a\r\nb\r\n", and an empty paragraph yields an empty string.
                if (inline is Run)
                {
                    Run run = inline as Run;
                    builder.Append(run.Text);
                    builder.Append("\r\n");
                }
                else
                {
                    Log.e(TAG, "ParagraphToStringNoHTML() Unexpected inline type: " + inline?.ToString());
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts a list to a string
        /// </summary>
        static string ListToStringNoHTML(List list)
        {
            StringBuilder builder = new StringBuilder();

            // Item blocks are appended with nothing between them beyond what their paragraphs add,
            // and no bullets or numbers are written.
            foreach (ListItem listItem in list.ListItems)
            {
                foreach (Block block in listItem.Blocks)
                    builder.Append(BlockToStringNoHTML(block));
            }

            return builder.ToString();
        }

        //-----------------------------------------------------------------
        //                         MISC METHODS                                    
        //-----------------------------------------------------------------

        /// <summary>
        /// Fixes issues where all html is treated as bold
        /// </summary>
        public static string FixFormattedTextIfHTML(string sText)
        {
            // Runs only when the text contains a lower-case <b>; both this check and the
            // replacements are case-sensitive.
            if (sText.IndexOf("<b>") >= 0)
            {
                sText = sText.Replace("<b>></b>", "");

                int nTags = StringExtensions.CountTags(sText, "<b>");
                // At 100 or more <b> tags, as counted by StringExtensions.CountTags, all bold
                // markup is removed, opening and closing alike. With 150 tags nothing stays bold;
                // with 99 the tags are kept.
                if (nTags >= 100)
                {
                    Log.d(TAG, "FixFormattedTextIfHTML() Removing all <b> tags since too many (" + nTags.ToString() + " tags)");
                    sText = sText.Replace("<b>", "");
                    sText = sText.Replace("</b>", "");
                }
            }

            return sText;
        }

        /// <summary>
        /// Attached bool, false by default. Its changed callback fires only when the value changes,
        /// so the context-menu handler is added once on each false-to-true change and removed on
        /// each true-to-false change.
        /// </summary>
        public static readonly DependencyProperty SpellCheckerProperty =
            DependencyProperty.RegisterAttached("SpellChecker", typeof(bool), typeof(RichTextBoxExtensions), new PropertyMetadata(false, SpellCheckerChanged));

        public static void SetSpellChecker(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(SpellCheckerProperty, value);
        }

        public static bool GetSpellChecker(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(SpellCheckerProperty);
        }

        public static void SpellCheckerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not RichTextBoxes give null here and are ignored by
            // UpdateSpellChecker.
            UpdateSpellChecker(d as RichTextBox);
        }

        private static void UpdateSpellChecker(RichTextBox textBox)
        {
            if (textBox == null)
                return;

            if (!GetSpellChecker(textBox))
            {
                // Removing a handler that was never added does nothing, so turning the property
                // off needs no prior check.
                textBox.ContextMenuOpening -= SpellCheckContextMenuOpening;

                return;
            }

            textBox.ContextMenuOpening += SpellCheckContextMenuOpening;
        }

        private static void SpellCheckContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var richTextBox = sender as RichTextBox;
            // With the property off, the menu is left untouched.
            if (!GetSpellChecker(richTextBox))
                return;
            // Items added below carry this tag, so the next opening removes exactly those and
            // leaves the menu's other entries in place.
            const string tag = "SpellCheckerItem";

            ContextMenu menu = richTextBox.ContextMenu;
            var toRemove = new List<object>();
            // Old spelling entries are gathered first and removed after the loop, since removing
            // them while enumerating menu.Items would change the collection being iterated.
            if (menu != null)
            {
                foreach (object o in menu.Items)
                {
                    var mi = o as MenuItem;
                    if (mi != null)
                    {
                        if (mi.Tag != null && string.Equals(mi.Tag as string, tag))
                            toRemove.Add(o);
                        continue;
                    }

                    var s = o as Separator;
                    if (s != null)
                    {
                        if (s.Tag != null && string.Equals(s.Tag as string, tag))
                            toRemove.Add(o);
                        continue;
                    }
                }

                foreach (var i in toRemove)
                {
                    menu.Items.Remove(i);
                }
            }
            else
            {
                // With no existing menu, a new one is created and attached, so later openings take
                // the cleanup branch.
                menu = new ContextMenu();
                richTextBox.ContextMenu = menu;
            }

            // Add suggestions.
            int suggestionCount = 0;
            // Suggestions come from the spelling error at the caret position. With no error there,
            // nothing is added and the menu shows only its other items.
            SpellingError spellingError = richTextBox.GetSpellingError(richTextBox.CaretPosition);

            if (spellingError != null && spellingError.Suggestions != null)
            {
                foreach (string suggestion in spellingError.Suggestions)
                {
                    var menuitem = new MenuItem();
                    menuitem.Header = suggestion;
                    // CorrectSpellingError replaces the misspelled word with the command
                    // parameter, here the suggestion text; CommandTarget routes the command to
                    // this box.
                    menuitem.Command = EditingCommands.CorrectSpellingError;
                    menuitem.CommandParameter = suggestion;
                    menuitem.CommandTarget = richTextBox;
                    menuitem.Tag = tag;
                    // The running index inserts entries at the top in order: suggestions, a
                    // separator, Ignore All, another separator, then the menu's existing items.
                    menu.Items.Insert(suggestionCount++, menuitem);
                }

                var separatorTop = new Separator();
                separatorTop.Tag = tag;
                menu.Items.Insert(suggestionCount++, separatorTop);

                // Ignore option
                var ignoreMenuitem = new MenuItem();
                ignoreMenuitem.Header = App.GetString("IgnoreAll");
                ignoreMenuitem.Command = EditingCommands.IgnoreSpellingError;
                ignoreMenuitem.CommandTarget = richTextBox;
                ignoreMenuitem.Tag = tag;
                menu.Items.Insert(suggestionCount++, ignoreMenuitem);

                var separatorBottom = new Separator();
                separatorBottom.Tag = tag;
                menu.Items.Insert(suggestionCount++, separatorBottom);
            }
        }

        /// <summary>
        /// Attached bool; when it changes to true, the application's custom dictionary Uri is
        /// appended to the box's SpellCheck.CustomDictionaries.
        /// </summary>
        public static readonly DependencyProperty SpellCheckerDictionaryProperty =
            DependencyProperty.RegisterAttached("SpellCheckerDictionary", typeof(bool), typeof(RichTextBoxExtensions), new PropertyMetadata(false, SpellCheckerDictionaryChanged));

        public static void SetSpellCheckerDictionary(DependencyObject textBlock, bool value)
        {
            textBlock.SetValue(SpellCheckerDictionaryProperty, value);
        }

        public static bool GetSpellCheckerDictionary(DependencyObject textBlock)
        {
            return (bool)textBlock.GetValue(SpellCheckerDictionaryProperty);
        }

        public static void SpellCheckerDictionaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateSpellCheckerDictionary(d as RichTextBox);
        }

        private static void UpdateSpellCheckerDictionary(RichTextBox textBox)
        {
            // Changing the property back to false returns here and leaves an already added
            // dictionary in the list.
            if (!GetSpellCheckerDictionary(textBox))
                return;

            IList l = SpellCheck.GetCustomDictionaries(textBox);

            if (l != null)
            {
                // UriKind.Absolute makes the Uri constructor throw unless the combined path is
                // absolute.
                Uri dictionary = new Uri(System.IO.Path.Combine(App.SpellCheckDictionaryPath, App.SpellCheckFile), UriKind.Absolute);
                l.Add(dictionary);
            }
        }

        /// <summary>
        /// Attached string: each new value is loaded into the box with LoadHTML, and a null or
        /// blank value clears the document. Edits in the box are never written back to this
        /// property by this class.
        /// </summary>
        public static readonly DependencyProperty HtmlTextProperty =
            DependencyProperty.RegisterAttached("HtmlText", typeof(string), typeof(RichTextBoxExtensions), new PropertyMetadata(null, HtmlTextChanged));

        public static void SetHtmlText(DependencyObject element, string value)
        {
            element.SetValue(HtmlTextProperty, value);
        }

        public static string GetHtmlText(DependencyObject element)
        {
            return (string)element.GetValue(HtmlTextProperty);
        }

        private static void HtmlTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextBox rtb = d as RichTextBox;
            if (rtb != null)
            {
                LoadHTML(rtb, e.NewValue as string);
            }
        }

        /// <summary>
        /// Attached string that re-runs HighlightText whenever it changes; a null or empty value
        /// only removes existing highlights.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.RegisterAttached("SearchText", typeof(string), typeof(RichTextBoxExtensions), new PropertyMetadata(null, SearchTextChanged));

        public static void SetSearchText(DependencyObject element, string value)
        {
            element.SetValue(SearchTextProperty, value);
        }

        public static string GetSearchText(DependencyObject element)
        {
            return (string)element.GetValue(SearchTextProperty);
        }

        private static void SearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextBox rtb = d as RichTextBox;
            if (rtb != null)
            {
                HighlightText(rtb, GetSearchText(d));
            }
        }

        public static void HighlightText(RichTextBox richTextBox, string sHighlight)
        {
            if (richTextBox == null)
                return;

            Log.d(TAG, "HighlightText(" + sHighlight + ")");

            // remove the existing highlight settings
            ClearAllSearchHighlightTextRange(richTextBox);
            // Clearing comes first, so a new search never stacks on old highlights, and an empty
            // search stops after clearing.
            if (string.IsNullOrEmpty(sHighlight))
                return;

            // setting these two properties is necessary to persist the highlight values
            EditableTextBlock editableTextBlock = FindParentEditableTextBlock(richTextBox);
            if (editableTextBlock != null)
                editableTextBlock.SuppressTextChanged = true;

            // Scans with a TextPointer: at each position the run text ahead is searched. A hit
            // jumps to the match end, otherwise the pointer moves to the next context position,
            // until GetNextContextPosition returns null at the document end.
            TextPointer startPointer = richTextBox.Document.ContentStart;

            while (startPointer != null)
            {
                Inline inline = startPointer.Parent as Inline;
                string sText = startPointer.GetTextInRun(LogicalDirection.Forward);

                // The search text is escaped, so characters like '.' match literally, and case is
                // ignored: "a.b" finds "A.B" but not "axb". Each run's text is searched
                // separately, so a match cannot span two runs.
                Regex regEx = new Regex(Regex.Escape(sHighlight), RegexOptions.IgnoreCase);
                Match match = regEx.Match(sText);
                if (match.Success)
                {
                    TextPointer matchStart = startPointer.GetPositionAtOffset(match.Index);
                    TextPointer matchEnd = matchStart.GetPositionAtOffset(match.Length);
                    TextRange range = new TextRange(matchStart, matchEnd);
                    // Applying the background to part of a run can split it so the match becomes
                    // its own Run, which is why the tag is set on the Run at range.Start
                    // afterwards.
                    range.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);

                    // Set the Run.Tag so that we know the highlight settings came from search, and should therefore be ignored during ToHTML() call
                    if (range.Start.Parent is Run)
                        (range.Start.Parent as Run).Tag = TAG_SEARCH_HIGHLIGHT;
                    else
                        Log.d(TAG, "HighlightText() Failed to set tag for highlight");

                    // Continuing from matchEnd finds any further matches in the rest of the same
                    // run.
                    startPointer = matchEnd;
                }
                else
                {
                    startPointer = startPointer.GetNextContextPosition(LogicalDirection.Forward);
                }
            }

            // all done, turn off the property to notify the parent control
            if (editableTextBlock != null)
                editableTextBlock.SuppressTextChanged = false;
        }

        private static void ClearAllSearchHighlightTextRange(RichTextBox richTextBox)
        {
            // When no run carries the search tag, nothing is rebuilt, which avoids a full
            // ToHTML/LoadHTML cycle on every search change.
            if (!HasSearchHighlights(richTextBox))
                return;

            Log.d(TAG, "ClearAllSearchHighlightTextRange()");

            // setting these two properties is necessary to persist the highlight values
            EditableTextBlock editableTextBlock = FindParentEditableTextBlock(richTextBox);
            if (editableTextBlock != null)
                editableTextBlock.SuppressTextChanged = true;

            // recreate the entire document, this will remove extraneous settings applied
            // between ToHTML() and LoadHTML()... as a extra bonus it trims the extraneous
            // empty text and images embedded in the html so they aren't saved back to the db
            // this code was necessary without the ToHTML()/LoadHTML() since HighlightText()
            // will apply the Yellow background to the current selection...
            string sHTML = richTextBox.ToHTML();
            // Rebuilding removes search highlights because RunToString writes no <mark> for tagged
            // runs, while user <mark> highlights survive. If ToHTML returns null or only
            // whitespace, the document is left as it is, highlights included.
            if (!string.IsNullOrWhiteSpace(sHTML))
                LoadHTML(richTextBox, sHTML);

            // all done, turn off the property to notify the parent control
            if (editableTextBlock != null)
                editableTextBlock.SuppressTextChanged = false;
        }

        private static EditableTextBlock FindParentEditableTextBlock(RichTextBox richTextBox)
        {
            // Walks the visual tree upward from the box itself. Returns null when there is no
            // EditableTextBlock above it or the box is not yet in a visual tree.
            DependencyObject parent = richTextBox;

            while (parent != null)
            {
                if (parent is EditableTextBlock)
                    break;

                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }

            return parent as EditableTextBlock;
        }

        /// <summary>
        /// Returns true if any of the runs contain a SearchHighlight tag
        /// </summary>
        static bool HasSearchHighlights(RichTextBox richTextBox)
        {
            bool bResult = false;

            // Run.Tag is compared as a string, so tags of any other type never match.
            var runs = FindAllRuns(richTextBox);
            if (runs != null)
            {
                foreach (Run run in runs)
                {
                    if (run.Tag != null && string.Equals(run.Tag as string, TAG_SEARCH_HIGHLIGHT))
                    {
                        bResult = true;
                        break;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns all of the runs in the document
        /// </summary>
        private static List<Run> FindAllRuns(RichTextBox rtb)
        {
            // Collects runs from every top-level block, descending through sections, lists, tables
            // and spans, so highlights inside table cells and hyperlinks are found too.
            var runs = new List<Run>();

            foreach (Block block in rtb.Document.Blocks)
            {
                FindRunsInBlock(block, runs);
            }

            return runs;
        }

        private static void FindRunsInBlock(Block block, List<Run> runs)
        {
            // Block kinds other than Paragraph, Section, List and Table, such as BlockUIContainer,
            // contribute no runs.
            Paragraph paragraph = block as Paragraph;
            if (paragraph != null)
            {
                foreach (Inline inline in paragraph.Inlines)
                {
                    FindRunsInInline(inline, runs);
                }
            }
            else
            {
                Section section = block as Section;
                if (section != null)
                {
                    foreach (Block subBlock in section.Blocks)
                    {
                        FindRunsInBlock(subBlock, runs);
                    }
                }
                else
                {
                    List list = block as List;
                    if (list != null)
                    {
                        foreach (ListItem listItem in list.ListItems)
                        {
                            foreach (Block subBlock in listItem.Blocks)
                            {
                                FindRunsInBlock(subBlock, runs);
                            }
                        }
                    }
                    else
                    {
                        Table table = block as Table;
                        if (table != null)
                        {
                            foreach (TableRowGroup trg in table.RowGroups)
                            {
                                foreach (TableRow tr in trg.Rows)
                                {
                                    foreach (TableCell tc in tr.Cells)
                                    {
                                        foreach (Block subBlock in tc.Blocks)
                                        {
                                            FindRunsInBlock(subBlock, runs);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void FindRunsInInline(Inline inline, List<Run> runs)
        {
            // Inlines that are neither Run nor Span, such as LineBreak or InlineUIContainer, add
            // nothing. Spans, including Hyperlink, Bold and Italic, are searched recursively.
            Run run = inline as Run;
            if (run != null)
            {
                runs.Add(run);
            }
            else
            {
                Span span = inline as Span;
                if (span != null)
                {
                    foreach (Inline subInline in span.Inlines)
                    {
                        FindRunsInInline(subInline, runs);
                    }
                }
            }
        }
    }
}

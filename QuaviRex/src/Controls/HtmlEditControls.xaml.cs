/*
 * Toolbar logic that attaches to a RichTextBox through HtmlEditBox and applies bold, italic,
 * underline, list, link and highlight formatting to it. Each IsIn... property computes its state
 * on demand from the box's caret or selection. CheckCursorForState only raises PropertyChanged for
 * all of them, so bindings re-read the values after every button click, selection change, text
 * change or key release. Highlighting walks the paragraphs from the selection's start to its end,
 * splits runs the selection only partly covers, and paints the covered pieces. Links are edited or
 * added through a text input dialog.
 */
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaviRex.Controls
{
	/// <summary>
	/// Interaction logic for HtmlEditControls.xaml
	/// </summary>
	public partial class HtmlEditControls : System.Windows.Controls.UserControl, INotifyPropertyChanged
	{
		private const string TAG = "HtmlEditControls";

		#region Properties

		private RichTextBox _HtmlEditBox;
		/// <summary>
		/// Assigning a box moves the SelectionChanged, TextChanged and KeyUp handlers from the old
		/// box to the new one, so only the current box triggers state refreshes; assigning null
		/// just detaches them.
		/// </summary>
		public RichTextBox HtmlEditBox
		{
			get
			{
				return _HtmlEditBox;
			}
			set
			{
				if (_HtmlEditBox != null)
				{
					_HtmlEditBox.SelectionChanged -= HtmlEditBox_SelectionChanged;
					_HtmlEditBox.TextChanged -= HtmlEditBox_TextChanged;
					_HtmlEditBox.KeyUp -= _HtmlEditBox_KeyUp;
				}
				_HtmlEditBox = value;
				if (_HtmlEditBox != null)
				{
					_HtmlEditBox.SelectionChanged += HtmlEditBox_SelectionChanged;
					_HtmlEditBox.TextChanged += HtmlEditBox_TextChanged;
					_HtmlEditBox.KeyUp += _HtmlEditBox_KeyUp;
				}
			}
		}

		/// <summary>
		/// True only when the caret sits in a Run and the selection reports Bold; a selection
		/// mixing weights returns DependencyProperty.UnsetValue, which does not equal Bold.
		/// </summary>
		public bool IsInBold
		{
			get
			{
				bool bIsInBold = false;
				if (HtmlEditBox != null)
				{
					TextPointer caretPos = HtmlEditBox.CaretPosition;
					if (caretPos != null && caretPos.Parent is Run)
					{
						object objValue = HtmlEditBox.Selection.GetPropertyValue(TextBlock.FontWeightProperty);
						if (objValue != null)
						{
							if (objValue.Equals(FontWeights.Bold))
							{
								bIsInBold = true;
							}
						}
					}
				}

				return bIsInBold;
			}
		}
		/// <summary>
		/// Same test as IsInBold, made against the Italic font style.
		/// </summary>
		public bool IsInItalics
		{
			get
			{
				bool bIsInItalics = false;
				if (HtmlEditBox != null)
				{
					TextPointer caretPos = HtmlEditBox.CaretPosition;
					if (caretPos != null && caretPos.Parent is Run)
					{
						object objValue = HtmlEditBox.Selection.GetPropertyValue(TextBlock.FontStyleProperty);
						if (objValue != null)
						{
							if (objValue.Equals(FontStyles.Italic))
							{
								bIsInItalics = true;
							}
						}
					}
				}

				return bIsInItalics;
			}
		}
		/// <summary>
		/// Starts true once the caret is in a Run, and is cleared only when the selection returns a
		/// decoration collection missing one of the decorations in TextDecorations.Underline.
		/// </summary>
		public bool IsInUnderline
		{
			get
			{
				bool bIsInUnderline = false;
				if (HtmlEditBox != null)
				{
					TextPointer caretPos = HtmlEditBox.CaretPosition;
					if (caretPos != null && caretPos.Parent is Run)
					{
						bIsInUnderline = true;
						TextDecorationCollection col = HtmlEditBox.Selection.GetPropertyValue(TextBlock.TextDecorationsProperty) as TextDecorationCollection;
						if (col != null)
						{
							foreach (TextDecoration td in System.Windows.TextDecorations.Underline)
							{
								if (!col.Contains(td))
								{
									bIsInUnderline = false;
									break;
								}
							}
						}
					}
				}

				return bIsInUnderline;
			}
		}
		/// <summary>
		/// Walks up from the caret's paragraph through its parents to the nearest List; only a
		/// Decimal marker counts as ordered, so lists with any other marker style report false.
		/// </summary>
		public bool IsInOrderedList
		{
			get
			{
				bool bIsInOrderedList = false;
				if (HtmlEditBox != null)
				{
					FrameworkContentElement par = HtmlEditBox.CaretPosition.Paragraph;
					List list = null;
					while (par != null)
					{
						if (par is List)
						{
							list = par as List;
							break;
						}
						par = par.Parent as FrameworkContentElement;
					}

					if (list != null)
					{
						if (list.MarkerStyle == TextMarkerStyle.Decimal)
						{
							bIsInOrderedList = true;
						}
					}
				}

				return bIsInOrderedList;
			}
		}
		/// <summary>
		/// Same walk as IsInOrderedList; only a Disc marker counts as unordered.
		/// </summary>
		public bool IsInUnorderedList
		{
			get
			{
				bool bIsInUnorderedList = false;
				if (HtmlEditBox != null)
				{
					FrameworkContentElement par = HtmlEditBox.CaretPosition.Paragraph;
					List list = null;
					while (par != null)
					{
						if (par is List)
						{
							list = par as List;
							break;
						}
						par = par.Parent as FrameworkContentElement;
					}

					if (list != null)
					{
						if (list.MarkerStyle == TextMarkerStyle.Disc)
						{
							bIsInUnorderedList = true;
						}
					}
				}

				return bIsInUnorderedList;
			}
		}
		/// <summary>
		/// True unless a Run touched by the selection has a null or Transparent background; this
		/// mirrors the first pass of ToggleHighlight, so true means the mark button will clear the
		/// highlight.
		/// </summary>
		public bool IsInMark
		{
			get
			{
				bool bIsInMark = false;
				RichTextBox richTextBox = HtmlEditBox;
				if (richTextBox != null)
				{
					TextSelection textSelection = richTextBox.Selection;
					if (textSelection != null && textSelection.Start != null && textSelection.Start.Paragraph != null)
					{
						bIsInMark = true;
						List<Inline> listInlines = GetAllInlinesBetween(richTextBox, textSelection.Start, textSelection.End);
						foreach (Inline inline1 in listInlines)
						{
							Run run = inline1 as Run;
							if (run != null && run.Text != null)
							{
								// find part of this inline that is between start and end
								int iStart = inline1.ContentStart.GetOffsetToPosition(textSelection.Start);
								int iEnd = inline1.ContentStart.GetOffsetToPosition(textSelection.End);

								int iRunLength = run.Text.Length;

								bool bIsPartOfSelection = false;
								// Selection begins before the run and ends after its start, e.g.
								// iStart -3 and iEnd 2.
								if (iStart < 0 && iEnd > 0)
								{
									bIsPartOfSelection = true;
								}
								// Selection lies within the run; an empty selection at the caret
								// also passes, so the caret's own run decides the state.
								if (iStart >= 0 && iEnd <= iRunLength)
								{
									bIsPartOfSelection = true;
								}
								if (iStart >= 0 && iStart < iRunLength)
								{
									bIsPartOfSelection = true;
								}

								if (bIsPartOfSelection && inline1 is Run)
								{
									if (inline1.Background == Brushes.Transparent || inline1.Background == null)
									{
										bIsInMark = false;
										break;
									}
								}
							}
						}
					}
				}

				return bIsInMark;
			}
		}

		#endregion // Properties

		#region Constructor

		public HtmlEditControls()
		{
			InitializeComponent();
		}

		#endregion // Constructor

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion // INotifyPropertyChanged

		#region Button Events

		/// <summary>
		/// Each button runs its command on the box, returns focus to the box so typing continues
		/// there, then refreshes the bound states.
		/// </summary>
		private void ButtonBold_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonBold_Click()");
			if (HtmlEditBox != null)
			{
				EditingCommands.ToggleBold.Execute(null, HtmlEditBox);
				HtmlEditBox.Focus();

				CheckCursorForState();
			}
		}

		private void ButtonItalic_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonItalic_Click()");
			if (HtmlEditBox != null)
			{
				EditingCommands.ToggleItalic.Execute(null, HtmlEditBox);
				HtmlEditBox.Focus();

				CheckCursorForState();
			}
		}

		private void ButtonUnderline_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonUnderline_Click()");
			if (HtmlEditBox != null)
			{
				EditingCommands.ToggleUnderline.Execute(null, HtmlEditBox);
				HtmlEditBox.Focus();

				CheckCursorForState();
			}
		}

		private void ButtonOrderedList_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonOrderedList_Click()");
			if (HtmlEditBox != null)
			{
				// When the extension reports that it did not toggle the selection, the built-in
				// numbering command is used instead.
				if (!HtmlEditBox.ToggleListSelection(RichTextBoxExtensions.ListType.Ordered))
				{
					EditingCommands.ToggleNumbering.Execute(null, HtmlEditBox);
				}
				HtmlEditBox.Focus();

				CheckCursorForState();
			}
		}

		private void ButtonUnordededList_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonUnordededList_Click()");
			if (HtmlEditBox != null)
			{
				// Same fallback as the ordered list, using the built-in bullets command.
				if (!HtmlEditBox.ToggleListSelection(RichTextBoxExtensions.ListType.Unordered))
				{
					EditingCommands.ToggleBullets.Execute(null, HtmlEditBox);
				}
				HtmlEditBox.Focus();

				CheckCursorForState();
			}
		}

		private void ButtonHyperlink_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonHyperlink_Click()");
			if (HtmlEditBox != null)
			{
				AddHTMLLinkCommand(HtmlEditBox);
				HtmlEditBox.Focus();

				CheckCursorForState();
			}
		}

		private void ButtonMark_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonMark_Click()");
			if (HtmlEditBox != null)
			{
				ToggleHighlight(HtmlEditBox);
				HtmlEditBox.Focus();

				CheckCursorForState();

			}
		}

		#endregion // Button Events

		#region Events

		private void HtmlEditBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			if (HtmlEditBox != null)
			{
				CheckCursorForState();
			}
		}

		private void HtmlEditBox_TextChanged(object sender, RoutedEventArgs e)
		{
			if (HtmlEditBox != null)
			{
				CheckCursorForState();
			}
		}

		private void _HtmlEditBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (HtmlEditBox != null)
			{
				CheckCursorForState();
			}
		}

		#endregion // Events

		#region Helper Functions

		private void OnPropertyChanged(string sProperty)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
			}
		}

		/// <summary>
		/// Static, so it works on any RichTextBox passed in; it prefills the dialog from the
		/// selection or an existing hyperlink, then edits that hyperlink in place or inserts a new
		/// one.
		/// </summary>
		public static void AddHTMLLinkCommand(RichTextBox richTextBox)
		{
			if (richTextBox == null)
			{
				Log.e(TAG, "AddHTMLLinkCommand() failed, invalid RichTextBox");
				return;
			}

			Log.d(TAG, "OnAddHTMLLinkCommand()");

			TextSelection textSelection = richTextBox.Selection;
			string sSelectedText = textSelection != null ? textSelection.Text : null;

			Run run = null;
			Hyperlink exisitingLink = null;
			if (textSelection != null)
			{
				// An existing link is found either as the Hyperlink holding the run at the
				// selection start or, in a paragraph with at most two inlines, as the first
				// Hyperlink among them, whose first inline is taken as its text run.
				if (textSelection.Start != null && textSelection.Start.Parent is Run)
				{
					Run runTemp = textSelection.Start.Parent as Run;
					if (runTemp.Parent is Hyperlink)
					{
						exisitingLink = runTemp.Parent as Hyperlink;
						run = runTemp;
					}
				}
				if (exisitingLink == null && textSelection.Start != null && textSelection.Start.Paragraph != null && textSelection.Start.Paragraph.Inlines.Count <= 2)
				{
					foreach (Inline inline in textSelection.Start.Paragraph.Inlines)
					{
						if (inline is Hyperlink)
						{
							exisitingLink = inline as Hyperlink;
							run = exisitingLink.Inlines.FirstInline as Run;
							break;
						}
					}
				}
			}

			DialogTextInput.DialogTextInputParameters parms = new DialogTextInput.DialogTextInputParameters();
			parms.Message = App.GetString("URL");
			parms.Message2 = App.GetString("DisplayText");
			parms.Owner = Window.GetWindow(richTextBox);

			// Selected text always becomes the display text, and becomes the URL too only when
			// Utility.IsURL accepts it.
			if (!string.IsNullOrWhiteSpace(sSelectedText))
			{
				if (Utility.IsURL(sSelectedText))
				{
					parms.Data = sSelectedText;
				}
				parms.Data2 = sSelectedText;
			}

			// An existing link's URL overrides that, and its run text fills the display text when
			// nothing is selected.
			if (exisitingLink != null)
			{
				parms.Data = exisitingLink.NavigateUri?.ToString();
				if (string.IsNullOrWhiteSpace(sSelectedText) && run != null)
				{
					parms.Data2 = run.Text;
				}
				if (parms.Data2 != null)
				{
					parms.Data2 = parms.Data2.Trim();
				}
			}

			var dialogResult = DialogTextInput.Show(parms);
			// Cancelling or leaving the URL blank changes nothing.
			if (dialogResult != null && dialogResult.Result && !string.IsNullOrWhiteSpace(dialogResult.Data))
			{
				Log.d(TAG, "OnAddHTMLLinkCommand() Adding url: " + dialogResult.Data + " [" + dialogResult.Data2 + "]");

				// Editing in place needs both the hyperlink and its text run; if the link's first
				// inline is not a Run, control falls through to inserting a new link.
				if (exisitingLink != null && run != null)
				{
					Log.d(TAG, "Modifying existing link (Existing URL: " + exisitingLink.NavigateUri?.ToString() + ", Existing Name: " + run.Text);
					string sURL = dialogResult.Data;
					if (!sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) && !sURL.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
					{
						sURL = "https://" + sURL;
					}
					sURL = sURL.Replace("\"", "");
					// The Uri is built before anything is assigned, so if its constructor throws,
					// the exception is logged and neither the URL nor the text changes.
					try
					{
						exisitingLink.NavigateUri = new Uri(sURL);
						run.Text = dialogResult.Data2;
					}
					catch (Exception e)
					{
						Log.d(TAG, "AddHTMLLinkCommand()", e);
					}
				}
				else if (!string.IsNullOrWhiteSpace(sSelectedText))
				{
					// With non-blank selected text the link goes into the selection; otherwise
					// AddURL is called without one.
					Log.d(TAG, "Adding link into selection");
					richTextBox.AddURL(dialogResult.Data, dialogResult.Data2, textSelection);
				}
				else
				{
					Log.d(TAG, "Adding link to bottom of control");
					richTextBox.AddURL(dialogResult.Data, dialogResult.Data2);
				}
			}
		}

		/// <summary>
		/// The six names must match the property names exactly, or the bound toolbar states stop
		/// updating.
		/// </summary>
		public void CheckCursorForState()
		{
			if (HtmlEditBox == null)
			{
				return;
			}

			OnPropertyChanged("IsInBold");
			OnPropertyChanged("IsInItalics");
			OnPropertyChanged("IsInUnderline");
			OnPropertyChanged("IsInOrderedList");
			OnPropertyChanged("IsInUnorderedList");
			OnPropertyChanged("IsInMark");
		}

		/// <summary>
		/// If every selected run is already highlighted the background is cleared; otherwise all
		/// selected runs become yellow.
		/// </summary>
		private void ToggleHighlight(RichTextBox richTextBox)
		{
			Log.d(TAG, "ToggleHighlight()");

			TextSelection textSelection = richTextBox.Selection;
			if (textSelection != null && textSelection.Start != null && textSelection.Start.Paragraph != null)
			{
				// Stays true only while every selected run has a non-transparent background; that
				// case picks a null brush and removes the highlight.
				bool bIsBackgroundTransparent = true;
				bool boolAddDummySpace = false;
				if (textSelection.Text == null || textSelection.Text.Length == 0)
				{
					boolAddDummySpace = true;
				}

				// Check if all inlines within selection are already highlighted
				List<Inline> listInlines = GetAllInlinesBetween(richTextBox, textSelection.Start, textSelection.End);
				foreach (Inline inline1 in listInlines)
				{
					Run run = inline1 as Run;
					if (run != null && run.Text != null)
					{
						// find part of this inline that is between start and end
						int iStart = inline1.ContentStart.GetOffsetToPosition(textSelection.Start);
						int iEnd = inline1.ContentStart.GetOffsetToPosition(textSelection.End);

						int iRunLength = run.Text.Length;

						bool bIsPartOfSelection = false;
						if (iStart < 0 && iEnd > 0)
						{
							bIsPartOfSelection = true;
						}
						if (iStart >= 0 && iEnd <= iRunLength)
						{
							bIsPartOfSelection = true;
						}
						if (iStart >= 0 && iStart < iRunLength)
						{
							bIsPartOfSelection = true;
						}

						if (bIsPartOfSelection && inline1 is Run)
						{
							if (inline1.Background == Brushes.Transparent || inline1.Background == null)
							{
								bIsBackgroundTransparent = false;
								break;
							}
						}
					}
				}

				// split runs at edge of selection
				List<KeyValuePair<Inline, List<Run>>> listSplitRuns = new List<KeyValuePair<Inline, List<Run>>>();

				Run runLast = null;
				List<Run> listMiddleRuns = new List<Run>();
				Brush brush = bIsBackgroundTransparent ? null : Brushes.Yellow;
				foreach (Inline inline1 in listInlines)
				{
					Run run = inline1 as Run;
					if (run != null)
					{
						// find part of this inline that is between start and end
						int iStart = inline1.ContentStart.GetOffsetToPosition(textSelection.Start);
						int iEnd = inline1.ContentStart.GetOffsetToPosition(textSelection.End);

						int iRunLength = run.Text.Length;

						bool bIsPartOfSelection = false;
						if (iStart < 0 && iEnd > 0)
						{
							bIsPartOfSelection = true;
						}
						if (iStart >= 0 && iEnd <= iRunLength)
						{
							bIsPartOfSelection = true;
						}
						if (iStart >= 0 && iStart < iRunLength)
						{
							bIsPartOfSelection = true;
						}

						if (bIsPartOfSelection)
						{
							// Clamp to the run, so a run the selection fully spans ends up as 0 to
							// its length and is painted whole.
							if (iStart < 0)
							{
								iStart = 0;
							}
							if (iEnd > iRunLength)
							{
								iEnd = iRunLength;
							}

							if (iStart == 0 && iEnd == iRunLength)
							{
								// if whole thing in just change the backgorund (if we change the text, headaches get worse
								inline1.Background = brush;
							}
							else
							{
								// The middle piece of every run split is collected, and each gets
								// the brush after the new runs are inserted.
								List<Run> listNewRuns = SplitRun(run, iStart, iEnd - iStart, out runLast);
								// Null comes back here only for a run with empty text, since the
								// whole-run case is handled above; that run is then treated as the
								// middle piece. Example: run "Hello" with offsets 1 and 3 splits
								// into "H", "el", "lo", and "el" is collected as the middle.
								if (listNewRuns != null)
								{
									listSplitRuns.Add(new KeyValuePair<Inline, List<Run>>(run, listNewRuns));
								}
								else
								{
									runLast = run;
								}
								listMiddleRuns.Add(runLast);
							}
						}
					}
				}

				// Each original run is replaced in place: the first piece goes before it, each
				// later piece after the previous one, and only then is the original removed,
				// keeping the before, middle, after order.
				foreach (KeyValuePair<Inline, List<Run>> kv in listSplitRuns)
				{
					Inline inlineBefore = kv.Key;
					Inline inlineAfter = null;
					foreach (Run run in kv.Value)
					{
						if (inlineAfter != null)
						{
							// InsertAfter and InsertBefore work on the inlines that hold the
							// original run, whichever paragraph that is.
							kv.Key.SiblingInlines.InsertAfter(inlineAfter, run);
						}
						else
						{
							kv.Key.SiblingInlines.InsertBefore(inlineBefore, run);
						}

						// Do not change to it background, this causes runs to merge, resulting in double spaces

						inlineAfter = run;
					}

					kv.Key.SiblingInlines.Remove(kv.Key);
				}

				// The middle of each split run gets the brush only after it is in the
				// document; the outer pieces keep the source run's background.
				if (runLast != null)
				{
					// Runs covered whole were painted in the loop above; this paints only split or
					// empty middle pieces.
					foreach (Run runMiddle in listMiddleRuns)
					{
						runMiddle.Background = brush;
					}

					// With an empty selection the split leaves a zero-length middle run at the
					// caret, and the caret is moved one position forward.
					if (boolAddDummySpace)
					{
						richTextBox.CaretPosition = richTextBox.CaretPosition.GetPositionAtOffset(1, LogicalDirection.Forward);
					}
				}
			}
		}

		// Split one run into up to three runs (before, middle, after), with parameters
		private List<Run> SplitRun(Run run, int iStartPos, int iLength, out Run runMiddle)
		{
			// Pieces come from CreateRunCopy; iLength is clamped to the text length, and null is
			// returned with runMiddle null for a null or empty run or a span covering the whole
			// run. Example: "Hello", start 0, length 2 gives "He" as the middle and "llo" after
			// it.
			runMiddle = null;
			if (run == null)
			{
				return null;
			}
			if (run.Text == null || run.Text.Length == 0)
			{
				return null;
			}
			if (iLength > run.Text.Length)
			{
				iLength = run.Text.Length;
			}

			List<Run> listSplitRuns = new List<Run>();
			if (iStartPos == 0 && iLength == run.Text.Length)
			{
				listSplitRuns = null;
			}
			else
			{
				if (iStartPos > 0)
				{
					listSplitRuns.Add(CreateRunCopy(run, run.Text.Substring(0, iStartPos)));
				}

				runMiddle = CreateRunCopy(run, run.Text.Substring(iStartPos, iLength));
				listSplitRuns.Add(runMiddle);

				if (iStartPos + iLength < run.Text.Length)
				{
					listSplitRuns.Add(CreateRunCopy(run, run.Text.Substring(iStartPos + iLength)));
				}
			}

			return listSplitRuns;
		}

		/// <summary>
		/// Only font weight, font style, cloned text decorations and background are copied; other
		/// properties set directly on the source run are not carried over.
		/// </summary>
		private Run CreateRunCopy(Run run, string sText)
		{
			if (run == null)
			{
				return null;
			}

			Run runNew = new Run();
			runNew.FontWeight = run.FontWeight;
			runNew.FontStyle = run.FontStyle;
			foreach (TextDecoration td in run.TextDecorations)
			{
				runNew.TextDecorations.Add(td.Clone());
			}
			runNew.Background = run.Background;
			runNew.Text = sText;

			return runNew;
		}

		// Collects the inlines of the paragraphs from start to end, in document order
		private List<Inline> GetAllInlinesBetween(RichTextBox richTextBox, TextPointer start, TextPointer end)
		{
			// iPhase is 0 before the start paragraph, 1 while collecting and 2 once the end
			// paragraph is done; only Paragraph and List blocks are visited, and only each
			// paragraph's direct inlines are listed, so a run nested in a span or hyperlink
			// appears only as its containing inline.
			List<Inline> result = new List<Inline>();
			int iPhase = 0;
			foreach (Block block in richTextBox.Document.Blocks)
			{
				GetAllInlinesBetween(richTextBox, start, end, result, block, ref iPhase);
				if (iPhase == 2)
				{
					break;
				}
			}
			return result;
		}

		private void GetAllInlinesBetween(RichTextBox richTextBox, TextPointer start, TextPointer end, List<Inline> listResult, Block block, ref int iPhase)
		{
			if (block is Paragraph)
			{
				GetAllInlinesBetween(richTextBox, start, end, listResult, block as Paragraph, ref iPhase);
			}
			else if (block is List)
			{
				GetAllInlinesBetween(richTextBox, start, end, listResult, block as List, ref iPhase);
			}
		}

		private void GetAllInlinesBetween(RichTextBox richTextBox, TextPointer start, TextPointer end, List<Inline> listResult, List list, ref int iPhase)
		{
			// Recursing into each item's blocks walks nested lists too; the break leaves only the
			// inner loop, but the paragraph overload returns at once in phase 2.
			foreach (ListItem listItem in list.ListItems)
			{
				foreach (Block block in listItem.Blocks)
				{
					GetAllInlinesBetween(richTextBox, start, end, listResult, block, ref iPhase);
					if (iPhase == 2)
					{
						break;
					}
				}
			}
		}

		private void GetAllInlinesBetween(RichTextBox richTextBox, TextPointer start, TextPointer end, List<Inline> listResult, Paragraph paragraph, ref int iPhase)
		{
			if (iPhase == 2)
			{
				return;
			}

			// Needs start.Paragraph to be non-null, which both callers check; whole paragraphs are
			// collected, including inlines before the selection, which is why callers filter by
			// offsets.
			if (iPhase == 0 && start.Paragraph.Equals(paragraph))
			{
				iPhase = 1;
			}

			if (iPhase == 1)
			{
				foreach (Inline inline in paragraph.Inlines)
				{
					listResult.Add(inline);
				}
			}

			// The end paragraph's inlines are added before the phase switches, so it is included.
			if (end.Paragraph != null && end.Paragraph.Equals(paragraph))
			{
				// Stop here
				iPhase = 2;
			}
		}

		#endregion // Helper Functions

	}
}

/*
 * Edits one text template in a dialog. ShowAsDialog opens the page with a file path as a
 * parameter, OnLoaded reads that path back, and LoadRecord replaces the bound TemplateFile when
 * the file exists; otherwise the empty default record stays bound. OK saves through SaveRecord,
 * which asks for a path when the record has none, and then closes the host window, while Cancel
 * and Escape close without saving. A context menu of contact fields, built once, inserts a
 * bracketed field token at the caret of whichever TextBox opened it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using static QuaviRex.Helpers.TemplateHelper;


namespace QuaviRex.Pages.TemplatePages
{
	/// <summary>
	/// Interaction logic for TemplateEditPage.xaml
	/// </summary>
	public partial class TemplateEditPage : BasePage
	{
		private const String TAG = "TemplateEditPage";
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TemplatePages/TemplateEditPage.xaml", UriKind.Relative);

		private ContextMenu _FieldContextMenu;

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override TopBarControl TopBarControl { get { return null; } }
		protected override String PageDisplayName { get { return App.GetString("Templates"); } }

		/// <summary>
		/// Starts as an empty template so the bindings have a target when no file is given.
		/// Replacing this property raises no change notification, so any replacement must also
		/// reset DataContext, as LoadRecord does.
		/// </summary>
		public TemplateHelper.TemplateFile Record { get; set; } = new TemplateHelper.TemplateFile();

		public TemplateEditPage()
		{
			InitializeComponent();
			this.DataContext = Record;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			String sFileName = null;

			if ((Parameters != null) && (Parameters.Contains(PARAMETER_NAME)))
				sFileName = Parameters[PARAMETER_NAME] as String;
			LoadRecord(sFileName);
			TextBoxSubject.Focus();
		}

		private void LoadRecord(String sFileName)
		{
			// A null or missing path leaves the new, unsaved record in place, and SaveRecord later
			// asks for a file name for it.
			if ((sFileName != null) && System.IO.File.Exists(sFileName))
			{
				Record = new TemplateHelper.TemplateFile(sFileName);
				Record.Load();
				this.DataContext = Record;
			}
		}

		private void SaveRecord()
		{
			// If the user cancels the save prompt, the name stays blank and nothing is written.
			if (String.IsNullOrWhiteSpace(Record.FileName))
			{
				Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
				dlg.DefaultExt = ".txt";
				dlg.Filter = "Text Files (*.txt)|*.txt";
				dlg.InitialDirectory = App.TemplatesPath;
				if (dlg.ShowDialog().GetValueOrDefault())
					Record.FileName = dlg.FileName;
				if (String.IsNullOrWhiteSpace(Record.FileName))
					return;
			}
			Record.Save();
		}

		private void Close()
		{
			ParentWindow.Close();
		}


		public static Size DefaultSize { get { return new Size(700, 600); } }

		public static void ShowAsDialog(Window owner, String sFileName)
		{
			Size size = DefaultSize;
			// DefaultSize is 700 by 600, both positive, so this resolves to SizeToContent.Manual.
			// A zero width or height would let the window size itself along that axis.
			SizeToContent sizeToContent = (size.Width > 0) && (size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;
			PageParameters parameters = new PageParameters();
			parameters[PARAMETER_IS_DIALOG] = (long)1;
			parameters[PARAMETER_NAME] = sFileName;
			DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("Templates"), parameters, sizeToContent, size, null);
			if (owner != null)
				dialog.Owner = owner;
			else if (App.CurrentApp.MainWindow != null)
				dialog.Owner = App.CurrentApp.MainWindow;
			dialog.CenterWindowIfNearEdge = true;
			dialog.ShowInTaskbar = true;
			dialog.HideTitleBarOnDeactivate = false;
			dialog.ShowDialog();
		}


		private void SaveCancelMoreControl_OK(object sender, RoutedEventArgs e)
		{
			// Close runs whether or not SaveRecord wrote the file, so cancelling the save prompt
			// also closes the editor.
			SaveRecord();
			Close();
		}

		private void SaveCancelMoreControl_Cancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void BasePage_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				OnEscape();
				e.Handled = true;
			}
		}

		protected void OnEscape()
		{
			Close();
		}

		public ContextMenu FieldContextMenu
		{
			get
			{
				// Built on first use and cached, so every TextBox that uses this menu shares one
				// set of items.
				if (_FieldContextMenu == null)
				{
					_FieldContextMenu = new ContextMenu();
					foreach (TemplateField field in TemplateHelper.ContactFields)
						AddFieldToContextMenu(_FieldContextMenu, field.Field, field.DisplayName);
				}
				return _FieldContextMenu;
			}
		}
		private void AddFieldToContextMenu(ContextMenu contextMenu, String sField, String sDisplayName)
		{
			if (contextMenu == null)
				return;
			if (String.IsNullOrWhiteSpace(sField))
				return;
			MenuItem item = new MenuItem();
			item.Header = sDisplayName;
			item.Click += ItemFieldContextMenu_Click;
			item.Tag = sField;
			contextMenu.Items.Add(item);
		}
		private void ItemFieldContextMenu_Click(object sender, RoutedEventArgs e)
		{
			TextBox textBox = null;
			ContextMenu contextMenu = null;
			MenuItem item = null;
			String sField = null;

			item = sender as MenuItem;
			if (item != null)
			{
				sField = item.Tag as String;
				// The menu is found as the item's parent, and the target is the control it was
				// opened on. Nothing happens if the menu was opened on anything other than a
				// TextBox.
				contextMenu = item.Parent as ContextMenu;
			}
			if (contextMenu != null)
				textBox = contextMenu.PlacementTarget as TextBox;
			if (textBox != null)
				AddFieldToTextBox(textBox, sField);
		}
		private void AddFieldToTextBox(TextBox textBox, String sField)
		{
			if (textBox == null)
				return;
			if (String.IsNullOrWhiteSpace(sField))
				return;

			String sBeforeCaret = null;
			String sAfterCaret = null;
			String sEntireString = null;
			int nFirstSelectedCharIndex = 0;

			// Text is split at the caret. Any selected text is kept rather than replaced, because
			// it falls into the part after the caret.
			if (textBox.SelectionStart >= 0)
			{
				sBeforeCaret = textBox.Text.Substring(0, textBox.SelectionStart);
				sAfterCaret = textBox.Text.Substring(textBox.SelectionStart);
			}
			else
			{
				sBeforeCaret = "";
				sAfterCaret = textBox.Text;
			}

			sEntireString = sBeforeCaret;
			// A space is added only where the neighbouring character is not already whitespace.
			// For example, "Hello world" with the caret at 5 and the field Name gives "Hello" + "
			// " + "[Name]" with caret index 12. Then " world" already starts with a space, so the
			// result is "Hello [Name] world".
			if ((sEntireString.Length > 0) && !Char.IsWhiteSpace(sEntireString[sEntireString.Length - 1]))
				sEntireString += " ";
			sEntireString = sEntireString + "[" + sField + "]";
			// The caret lands just after the closing bracket, before any space added after it.
			nFirstSelectedCharIndex = sEntireString.Length;
			if ((!String.IsNullOrEmpty(sAfterCaret)) && (!Char.IsWhiteSpace(sAfterCaret[0])))
				sEntireString += " ";
			sEntireString += sAfterCaret;
			textBox.Text = sEntireString;
			textBox.SelectionStart = nFirstSelectedCharIndex;
		}
	}
}

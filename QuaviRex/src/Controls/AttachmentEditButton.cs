/*
 * Lets the user attach files and open them. The control serves its own AttachmentList collection:
 * it adds one item for each file picked in a multi-select open dialog, and it marks items as
 * deleted instead of removing them. It sets itself as its DataContext, so its XAML can bind to
 * AttachmentList and to the two context-menu commands the constructor creates. Hyperlink clicks
 * and the Open command pass a path resolved by App.GetAttachmentPath to the shell, and failures
 * there are logged rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows;
using QuaviRex.Helpers;

namespace QuaviRex.Controls
{
	public partial class AttachmentEditButton : UserControl, INotifyPropertyChanged
	{
		const string TAG = "AttachmentEditButton";


		/// <summary>
		/// Holds the items the control shows. It defaults to null, so a collection must be bound or
		/// set before files are added, because ButtonAddAttachment_Click calls Add on it directly.
		/// </summary>
		public ObservableCollection<AttachmentItem> AttachmentList
		{
			get { return (ObservableCollection<AttachmentItem>)GetValue(AttachmentListProperty); }
			set { SetValue(AttachmentListProperty, value); }
		}
		public static readonly DependencyProperty AttachmentListProperty =
			DependencyProperty.Register("AttachmentList", typeof(ObservableCollection<AttachmentItem>), typeof(AttachmentEditButton), new PropertyMetadata(null));


		public event PropertyChangedEventHandler PropertyChanged;

		public ICommand OpenCommand { get; set; }

		public ICommand OpenFolderCommand { get; set; }

		public AttachmentEditButton()
		{
			InitializeComponent();

			// Binding to the control itself lets the XAML reach OpenCommand, OpenFolderCommand and
			// AttachmentList without a separate view model.
			DataContext = this;

			// Each ContextMenuCommand passes its execution to a handler below, which reads the
			// clicked attachment from DataContextOfItem.
			ContextMenuCommand commandOpen = new ContextMenuCommand();
			commandOpen.ExecuteCommand += new ContextMenuCommand.ContextMenuCommandEventHandler(CommandOpen_ExecuteCommand);
			OpenCommand = commandOpen;

			ContextMenuCommand commandOpenFolder = new ContextMenuCommand();
			commandOpenFolder.ExecuteCommand += new ContextMenuCommand.ContextMenuCommandEventHandler(CommandOpenFolder_ExecuteCommand);
			OpenFolderCommand = commandOpenFolder;
		}


		protected void OnPropertyChanged(string sProperty)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
		}
		

		private void ButtonAddAttachment_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.DefaultExt = "*.*";
			dialog.Filter = "All Files (*.*)|*.*";
			dialog.Multiselect = true;

			if (dialog.ShowDialog() == true)
			{
				foreach (var s in dialog.FileNames)
				{
					// New files get ID 0 and, since no name is passed, take their file name as
					// Name; picking the same file twice adds two items.
					AttachmentList.Add(new AttachmentItem(0, s));
				}
			}
		}

		private void ButtonAttachmentItemDelete_Click(object sender, RoutedEventArgs e)
		{
			AttachmentItem item = ((FrameworkElement)sender).DataContext as AttachmentItem;
			if (item != null)
				item.Deleted = true;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			string s = e != null && e.Uri != null ? App.GetAttachmentPath(e.Uri.ToString()) : null;
			string saf = e.Uri.ToString();
			if (saf != null && saf.StartsWith("file:///", StringComparison.InvariantCultureIgnoreCase))
				saf = saf.Substring(8);

			try
			{
				Log.d(TAG, "OpenAttachment(" + e.Uri?.ToString() + ")");
				// The resolved path is tried before the stripped URI; if neither exists, nothing
				// starts and only a log line is written.
				if(File.Exists(s) == true)
					Process.Start(s);
				else if(File.Exists(saf) == true)
					Process.Start(saf);
				else
				{
					Log.d(TAG, "OpenAttachment() file not found");
				}
			}
			catch (Exception ex0)
			{
				try
				{
					Log.d(TAG, "OpenAttachment(), trying alternate open", ex0);
					ProcessStartInfo info = null;
					if(File.Exists(s) == true)
						info = new ProcessStartInfo(s);
					else if(File.Exists(saf) == true)
						info = new ProcessStartInfo(saf);
					else
						info = new ProcessStartInfo(s);

					// When the direct start failed and no open verb is listed, the openas verb
					// asks Windows to offer an Open With choice.
					if (info.Verbs == null || info.Verbs.Contains("open") == false)
						info.Verb = "openas";

					Process.Start(info);
				}
				catch (Exception ex)
				{
					Log.e(TAG, "OpenAttachment()", ex);
				}
			}
			// Marking the event handled keeps the Hyperlink from navigating on its own after the
			// file has gone to the shell.
			e.Handled = true;
		}


		private void CommandOpen_ExecuteCommand(object sender, ContextMenuCommand.ContextMenuCommandEventArgs e)
		{
			AttachmentItem attachment = e.DataContextOfItem as AttachmentItem;
			if (attachment == null)
				return;

			try
			{
				// FilePath is resolved as in hyperlink navigation, but without the raw-path
				// fallback or the openas retry.
				Process.Start(App.GetAttachmentPath(attachment.FilePath));
			}
			catch (Exception ex)
			{
				Log.e(TAG, "CommandOpen()", ex);
			}
		}

		private void CommandOpenFolder_ExecuteCommand(object sender, ContextMenuCommand.ContextMenuCommandEventArgs e)
		{
			AttachmentItem attachment = e.DataContextOfItem as AttachmentItem;
			if (attachment == null)
				return;

			// Opens the attachment folder as a whole, not the item's own location; the item is
			// used only for the null check.
			Process.Start(App.AttachmentPath);
		}
	}

	public partial class AttachmentEditButton
	{
		/// <summary>
		/// One attachment row. Deleted is the only property that raises PropertyChanged, so
		/// changing ID, Name or FilePath after binding does not refresh the view.
		/// </summary>
		public class AttachmentItem : INotifyPropertyChanged
		{
			private bool _Deleted;

			public long ID { get; set; }

			public string Name { get; set; }

			public string FilePath { get; set; }

			public bool Deleted
			{
				get
				{
					return _Deleted;
				}
				set
				{
					_Deleted = value;
					OnPropertyChanged("Deleted");
				}
			}

			public AttachmentItem(long lID, string sFilePath, string sName = null)
			{
				ID = lID;
				FilePath = sFilePath;
				// A blank or whitespace name falls back to the last path segment, so
				// C:\docs\plan.pdf gives plan.pdf.
				if(string.IsNullOrWhiteSpace(sName))
					Name = Path.GetFileName(sFilePath);
				else
					Name = sName;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged(string sProperty)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
			}
		}
	}
}

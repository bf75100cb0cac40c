/*
 * Modal list dialog for choosing several items from Options, with the items in Selected
 * preselected when the window loads. Show<T> fills both lists, blocks until the window closes and
 * copies the final Selected into a new List<T>. OK replaces Selected with the list view's selected
 * items, while Cancel and Escape set it to null, which Show<T> passes back as a null result.
 */
using QuaviRex.Prefs;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    public partial class DialogMultiSelect : BaseDialog
    {
        private const string TAG = "DialogMultiSelect";


        /// <summary>
        /// Both are untyped IList so the dialog works for any item type; Show&lt;T&gt; casts the
        /// items back to T.
        /// </summary>
        public IList Options { get; set; }
        /// <summary>
        /// Holds the preselection on entry and the outcome on close: the list view's selection
        /// after OK, null after Cancel or Escape.
        /// </summary>
        public IList Selected { get; set; }


        public DialogMultiSelect()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void AcrylicWindow_Loaded (object sender, RoutedEventArgs e)
        {
            // The floating theme is always passed through GetNonTransparentTheme before its
            // resources are loaded into this window.
            GeneralPrefs.ThemeOption theme = GeneralPrefs.GetNonTransparentTheme (App.Prefs.General.ThemeFloating);
            App.CurrentApp.LoadTheme (theme, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, this.Resources, true);

            if (Selected != null)
            {
                foreach (var obj in Selected)
                {
                    this.ListViewOptions.SelectedItems.Add (obj);
                }
            }
        }

        private void AcrylicWindow_Unloaded (object sender, RoutedEventArgs e)
        {

        }

        private void ListView_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {

        }

        static public List<T> Show<T> (List<T> options, List<T> listSelected, Window windowOwner)
        {
            List<T> listSelectedRet = null;
            DialogMultiSelect dialog = new DialogMultiSelect();
            if (windowOwner != null)
            {
                dialog.Owner = windowOwner;
            }
            dialog.Options = options;
            dialog.Selected = listSelected;
            dialog.ShowDialog();

            // Selected is null after Cancel or Escape, which gives a null return; after OK it is
            // the ListView's SelectedItems, copied here into a new list. If the window is closed
            // some other way, Selected still holds listSelected, and those items are returned.
            if (dialog.Selected != null)
            {
                listSelectedRet = new List<T>();
                foreach (var obj in dialog.Selected)
                {
                    // Throws InvalidCastException if an item is not a T.
                    listSelectedRet.Add ((T)obj);
                }
            }

            return listSelectedRet;
        }

        private void SaveCancelMoreControl_Cancel (object sender, RoutedEventArgs e)
        {
            this.Selected = null;
            this.Close();
        }

        private void SaveCancelMoreControl_OK (object sender, RoutedEventArgs e)
        {
            // Keeps a reference to the list view's SelectedItems collection rather than a copy;
            // Show<T> copies it as soon as ShowDialog returns.
            this.Selected = this.ListViewOptions.SelectedItems;
            this.Close();
        }

        private void AcrylicWindow_PreviewKeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Same outcome as Cancel: Selected becomes null, so Show<T> returns null.
                this.Selected = null;
                this.Close();
            }
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    // This button places the button's ContextMenu where the tag was (or, where another context menu was which was adjusted around, so it won't go off-screen
    public class ButtonContextMenu : Button
    {
        /// <summary>
        /// Opens the button's context menu on left click instead of only on right click.
        /// </summary>
        public ButtonContextMenu()
        {
            this.Click += new System.Windows.RoutedEventHandler(this.ButtonContextMenu_Click);
        }

        void ButtonContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // An empty menu is filled from Tag, which must then be an IList; a missing ContextMenu
            // is created first.
            if (this.ContextMenu == null) this.ContextMenu = new ContextMenu();
            if (this.ContextMenu.Items.Count == 0) SetContextMenuFromTag();
            // The system menu drop alignment is forced to false only while the menu opens, then
            // put back to the value it had.
            bool bSetting = AdjustDropAlignment(false);
            if (this.ContextMenu != null) this.ContextMenu.IsOpen = true;
            AdjustDropAlignment(bSetting);
            e.Handled = true;
        }

        // for embedding in a SqlDataGrid's IsEditing cell, which don't display well below the alumni grid, but somewhere in the middle
        private void SetContextMenuFromTag()
        {
            if (this.ContextMenu.Items.Count == 0)
            {
                foreach (object o in (IList)this.Tag)
                {
                    this.ContextMenu.Items.Add(o);
                }
                this.ContextMenu.DataContext = this.DataContext;
            }
        }

        bool AdjustDropAlignment(bool bValue)
        {
            // #1: Pop the menu Up
            FieldInfo field = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            // The value read before the private field is overwritten is what gets restored
            // afterwards.
            bool bOrig = SystemParameters.MenuDropAlignment;
            // Writes a private static field through reflection, so the change affects all menus in
            // the process until restored.
            field.SetValue(null, bValue);
            return bOrig;
        }

    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuaviRex.Pages;
using QuaviRex.Pages.SettingPages;
using static QuaviRex.Database.Userfields;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Edits one custom field (1-20) of a contact: its label and its value, typed in or picked
    /// from the field's drop-down choices. The drop-down ends with a "manage" entry that opens
    /// the field's settings; ManageCompleted tells the page to read the choices again.
    /// </summary>
    public class UserFieldEditControl : UserControl
    {
        public static readonly DependencyProperty UserIndexProperty = DependencyProperty.Register("UserIndex", typeof(int), typeof(UserFieldEditControl), new PropertyMetadata(0, OnFieldChanged));
        public int UserIndex
        {
            get { return (int)GetValue(UserIndexProperty); }
            set { SetValue(UserIndexProperty, value); }
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(UserFieldEditControl), new PropertyMetadata(null));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(UserFieldEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The types of fields 1-20 (index 0 is field 1).</summary>
        public static readonly DependencyProperty FieldTypesProperty = DependencyProperty.Register("FieldTypes", typeof(List<FieldType>), typeof(UserFieldEditControl), new PropertyMetadata(null, OnFieldChanged));
        public List<FieldType> FieldTypes
        {
            get { return (List<FieldType>)GetValue(FieldTypesProperty); }
            set { SetValue(FieldTypesProperty, value); }
        }

        /// <summary>The drop-down choices of fields 1-20 (index 0 is field 1).</summary>
        public static readonly DependencyProperty FieldValuesProperty = DependencyProperty.Register("FieldValues", typeof(List<List<string>>), typeof(UserFieldEditControl), new PropertyMetadata(null, OnFieldChanged));
        public List<List<string>> FieldValues
        {
            get { return (List<List<string>>)GetValue(FieldValuesProperty); }
            set { SetValue(FieldValuesProperty, value); }
        }

        public event EventHandler ManageCompleted;

        private readonly DockPanel _Panel = new DockPanel();

        public UserFieldEditControl()
        {
            TextBlock label = new TextBlock() { Width = 120, VerticalAlignment = VerticalAlignment.Center };
            label.SetBinding(TextBlock.TextProperty, new Binding("Label") { Source = this });
            DockPanel.SetDock(label, Dock.Left);
            _Panel.Children.Add(label);
            Content = _Panel;
            UpdateEditor();
        }

        private static void OnFieldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UserFieldEditControl)?.UpdateEditor();
        }

        /// <summary>
        /// A drop-down field gets an editable list of its choices and the manage entry; other
        /// fields a text box (several lines for a multi-line field).
        /// </summary>
        private void UpdateEditor()
        {
            if (_Panel.Children.Count > 1)
                _Panel.Children.RemoveAt(1);
            int i = UserIndex - 1;
            FieldType type = FieldTypes != null && i >= 0 && i < FieldTypes.Count ? FieldTypes[i] : FieldType.Text;
            Control editor;
            if (type == FieldType.Dropdown)
            {
                ComboBox comboBox = new ComboBox() { IsEditable = true };
                if (FieldValues != null && i >= 0 && i < FieldValues.Count && FieldValues[i] != null)
                    foreach (string sValue in FieldValues[i])
                        comboBox.Items.Add(sValue);
                comboBox.Items.Add(new ComboBoxItem() { Content = App.GetString("Manage"), Tag = BaseEditPage.OPTION_MANAGE });
                comboBox.SetBinding(ComboBox.TextProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
                editor = comboBox;
            }
            else
            {
                TextBox textBox = new TextBox();
                if (type == FieldType.MultiLineText)
                {
                    textBox.AcceptsReturn = true;
                    textBox.TextWrapping = TextWrapping.Wrap;
                }
                textBox.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                editor = textBox;
            }
            _Panel.Children.Add(editor);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (!(comboBox?.SelectedItem is ComboBoxItem item) || !(item.Tag is long) || (long)item.Tag != BaseEditPage.OPTION_MANAGE)
                return;
            // The manage entry is no value: the text typed or picked before stays.
            string sValue = Value;
            comboBox.SelectedItem = null;
            Value = sValue;

            long lUserFieldID = 0;
            using (DataTable dt = App.DB.Userfields.GetRecords(Fields.USERINDEX + "=?", new string[] { UserIndex.ToString() }))
            {
                if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][Fields.ID] is long lID)
                    lUserFieldID = lID;
            }
            FieldType fieldType;
            string sDroplistValues;
            if (lUserFieldID != 0 && UserFieldsEditPage.ShowAsDialog(Window.GetWindow(this), lUserFieldID, out fieldType, out sDroplistValues))
                ManageCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Restricts a data grid text column's editing TextBox to whole numbers between MinValue and
 * MaxValue, which default to the full Int64 range. When a cell enters edit mode, a keystroke check
 * and a text-changed clamp are hooked onto its TextBox. While typing, values above MaxValue and
 * negative values below MinValue are replaced, and on commit any parsed value below MinValue is
 * raised. With MinValue 10 and MaxValue 100, typing 150 shows 100, while 5 stays until commit
 * turns it into 10.
 */
using QuaviRex.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviRex.Controls
{
  public class DataGridNumberColumn : DataGridTextColumn
  {
    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
      "MinValue",
      typeof(long),
      typeof(DataGridNumberColumn),
      new PropertyMetadata(Int64.MinValue));

    public long MinValue
    {
      get { return (long)GetValue(MinValueProperty); }
      set { SetValue(MinValueProperty, value); }
    }

    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
      "MaxValue",
      typeof(long),
      typeof(DataGridNumberColumn),
      new PropertyMetadata(Int64.MaxValue));

    public long MaxValue
    {
      get { return (long)GetValue(MaxValueProperty); }
      set { SetValue(MaxValueProperty, value); }
    }

    protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
    {
      (editingElement as TextBox).PreviewTextInput += TextBox_PreviewTextInput;
      (editingElement as TextBox).TextChanged += TextBox_TextChanged;
      return base.PrepareCellForEdit(editingElement, editingEventArgs);
    }

    protected override bool CommitCellEdit(FrameworkElement editingElement)
    {
      TextBox textBox = editingElement as TextBox;
      long lValue;
      // Raises a parsed value below MinValue before the base commit writes it; text that does not
      // parse reaches the base commit as it is.
      if (textBox != null && Int64.TryParse(textBox.Text, out lValue) && lValue < MinValue)
      {
        textBox.Text = MinValue.ToString();
      }
      return base.CommitCellEdit(editingElement);
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      long lValue = 0;

      try
      {
        TextBox textBoxChanged = e.Source as TextBox;

        // Convert throws on empty or non-numeric text, such as a lone minus sign. The empty catch
        // swallows that and leaves the text as typed.
        lValue = Convert.ToInt64(textBoxChanged.Text);
        long lOriginalValue = lValue;

        // A non-negative value below MinValue may still grow as digits are typed, so it is
        // raised to MinValue when the edit is committed instead.
        if (lValue < MinValue && lValue < 0)
        {
          lValue = MinValue;
        }

        if (lValue > MaxValue)
        {
          lValue = MaxValue;
        }

        // Writing only when clamping changed the value matters because setting Text raises
        // TextChanged again; that second pass parses an in-range value and stops.
        if (lOriginalValue != lValue)
        {
          textBoxChanged.Text = lValue.ToString();
          e.Handled = true;
        }
      }
      catch
      {
      }
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Keystrokes are checked against the full Int64 range here; the column's own limits are
      // applied by the text-changed clamp and at commit.
      TextBoxExtensions.VerifyNumber((TextBox)e.Source, e, Int64.MinValue, Int64.MaxValue);
    }
  }
}

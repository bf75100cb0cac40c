/*
 * Chooses between two templates for a combo box entry by walking up the visual tree from its
 * container. Meeting a ComboBoxItem first returns DropdownItemTemplate; meeting the ComboBox
 * itself, or running out of parents, returns SelectedItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
  public class ComboMultiLineDataTemplateSelector : DataTemplateSelector
  {
    public DataTemplate SelectedItemTemplate { get; set; }
    public DataTemplate DropdownItemTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {

      DependencyObject parentObj = container;
      while ((parentObj != null) && (!(parentObj is ComboBoxItem)) && (!(parentObj is ComboBox)))
      {
        parentObj = VisualTreeHelper.GetParent(parentObj);
      }

      if (parentObj is ComboBoxItem)
      {
        return DropdownItemTemplate;
      }
      else
      {
        return SelectedItemTemplate;
      }
    }
  }
}

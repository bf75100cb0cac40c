/*
 * Picks a data template for autocomplete entries from the Lines setting alone. A value of 1
 * selects Line1Template, and any other value, including the default 3, selects Line3Template,
 * whatever the item is.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
	public class TemplateAutoCompleteItemSelector : DataTemplateSelector
	{
		public DataTemplate Line1Template { get; set; }

		public DataTemplate Line3Template { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			DependencyObject parent = VisualTreeHelper.GetParent(container);
			while (parent is AutoCompleteTextBox == false && parent != null)
				parent = VisualTreeHelper.GetParent(parent);

			if (Lines == 1)	
				return Line1Template;

			return Line3Template;
		}

		public int Lines { get; set; } = 3;
	}
}

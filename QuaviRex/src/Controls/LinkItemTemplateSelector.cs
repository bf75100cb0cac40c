/*
 * Picks the list item template for a linked contact. Entries with a positive ID get
 * LinkWithIDTemplate, and every other item gets NoIDTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
	public class LinkItemTemplateSelector : DataTemplateSelector
	{
		public DataTemplate LinkWithIDTemplate { get; set; }
		public DataTemplate NoIDTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is LinkContactEditControl.LinkedContact)
			{
				var pContact = item as LinkContactEditControl.LinkedContact;
				// Name-only entries have ID 0 and so fall through to NoIDTemplate.
				if (pContact != null && pContact.ID > 0)
				{
					return LinkWithIDTemplate;
				}
			}

			return NoIDTemplate;
		}
	}
}

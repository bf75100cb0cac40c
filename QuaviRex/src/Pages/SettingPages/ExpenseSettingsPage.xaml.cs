/*
 * Gives the expense settings page its navigation URI and localized title, with no top bar; the
 * base settings page uses these overrides, and the page binds its own XAML to itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;

namespace QuaviRex.Pages.SettingPages
{
	/// <summary>
	/// Interaction logic for ExpenseSettingsPage.xaml
	/// </summary>
	public partial class ExpenseSettingsPage : BaseSettingsPage
	{
		private const string TAG = "ExpenseSettingsPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/ExpenseSettingsPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override TopBarControl TopBarControl { get { return null; } }

		protected override string PageDisplayName
		{
			get { return App.GetString("SettingsExpense"); }
		}

		public ExpenseSettingsPage()
		{
			InitializeComponent();

			// Setting the data context to the page itself lets the XAML bind directly to this
			// page's own properties.
			DataContext = this;
		}
	}
}

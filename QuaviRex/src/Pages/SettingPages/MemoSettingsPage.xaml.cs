/*
 * Defines the memo settings page, which gives BaseSettingsPage its navigation URI, localized title
 * and no top bar through overrides.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using static QuaviRex.Prefs.SyncPrefs;
using static QuaviRex.Dialogs.DialogPrompt;
using static QuaviRex.Helpers.SyncHelper;

namespace QuaviRex.Pages.SettingPages
{
	public partial class MemoSettingsPage : BaseSettingsPage
	{
		private const string TAG = "MemoSettingsPage";

		/// <summary>
		/// SelfUri returns this same URI, so the page's own address matches the one other code
		/// navigates to.
		/// </summary>
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/MemoSettingsPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override TopBarControl TopBarControl { get { return null; } }

		protected override string PageDisplayName
		{
			get { return App.GetString("SettingsMemo"); }
		}

		public MemoSettingsPage()
		{
			InitializeComponent();
			// The XAML bindings resolve against the page itself, so DataContext is set after the
			// components load.
			DataContext = this;
		}
	}
}

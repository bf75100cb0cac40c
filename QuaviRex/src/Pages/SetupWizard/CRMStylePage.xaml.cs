/*
 * A setup wizard page that offers the CRM style choices for binding and opens an external help
 * article in the system browser when its hyperlink is clicked.
 */
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Windows.Navigation;

namespace QuaviRex.Pages.SetupWizard
{
	/// <summary>
	/// Interaction logic for CRMStylePage.xaml
	/// </summary>
	public partial class CRMStylePage : BaseWizardPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SetupWizard/CRMStylePage.xaml", UriKind.Relative);
		private const string TAG = "CRMStylePage";

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		/// <summary>
		/// The wizard page supplies no top bar control.
		/// </summary>
		protected override Controls.TopBarControl TopBarControl { get { return null; } }

		public string CRMStyles { get { return "https://www.vendor-support.example/support/kb/Using_DejaOffice_PC_CRM_with_Act!,_GoldMine,_Outlook_and_Franklin_Covey_Style"; } }

		protected override string PageDisplayName { get { return App.GetString("SetupWizard"); } }

		public CRMStylePage()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Filled from CRMStyleOption.All on the first read of CRMStyleOptions; later reads return
		/// the stored reference.
		/// </summary>
		private List<CRMStyleOption> _CRMStyleOptions;
		public List<CRMStyleOption> CRMStyleOptions
		{
			get
			{
				if (_CRMStyleOptions == null)
					_CRMStyleOptions = CRMStyleOption.All;
				return _CRMStyleOptions;
			}
		}

		private void HyperlinkCRMStyles_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Log.d(TAG, "HyperlinkCRMStyles_RequestNavigate()");
			Utility.LaunchBrowserURL(CRMStyles);
			// Marking the event handled keeps the hyperlink from also navigating inside the page,
			// since the article is already open in the browser.
			e.Handled = true;
		}
	}
}

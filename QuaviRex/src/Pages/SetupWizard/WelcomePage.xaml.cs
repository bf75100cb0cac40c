/*
 * First wizard page. On a Windows Store copy that is not registered it offers a choice of product
 * edition, and it blocks advancing while the product is still the store id. The edition properties
 * are bound through DataContext = this; their setters switch the product and refresh the AppName
 * resource. The page also replaces the XAML link text with generated guide inlines.
 */
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaviRex.Pages.SetupWizard
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : BaseWizardPage
    {
        private const string TAG = "WelcomePage";

        protected override Uri SelfUri => NAVIGATE_URI;

        protected override Controls.TopBarControl TopBarControl { get { return null; } }

        protected override string PageDisplayName => App.GetString("SetupWizard");

        /// <summary>
        /// True only for a Windows Store build that is not yet registered; otherwise the edition
        /// choices stay hidden.
        /// </summary>
        public bool ShowProductOptions
        {
            get
            {
                if (!Product.IsWindowsStore)
                    return false;

                if (Registration.IsRegistered)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The setter ignores false, so when another option is chosen and this one is cleared
        /// nothing is undone. Only a true value switches the product and rewrites the AppName
        /// resource, so bound text shows the new product name.
        /// </summary>
        public bool IsDPCS
        {
            get { return Registration.IsDPCStandalone; }
            set
            {
                if (value)
                {
                    Registration.ProductSwitch("DPCS", true);
                    App.CurrentApp.Resources["AppName"] = Registration.ProductName;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsDPCS, for a different product code.
        /// </summary>
        public bool IsDPCX
        {
            get { return Registration.IsDPCExpress; }
            set
            {
                if (value)
                {
                    Registration.ProductSwitch("DPCX", true);
                    App.CurrentApp.Resources["AppName"] = Registration.ProductName;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsDPCS, for a different product code.
        /// </summary>
        public bool IsDPCP
        {
            get { return Registration.IsDPCPro; }
            set
            {
                if (value)
                {
                    Registration.ProductSwitch("DPCP", true);
                    App.CurrentApp.Resources["AppName"] = Registration.ProductName;
                }
            }
        }

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SetupWizard/WelcomePage.xaml", UriKind.Relative);

        public WelcomePage()
        {
            InitializeComponent();
            DataContext = this;

            // Clears the inlines defined in XAML first, so the generated guide text is not added
            // after them.
            TextBlockLink.Inlines.Clear();
            TextBlockLink.Inlines.AddRange(GuideInlines);
        }

        /// <summary>
        /// Returns false while the product id is still WindowsStore, that is, until one of the
        /// edition setters has switched it; the dialog's Next then calls OnNextFailed instead of
        /// moving on.
        /// </summary>
        public override bool IsNextValid
        {
            get
            {
                if (Registration.Product == Registration.ProductId.WindowsStore)
                    return false;

                return true;
            }
        }

        public override void OnNextFailed()
        {
            base.OnNextFailed();
            // The same condition is checked again here, so the prompt to pick a product appears
            // only when the store id is the reason the step failed.
            if (Registration.Product == Registration.ProductId.WindowsStore)
            {
                DialogPrompt.Show(App.GetString("SelectProductToUse"), DialogPrompt.PromptType.OK);
            }
        }

		/// <summary>
		/// Rebuilt on each read from two localized strings and the same guides address that
		/// FinishPage shows, then turned into inlines by the TextBlock extension.
		/// </summary>
		private List<Inline> GuideInlines
		{
			get
			{
				var for_more_info_see_guide = App.GetString("ForMoreInfoSeeGuide");
				var guides_and_features = App.GetString("GuidesAndFeatures");
				var guides_and_features_url = "https://www.vendor.example/support/kb/PC_CRM_-_Guides_and_Features";

				return TextBlockExtensions.GetInlines(for_more_info_see_guide, guides_and_features, guides_and_features_url);
			}
		}
    }
}

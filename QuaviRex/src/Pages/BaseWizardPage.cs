/*
 * Base for setup wizard pages; it finds its SetupWizardDialog host and offers overridable hooks
 * for validating Next, reacting to a failed Next and checking the page list.
 */
using QuaviRex.Pages.SetupWizard;
using System;
using System.Collections.Generic;

namespace QuaviRex.Pages {
	public abstract class BaseWizardPage : BasePage {
		public SetupWizardDialog WizardWindow {
			get {
				return ParentWindow as SetupWizardDialog;
			}
		}

public virtual void OnNextFailed() {
		}

		public virtual void VerifyPages(List<SetupWizardDialog.SetupPage> pages) {
	}

		public virtual Boolean IsNextValid { get; } = true;
		
}
}

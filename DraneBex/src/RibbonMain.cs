/*
 * Handles the ribbon group's load and click events. On load, the toggle button is set to match the
 * contact pane's current visibility. When QuaviRex.Product.IsBranded is true, the labels are
 * replaced with generic text, and UpdateLabels later sets them again through App.GetString. The
 * toggle shows or hides the pane and records the result in ShowPanel. Both buttons then call
 * ResetSelectionChange on the add-in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DraneBex
{
public partial class RibbonMain : Microsoft.Office.Tools.Ribbon.RibbonBase
	{
		private void RibbonMain_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
		{
			try
			{
        // The pane may not exist yet when the ribbon loads, so the toggle is synced only when both
        // the add-in and its pane are present.
        if (Globals.ThisAddIn != null && Globals.ThisAddIn.WPFHostPaneContact != null) 
          toggleButtonShowPanel.Checked = Globals.ThisAddIn.WPFHostPaneContact.Visible;

        if(QuaviRex.Product.IsBranded)
        {
          buttonOpenDejaOffice.Label = "Open";
          groupDejaOffice.Label = "Addin";
        }
      }
			catch (Exception ex)
			{
				Log.ex(ex);
			}
		}

    private void toggleButtonShowPanel_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
    {
      Microsoft.Office.Tools.Ribbon.RibbonToggleButton tsb = sender as Microsoft.Office.Tools.Ribbon.RibbonToggleButton;
      if (Globals.ThisAddIn.WPFHostPaneContact != null) 
      {
        Globals.ThisAddIn.WPFHostPaneContact.Visible = tsb.Checked;
        // ShowPanel is read back from the pane rather than from the button, so it stores what the
        // pane reports after the change.
        Globals.ThisAddIn.ShowPanel = Globals.ThisAddIn.WPFHostPaneContact.Visible;
      }
      Globals.ThisAddIn.ResetSelectionChange();
    }

    private void buttonOpenDejaOffice_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
    {
      DPCHelper.OpenDPCMainWindow();
      Globals.ThisAddIn.ResetSelectionChange();
    }

    public void UpdateLabels()
    {
      buttonOpenDejaOffice.Label = App.GetString("OpenDejaOffice");
      groupDejaOffice.Label = App.GetString("AppName");
    }
  }
}

namespace DraneBex
{
  partial class RibbonMain : Microsoft.Office.Tools.Ribbon.RibbonBase
  {
    private System.ComponentModel.IContainer components = null;

    public RibbonMain()
      : base(Globals.Factory.GetRibbonFactory())
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.tab1 = this.Factory.CreateRibbonTab();
      this.groupDejaOffice = this.Factory.CreateRibbonGroup();
      this.buttonOpenDejaOffice = this.Factory.CreateRibbonButton();
      this.toggleButtonShowPanel = this.Factory.CreateRibbonToggleButton();
      this.tab1.SuspendLayout();
      this.groupDejaOffice.SuspendLayout();
      this.SuspendLayout();
      // 
      // tab1
      // 
      this.tab1.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
      this.tab1.Groups.Add(this.groupDejaOffice);
      this.tab1.Label = "TabAddIns";
      this.tab1.Name = "tab1";
      // 
      // groupDejaOffice
      // 
      this.groupDejaOffice.Items.Add(this.buttonOpenDejaOffice);
      this.groupDejaOffice.Items.Add(this.toggleButtonShowPanel);
      this.groupDejaOffice.Label = "DejaOffice PC CRM";
      this.groupDejaOffice.Name = "groupDejaOffice";
      // 
      // buttonOpenDejaOffice
      // 
      this.buttonOpenDejaOffice.Label = "Open DejaOffice";
      this.buttonOpenDejaOffice.Name = "buttonOpenDejaOffice";
      this.buttonOpenDejaOffice.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonOpenDejaOffice_Click);
      // 
      // toggleButtonShowPanel
      // 
      this.toggleButtonShowPanel.Label = "Show Panel";
      this.toggleButtonShowPanel.Name = "toggleButtonShowPanel";
      this.toggleButtonShowPanel.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.toggleButtonShowPanel_Click);
      // 
      // RibbonMain
      // 
      this.Name = "RibbonMain";
      this.RibbonType = "Microsoft.Outlook.Explorer";
      this.Tabs.Add(this.tab1);
      this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RibbonMain_Load);
      this.tab1.ResumeLayout(false);
      this.tab1.PerformLayout();
      this.groupDejaOffice.ResumeLayout(false);
      this.groupDejaOffice.PerformLayout();
      this.ResumeLayout(false);
    }

    internal Microsoft.Office.Tools.Ribbon.RibbonTab tab1;
    internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupDejaOffice;
    internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonOpenDejaOffice;
    internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButtonShowPanel;
  }
}

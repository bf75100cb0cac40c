/*
 * A user control that shows a ContactInfo through data binding and takes its colours from the
 * add-in's current theme. Assigning ContactData also makes it the DataContext. The theme colour
 * and brush properties build new objects from Globals.ThisAddIn.Theme on every read. Clicking an
 * email link hands the link to LaunchEmail, and a mouse-down on the control passes the contact's
 * name and email to DPCHelper.EditContact.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace DraneBex.WPF
{
/// <summary>
/// Interaction logic for ContactDetailControl.xaml
/// </summary>
public partial class ContactDetailControl : UserControl
{
  private const string TAG = "ContactDetailControl";
  ContactInfo _ContactData;

  public ContactInfo ContactData
  {
    get { return _ContactData; }
    set
    {
      _ContactData = value;
      DataContext = _ContactData;
    }
  }

  private Helpers.ThemeInfo Theme
  {
    get { return Globals.ThisAddIn.Theme; }
  }

  public ContactDetailControl()
  {
    InitializeComponent();
    // The foreground is read from the theme once, at construction, so a later theme change does
    // not reach it.
    this.Foreground = new SolidColorBrush(Helpers.ThemeInfo.ConvertColor(Theme.ColorTextForeground));
  }

  public SolidColorBrush ColorBrushTimeZone
  {
    get { return new SolidColorBrush(Helpers.ThemeInfo.ConvertColor(Theme.ColorTimeZone)); }
  }

  private void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
  {
    Log.d(TAG, "Email_RequestNavigate()");
    Globals.ThisAddIn.LaunchEmail(e.Uri.ToString());
    // Marking the event handled stops the hyperlink from doing its own navigation.
    e.Handled = true;
  }

  private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
  {
    // Nothing happens until ContactData has been assigned.
    if (this.ContactData != null)
      DPCHelper.EditContact(this.ContactData.Name, this.ContactData.Email);
  }


  public System.Windows.Media.Color HyperlinkForegroundColor
  {
    get { return Helpers.ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorHyperlinkForeground); }
  }

  public System.Windows.Media.SolidColorBrush HyperlinkForegroundBrush
  {
    get { return new System.Windows.Media.SolidColorBrush(Helpers.ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorHyperlinkForeground)); }
  }

  public System.Windows.Media.Color HyperlinkMouseOverColor
  {
    get { return Helpers.ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorHyperlinkMouseOver); }
  }

  public System.Windows.Media.SolidColorBrush HyperlinkMouseOverBrush
  {
    get { return new System.Windows.Media.SolidColorBrush(Helpers.ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorHyperlinkMouseOver)); }
  }


}
}

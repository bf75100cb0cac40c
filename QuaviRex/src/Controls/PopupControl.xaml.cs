using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
  /// <summary>
  /// Interaction logic for PopupControl.xaml
  /// </summary>
  public partial class PopupControl : BaseDialogControl
  {
    /// <summary>
    /// Builds the back button, divider and scrollable list from the XAML.
    /// </summary>
    public PopupControl()
    {
      InitializeComponent();
    }
  }
}

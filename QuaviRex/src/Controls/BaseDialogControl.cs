/*
 * Base user control whose virtual CloseDialog raises DialogClosed with empty routed args, provided
 * a handler is attached.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
  public class BaseDialogControl : UserControl
  {
    public event RoutedEventHandler DialogClosed;

    public virtual void CloseDialog()
    {
      if (DialogClosed != null)
      {
        DialogClosed(this, new RoutedEventArgs());
      }
    }
  }
}

/*
 * A standard button with an added IsSelected dependency property, false by default, that styles,
 * triggers and bindings can set or read.
 */
using System.Windows;

namespace QuaviRex.Controls
{
  public class ButtonSelectable : System.Windows.Controls.Button
  {
    public bool IsSelected
    {
      get { return (bool)GetValue(IsSelectedProperty); }
      set { SetValue(IsSelectedProperty, value); }
    }

    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
      "IsSelected",
      typeof(bool),
      typeof(ButtonSelectable),
      new PropertyMetadata(false));
  }
}

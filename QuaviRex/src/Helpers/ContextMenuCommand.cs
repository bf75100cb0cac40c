using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace QuaviRex.Helpers
{
  /// <summary>
  /// Code to support commands on the item DataTemplate context menus. Fron WPF ththe thing to do is use the
  /// command binding mechanims, but this requires ICommands and WPF requires a target for those commands.
  /// The only target accessible from the items in the template is the DataContext of the ContextMenu though because
  /// Microsoft could not develop a clean model for dealing with this simple situtation. So make the in the
  /// view a ContextMenu command.
  /// </summary>
  public class ContextMenuCommand : ICommand
  {
    // let someone know the command they passed into context menu w/o a command really got executed
    public delegate void ContextMenuCommandEventHandler(object sender, 
                                                        ContextMenuCommandEventArgs e);  

    // add an event that anyone can subscribe to
    public event EventHandler CanExecuteChanged { add { } remove { } }

    // and event there to get us to execute the command object. 
    public event ContextMenuCommandEventHandler ExecuteCommand;

    /// <summary>
    /// Always true, and CanExecuteChanged stores no handlers, so menu items bound to this command
    /// stay enabled.
    /// </summary>
    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// WPF must pass the ContextMenu itself as the command parameter; anything else, or a target
    /// that is not a FrameworkElement, sends the event with a null data context.
    /// </summary>
    public void Execute(object parameter)
    {
      // it is via the parameter that we can get the context that the context menu was invoked from
      // which we can send over to anyone listening to our event.
      object dataContext = null;
      ContextMenu contextMenu = parameter as ContextMenu;
      if (contextMenu != null)
      {
        UIElement element = contextMenu.PlacementTarget;
        if (element != null)
        {
          FrameworkElement frameworkElement = element as FrameworkElement;
          if (frameworkElement != null)
          {
            dataContext = frameworkElement.DataContext;
          }
        }
      }

      // send the event out to anyone listening
      if (ExecuteCommand != null)
      {
        // Handlers run synchronously on the calling thread, normally the UI thread, before Execute
        // returns.
        ExecuteCommand(this, new ContextMenuCommandEventArgs(dataContext));
      }
    }

    public class ContextMenuCommandEventArgs
    {
      public object DataContextOfItem;
      public ContextMenuCommandEventArgs(object context)
      {
        this.DataContextOfItem = context;
      }
    }
  }
}

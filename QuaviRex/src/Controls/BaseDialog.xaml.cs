/*
 * Dialog controls share one close call, which raises DialogClosed so that whatever hosts the
 * dialog can react.
 */
namespace QuaviRex.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class BaseDialog : UserControl
    {
        #region Events

        public event RoutedEventHandler DialogClosed;

        #endregion

        #region Public methods

        public virtual void CloseDialog()
        {
            // With no subscribers nothing is raised, and an override that skips base never raises
            // the event.
            this.DialogClosed?.Invoke(this, new RoutedEventArgs());
        }

        #endregion
    }
}

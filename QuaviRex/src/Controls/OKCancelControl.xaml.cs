/*
 * Wraps an OK button and a Cancel button and re-raises each click as the control's own OK or
 * Cancel event, with the control as sender and the original event arguments passed through
 * unchanged.
 */
#region Using Directives

using System.Windows.Controls;


#endregion

namespace QuaviRex.Controls
{
	public partial class OKCancelControl: UserControl
	{
		#region Constructors

		public OKCancelControl()
		{
			this.InitializeComponent();
		}

        #endregion

        #region Properties

        #endregion

        #region Overrides

        #endregion

        #region Events

		public event System.Windows.RoutedEventHandler Cancel;
		public event System.Windows.RoutedEventHandler OK;

		#endregion

		#region Methods

		private void ButtonCancel_Click(object sender,
										System.Windows.RoutedEventArgs e)
		{
			// Nothing happens when no handler is attached.
			if (Cancel != null) {
				Cancel(this, e);
			}
		}

		private void ButtonOK_Click(object sender,
									System.Windows.RoutedEventArgs e)
		{
			if (OK != null) {
				OK(this, e);
			}
		}

		#endregion
	}
}

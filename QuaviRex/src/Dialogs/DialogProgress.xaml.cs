using System.Windows;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Shows a line of text and a progress bar while a long job runs. The bar moves on its own
    /// until the first PercentComplete arrives; whoever opened the dialog closes it.
    /// </summary>
    public partial class DialogProgress : BaseDialog
    {
        private int _PercentComplete;

        public string ProgressText
        {
            get { return TextBlockProgress.Text; }
            set { TextBlockProgress.Text = value; }
        }

        /// <summary>
        /// The same line of text as ProgressText (the delete loop of the list pages sets it).
        /// </summary>
        public string Message
        {
            get { return ProgressText; }
            set { ProgressText = value; }
        }

        /// <summary>
        /// 0 to 100; values outside are clamped.
        /// </summary>
        public int PercentComplete
        {
            get { return _PercentComplete; }
            set
            {
                _PercentComplete = value < 0 ? 0 : (value > 100 ? 100 : value);
                ProgressBarPercent.IsIndeterminate = false;
                ProgressBarPercent.Value = _PercentComplete;
            }
        }

        public DialogProgress()
        {
            InitializeComponent();
            Title = App.GetString("AppName");
            ProgressText = App.GetString("PleaseWait");
        }
    }
}

/*
 * A WPF user control that shows a last and a next follow-up item and a top bar with three add
 * options. The constructor fills the top bar from TopBarHelper and subscribes to its clicks, which
 * are mapped by option ID to FollowupAddEvent, FollowupAddTask or FollowupAddCall. The last- and
 * next-action buttons instead raise FollowupClicked, carrying LastAction or NextAction. The
 * constructor also sets up three converter resources with a numeric priority style and the theme's
 * text foreground brush. Theme-based colours are read from Globals.ThisAddIn.Theme each time they
 * are requested.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DraneBex.Helpers;
using ToolTip = System.Windows.Controls.ToolTip;
using DraneBex.WPF.Converters; 
using System.Windows.Media;
using DraneBex;


namespace DraneBex.WPF
{
  #region FollowupControl
  // -------------------------------------------------------------------------------------------
  // FollowupControl
  // -------------------------------------------------------------------------------------------
  public partial class FollowupControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Tag passed to Log.d so the converter lookup messages can be traced to this control.
    /// </summary>
    private const string TAG = "FollowupControl";
    #region Variable
    
    #endregion
    #region Dependency Properties
    /// <summary>
    /// Holds the upcoming follow-up item, with changes routed through OnNextActionChanged to the
    /// instance handler. Its default is null, so a FollowupClicked subscriber can receive an
    /// argument whose Followup is null.
    /// </summary>
    private static readonly DependencyProperty NextActionProperty = DependencyProperty.Register("NextAction", typeof(FollowupItem), typeof(FollowupControl), new PropertyMetadata(null, OnNextActionChanged));
    public FollowupItem NextAction
    {
        get { return (FollowupItem)GetValue(NextActionProperty); }
        set { SetValue(NextActionProperty, value); }
    }
    /// <summary>
    /// Holds the previous follow-up item and is registered the same way as NextAction, also with a
    /// null default.
    /// </summary>
    private static readonly DependencyProperty LastActionProperty = DependencyProperty.Register("LastAction", typeof(FollowupItem), typeof(FollowupControl), new PropertyMetadata(null, OnLastActionChanged));
    public FollowupItem LastAction
    {
        get { return (FollowupItem)GetValue(LastActionProperty); }
        set { SetValue(LastActionProperty, value); }
    }

    /// <summary>
    /// The default is cast to double because WPF requires the metadata default to match the
    /// registered property type exactly; a plain integer 1 would make registration throw.
    /// </summary>
    public static readonly DependencyProperty OpacityBackgroundProperty = DependencyProperty.Register("OpacityBackground", typeof(double), typeof(FollowupControl),new PropertyMetadata((double)1));
    public double OpacityBackground
    {
      get { return (double)GetValue(OpacityBackgroundProperty); }
      set { SetValue(OpacityBackgroundProperty, value); }
    }
    /// <summary>
    /// These three events are raised directly from the top-bar click handler and are not routed
    /// through the element tree, even though they use the routed handler signature.
    /// </summary>
    public event RoutedEventHandler FollowupAddEvent;
    public event RoutedEventHandler FollowupAddTask;
    public event RoutedEventHandler FollowupAddCall;
   
    /// <summary>
    /// Raised by both action buttons; the argument tells the subscriber which item was clicked.
    /// </summary>
    public event FollowupItemHandler FollowupClicked;
    #endregion
    #region Dependency routines
    /// <summary>
    /// Static change callback required by the metadata. It casts the sender back to this control
    /// and forwards to the instance method, ignoring any other dependency object.
    /// </summary>
    private static void OnNextActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FollowupControl control = d as FollowupControl;
      if (control != null)
        control.OnNextActionChanged();
    }

    private static void OnLastActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FollowupControl control = d as FollowupControl;
      if (control != null)
        control.OnLastActionChanged();
    }

    private void OnNextActionChanged()
    {
    }

    private void OnLastActionChanged()
    {
    }

    #endregion
    #region Constructors
    public FollowupControl()
    {
      // InitializeComponent must run first because it creates TopBarFollowup, which is subscribed
      // and filled next. The converter resources are also looked up through this control, so they
      // have to be resolved after it is built.
      this.InitializeComponent();
      TopBarFollowup.TopBarOptionClicked += TopBarFollowup_TopBarOptionClicked;
      AddTopBarItems();

      // True makes the priority converter show its symbol form. All three converters are set up
      // once here, so later theme changes are not picked up unless these methods are called again.
      UpdatePriorityConverter("PriorityConverter", true);
      UpdatePriorityColorConverter("PriorityColorConverter");
      UpdateDateToColorConverter("DateToColorConverter");
    }
    #endregion //Constructors

    #region TopBar
    /// <summary>
    /// Adds the three add options by their Constants IDs. The helper builds both an Options and a
    /// MenuOptions collection, and both are handed to the top bar.
    /// </summary>
    private void AddTopBarItems()
    {
      var topBarHelper = new TopBarHelper();
      topBarHelper.Add((int)Constants.TopBar.TopBarIDs.AddFollowup);
      topBarHelper.Add((int)Constants.TopBar.TopBarIDs.AddTask);
      topBarHelper.Add((int)Constants.TopBar.TopBarIDs.AddCall);
      this.TopBarFollowup.ItemsSource = topBarHelper.Options;
      this.TopBarFollowup.MenuItemsSource = topBarHelper.MenuOptions;
    }
    /// <summary>
    /// Maps a clicked option's ID to its event. IDs other than the three added above are ignored,
    /// and nothing happens when no one has subscribed.
    /// </summary>
    private void TopBarFollowup_TopBarOptionClicked(TopBarOption item)
    {
      switch (item.ID)
      {
        case (int)Constants.TopBar.TopBarIDs.AddFollowup:
          FollowupAddEvent?.Invoke(this, new RoutedEventArgs());
          break;
        case (int)Constants.TopBar.TopBarIDs.AddTask:
          FollowupAddTask?.Invoke(this, new RoutedEventArgs());
          break;
        case (int)Constants.TopBar.TopBarIDs.AddCall:
          FollowupAddCall?.Invoke(this, new RoutedEventArgs());
          break;
      }
    }
    #endregion TopBar

    #region Follow up Actions
    private void ButtonLastAction_Click(object sender, RoutedEventArgs e)
    {
      // Passes the LastAction value current at click time, which is null if it was never set.
      FollowupClicked?.Invoke(this, new FollowupControl.FollowupItemArgs(LastAction));
    }
    private void ButtonNextAction_Click(object sender, RoutedEventArgs e)
    {
      FollowupClicked?.Invoke(this, new FollowupControl.FollowupItemArgs(NextAction));
    }

    /// <summary>
    /// Event payload for FollowupClicked. It does not derive from EventArgs and exposes the item as
    /// a public field.
    /// </summary>
    public class FollowupItemArgs
    {
        public FollowupItem Followup;

        public FollowupItemArgs(FollowupItem followup)
        {
          Followup = followup;
        }
    }
    public delegate void FollowupItemHandler(object source, FollowupItemArgs e);
    #endregion
    private FollowupItem GetFollowupItemFromControl(FrameworkElement control)
    {
      FollowupItem followup = null;
      FrameworkElement element = control as FrameworkElement;

      while (element != null)
      {
        if (element is ContentPresenter && (element as ContentPresenter).Content is FollowupItem)
        {
          followup = (element as ContentPresenter).Content as FollowupItem;
          break;
        }

        if (element.Parent == null && element.TemplatedParent != null)
          element = element.TemplatedParent as FrameworkElement;
        else
          element = element.Parent as FrameworkElement;
      }
      return followup;
    }
    #region Converters
    /// <summary>
    /// Sets the named PriorityConverter resource to the numeric priority style. For a shared
    /// resource, FindResource returns the instance held in the resources, so the change reaches
    /// every binding that uses that key.
    /// </summary>
    public void UpdatePriorityConverter(string sResourceName, bool bUseSymbol)
    {
      PriorityConverter converter = (PriorityConverter)this.FindResource(sResourceName);
      if (converter != null)
      {
        converter.PriorityStyle = QuaviRex.Prefs.TasksPrefs.PriorityStyleOption.Numeric;
        converter.UseSymbol = bUseSymbol;
      }
      else
      {
        Log.d(TAG, "Failed to find PriorityConverter (" + sResourceName + ")");
      }
    }

    /// <summary>
    /// Gives the priority colour converter the numeric style and a fallback brush built from the
    /// theme's text foreground colour at the time of the call.
    /// </summary>
    public void UpdatePriorityColorConverter(string sResourceName)
    {
      PriorityColorConverter colorConverter = (PriorityColorConverter)this.FindResource(sResourceName);
      if (colorConverter != null)
      {
        colorConverter.PriorityStyle = QuaviRex.Prefs.TasksPrefs.PriorityStyleOption.Numeric;
        colorConverter.DefaultBrush = new SolidColorBrush(ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorTextForeground));
      }
      else
      {
        Log.d(TAG, "Failed to find PriorityColorConverter (" + sResourceName + ")");
      }
    }
    /// <summary>
    /// Only the default brush is set here. It is a new SolidColorBrush holding the theme foreground
    /// at this moment, so it does not follow later theme changes.
    /// </summary>
    public void UpdateDateToColorConverter(string sResourceName)
    {
      DateToColorConverter converter = (DateToColorConverter)this.FindResource(sResourceName);
      if (converter != null)
      {
        converter.DefaultBrush = new SolidColorBrush(ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorTextForeground));
      }
      else
      {
        Log.d(TAG, "Failed to find DateToColorConverter (" + sResourceName + ")");
      }
    }
    #endregion Converters

    /// <summary>
    /// Each read looks up the string or theme colour anew. No change notification is raised for
    /// these, so bindings keep the first value they read unless OnPropertyChanged is called with
    /// the property name.
    /// </summary>
    public string NextActionText => App.GetString("NextAction");
    public System.Windows.Media.Color ListBackgroundColor => ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorPanelBackground);
    public System.Windows.Media.Color FollowupTextColor => ThemeInfo.ConvertColor(Globals.ThisAddIn.Theme.ColorTextForeground);

    /// <summary>
    /// Creates a new brush from the current foreground colour on every read.
    /// </summary>
    public System.Windows.Media.SolidColorBrush FollowupTextColorBrush => new SolidColorBrush(FollowupTextColor);
    public bool ShowMoreButton
    {
        get => (bool)base.GetValue(ShowMoreButtonProperty);
        set => base.SetValue(ShowMoreButtonProperty, value);
    }
    /// <summary>
    /// Defaults to true unless a consumer sets it otherwise.
    /// </summary>
    public static readonly DependencyProperty ShowMoreButtonProperty = DependencyProperty.Register("ShowMoreButton", typeof(bool), typeof(FollowupControl), new PropertyMetadata(true));

    public event PropertyChangedEventHandler PropertyChanged;
    //=======================================================================
    protected void OnPropertyChanged(string sProperty)
    {
      // Raises PropertyChanged only when a handler is attached. Bindings on the computed theme
      // properties above depend on this call to refresh.
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
    }
  }
  #endregion FollowupControl
}

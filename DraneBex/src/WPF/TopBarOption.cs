/*
 * Models the items shown on a top bar and chooses how each one is templated. TopBarOption holds an
 * ID, optional data and the bindable Visibility, Image and Name, raising PropertyChanged only when
 * a value actually changes. The button option adds nothing to it. The toggle option cycles through
 * parallel lists of images, values and names and displays the entry after the current one. The
 * combo option keeps a selection among Option entries, which are compared by ID. Two template
 * selectors pick a template either from the option's type or from whether a combo entry is drawn
 * in the closed box or in the dropdown list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DraneBex.WPF
{

  #region TopBarOption
  // -------------------------------------------------------------------------------------------
  // TopBarOption
  // -------------------------------------------------------------------------------------------
  public class TopBarOption : INotifyPropertyChanged
  {
    /// <summary>
    /// Compared by click handlers to decide which action an option triggers.
    /// </summary>
    public int ID;
    public object Data = null;
    public int Placement;
    public bool HiddenDueToSize = false;
    public double ActualWidth = 0;

    #region Variables

    /// <summary>
    /// The enum default is Visibility.Visible, so passing Visible in the constructor counts as no
    /// change and raises no notification.
    /// </summary>
    private Visibility _Visibility;
    private BitmapImage _Image;
    private string _Name;
    #endregion Variables
    #region Properties
    public Visibility Visibility
    {
      get
      {
        return _Visibility;
      }
      set
      {
        if (_Visibility != value)
        {
          _Visibility = value;
          OnPropertyChanged("Visibility");
          // Becoming visible clears HiddenDueToSize. Hiding does not set it, so setting that flag
          // is left to the caller.
          if (value == Visibility.Visible)
            HiddenDueToSize = false;
        }
      }
    }

    public BitmapImage Image
    {
      get
      {
        return _Image;
      }
      set
      {
        if (_Image != value)
        {
          _Image = value;
          OnPropertyChanged("Image");
        }
      }
    }

    public string Name
    {
      get
      {
        return _Name;
      }
      set
      {
        if (_Name != value)
        {
          _Name = value;
          OnPropertyChanged("Name");
        }
      }
    }

    public virtual event PropertyChangedEventHandler PropertyChanged;
    #endregion Properties

    #region Constructors
    /// <summary>
    /// Creates a visible option with no data, image or name.
    /// </summary>
    public TopBarOption(int id) : this(id, null, Visibility.Visible, null, null)
    {

    }

    /// <summary>
    /// Assigns through the property setters, so the change checks run. No handler can be attached
    /// yet, so no notification reaches anyone.
    /// </summary>
    public TopBarOption(int id, object data, Visibility visibility, BitmapImage image, string sName)
    {
      this.ID = id;
      this.Data = data;
      this.Visibility = visibility;
      this.Image = image;
      this.Name = sName;
    }
    #endregion Constructors

    protected void OnPropertyChanged(string sProperty)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
    }

    // -------------------------------------------------------------------------------------------
    // TopBarButtonOption
    // -------------------------------------------------------------------------------------------
  }





  /// <summary>
  /// Adds no members; its type is what TopBarDataTemplateSelector uses to pick the button template.
  /// </summary>
  public class TopBarButtonOption : TopBarOption
  {

    #region Constructors

    public TopBarButtonOption(int id, BitmapImage image, string sName) : this(id, null, Visibility.Visible, image, sName)
    {

    }
    public TopBarButtonOption(int id, object data, Visibility visibility, BitmapImage image, string sName) : base(id, data, visibility, image, sName)
    {

    }
    #endregion Constructors
  }

  #endregion

  #region TopBarToggleButtonOption

  // -------------------------------------------------------------------------------------------
  // TopBarToggleButtonOption
  // -------------------------------------------------------------------------------------------
  public class TopBarToggleButtonOption : TopBarButtonOption
  {
    /// <summary>
    /// Parallel lists: entry i of Images, Values and Names describes the same toggle state.
    /// AddToggleOption grows all three together, keeping them the same length.
    /// </summary>
    private List<BitmapImage> Images = new List<BitmapImage>();
    private List<object> Values = new List<object>();
    private List<string> Names = new List<string>();

    /// <summary>
    /// -1 means no state is selected yet. Any other value must be a valid index into the lists,
    /// because the setter reads Values at that index.
    /// </summary>
    private int _ImageIndex = -1;

    private object _SelectedValue;
    public object SelectedValue
    {
      get
      {
        return _SelectedValue;
      }
      set
      {
        // Only reacts to a different value. The matching state is found with Equals on the stored
        // values, and a value not in the list is stored but leaves ImageIndex unchanged. Setting
        // ImageIndex from here re-enters this setter with the same value, which then stops at this
        // check.
        if (_SelectedValue == null || !_SelectedValue.Equals(value))
        {
          _SelectedValue = value;

          int iCnt = Values.Count;
          for (int i = 0; i < iCnt; i++)
          {
            if (Values[i].Equals(_SelectedValue))
            {
              ImageIndex = i;
              break;
            }
          }
        }
      }
    }
    #region Constructors

    public TopBarToggleButtonOption(int id, string sName) : this(id, null, Visibility.Visible, sName, null)
    {

    }
    /// <summary>
    /// valueSelected preselects a state: when AddToggleOption later adds an entry equal to it, that
    /// entry becomes the current index.
    /// </summary>
    public TopBarToggleButtonOption(int id, object data, Visibility visibility, string sName, object valueSelected) : base(id, data, visibility, null, sName)
    {
      _SelectedValue = valueSelected;
    }

    public void AddToggleOption(BitmapImage image, object value, string sName)
    {
      Images.Add(image);
      Values.Add(value);
      Names.Add(sName);
      // ImageIndex stays -1 until an option is selected. Without a preselected value the first add
      // sets index 0, which also sets SelectedValue to that option's value.
      if (ImageIndex < 0)
      {
        if (SelectedValue == null)
        {
          ImageIndex = 0;
        }
        else if (SelectedValue.Equals(value))
        {
          ImageIndex = Images.Count - 1;
        }
      }
      // Refreshes the display once the entry after the current one exists. Example without a
      // preselected value: after the first add, ImageIndex is 0 and the display wraps to entry 0.
      // Adding a second entry gives 0 + 1 == 1, so entry 1 is shown. A third add gives 0 + 1 != 2,
      // so the display stays.
      if (ImageIndex + 1 == Names.Count - 1)
      {
        UpdateImageAndName();
      }

    }
    #endregion Constructors
    public int ImageIndex
    {
      get
      {
        return _ImageIndex;
      }
      set
      {
        // Setting the index also syncs SelectedValue and the displayed name and image, so an index
        // outside the lists throws.
        if (ImageIndex != value)
        {
          _ImageIndex = value;
          SelectedValue = Values[_ImageIndex];
          UpdateImageAndName();
        }
      }
    }
    /// <summary>
    /// Advances cyclically; with three entries the index goes 0, 1, 2, 0. At least one entry must
    /// have been added, since index 0 is then read from Values.
    /// </summary>
    public void MoveToNextIndex()
    {
      if (ImageIndex >= Images.Count - 1)
        ImageIndex = 0;
      else
        ImageIndex += 1;
    }
    /// <summary>
    /// Shows the name and image of the state the next click would select, not the current one.
    /// </summary>
    public void UpdateImageAndName()
    {
      Name = Names[NextIndex];
      Image = Images[NextIndex];
    }

    /// <summary>
    /// Current index plus one, wrapping to 0 past the end. With three entries and ImageIndex 2 this
    /// gives 3, which wraps to 0; with ImageIndex -1 it gives 0.
    /// </summary>
    public int NextIndex
    {
      get
      {
        int index = ImageIndex + 1;
        if (index >= Images.Count)
          index = 0;
        return index;
      }
    }



  }

  #endregion

  #region TopBarComboOption

  // -------------------------------------------------------------------------------------------
  // TopBarComboOption
  // -------------------------------------------------------------------------------------------
  public class TopBarComboOption : TopBarOption
  {
    #region Variables
    /// <summary>
    /// Starts at 0, with _SelectedOption at null. UpdateSelection sets both together, so they
    /// always point at the same Option.
    /// </summary>
    private long _SelectedID;
    private Option _SelectedOption;
    #endregion Variables
    public DataTemplate ContextMenuTemplate { get; set; }
    public DataTemplate ContextMenuComboOptionsListTemplate { get; set; }
    public List<Option> Options { get; set; }
    public long SelectedID { get => _SelectedID; set => UpdateSelection(value); }
    public Option SelectedOption { get => _SelectedOption; set => UpdateSelection(value); }
    /// <summary>
    /// The index is found through Option.Equals, that is by ID, and is -1 with no selection.
    /// Setting it selects the option at that position and throws if the position is out of range.
    /// </summary>
    public int SelectedIndex { get => Options.IndexOf(SelectedOption); set => UpdateSelection(Options[value].ID); }
    public string SelectedName { get => SelectedOption?.Name; }

    #region Constructors
    public TopBarComboOption(int id, string sName, List<Option> options, long lSelectedID, BitmapImage image) : this(id, sName, Visibility.Visible, options, lSelectedID, image)
    {
    }

    /// <summary>
    /// Options is assigned before the selection is resolved, because UpdateSelection searches it.
    /// An ID that is not found leaves nothing selected.
    /// </summary>
    public TopBarComboOption(int id, string sName, Visibility visibility, List<Option> options, long lSelectedID, BitmapImage image) : base(id, null, visibility, image, sName)
    {
      this.Options = options;
      UpdateSelection(lSelectedID);
    }
    #endregion Constructors

    #region Update

    private void UpdateSelection(long lSelectedID)
    {
      // Runs when the ID differs or nothing is selected yet. The null check lets an initial ID of
      // 0 still be looked up even though _SelectedID already equals 0. Example: with options of
      // IDs 0 and 5, constructing with 0 matches the ID, but SelectedOption is null, so option 0
      // is selected.
      if (lSelectedID != SelectedID || (SelectedOption == null))
      {
        if (Options != null)
        {
          foreach (Option option in Options)
          {
            if (option.ID == lSelectedID)
            {
              _SelectedID = option.ID;
              _SelectedOption = option;
              // All four derived properties are announced together, since each is computed from
              // the same selection.
              OnPropertyChanged("SelectedOption");
              OnPropertyChanged("SelectedID");
              OnPropertyChanged("SelectedIndex");
              OnPropertyChanged("SelectedName");
              break;
            }
          }
        }
      }

    }

    /// <summary>
    /// A null option is ignored rather than clearing the selection. Otherwise selection goes by ID,
    /// so an Option object not in the list but sharing an ID selects the listed one.
    /// </summary>
    private void UpdateSelection(Option optionSelected)
    {
      if (optionSelected != null)
        UpdateSelection(optionSelected.ID);
    }

    private void UpdateWidth(ComboBox comboBox)
    {
    }

    #endregion Update

    #region Lookup Methods
    /// <summary>
    /// Linear search by ID that returns the first match, or null when none matches; Options must be
    /// set.
    /// </summary>
    public Option GetOption(long lID)
    {
      Option optionSelected = null;
      foreach (Option option in Options)
      {
        if (option.ID == (lID))
        {
          optionSelected = option;
          break;
        }
      }
      return optionSelected;
    }
    #endregion Lookup Methods

    #region Options
    public class Option : INotifyPropertyChanged
    {
      public long ID { get; set; }
      public string Name { get; set; }
      public BitmapImage Image { get; set; }
      public string SelectedName { get; set; }
      public bool Checkable { get; set; }


      private bool _IsChecked;
      public bool IsChecked
      {
        get => _IsChecked;
        set
        {
          // Raises a notification on every assignment, even when the value does not change; the
          // other Option properties raise none.
          _IsChecked = value;
          OnPropertyChanged("IsChecked");
        }
      }

      public Option(long lID, string sName)
      {
        this.ID = lID;
        this.Name = sName;
      }

      public override string ToString()
      {
        return Name;
      }

      /// <summary>
      /// Equality and hash code use only ID, so two entries with the same ID but different names
      /// count as equal in IndexOf, lists and dictionaries.
      /// </summary>
      public override int GetHashCode()
      {
        return ID.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        if (obj == null || !(obj is Option))
          return false;
        else
          return ID == (obj as Option).ID;
      }
      #region INotifyPropertyChanged
      public event PropertyChangedEventHandler PropertyChanged;
      protected void OnPropertyChanged(string sProperty)
      {
        if (PropertyChanged != null)
          PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
      }
      #endregion
    }
    #endregion Options
  }


  #endregion

  #region TopBarSeparatorOption

  // -------------------------------------------------------------------------------------------
  // TopBarSeparatorOption
  // -------------------------------------------------------------------------------------------
  public class TopBarSeparatorOption : TopBarOption
  {
    #region Constructors
    public TopBarSeparatorOption(int id)
      : base(id)
    {

    }
    #endregion
  }

  #endregion

  #region TopBarDataTemplateSelector
  // -------------------------------------------------------------------------------------------
  // TopBarDataTemplateSelector
  // -------------------------------------------------------------------------------------------
  public class TopBarDataTemplateSelector : DataTemplateSelector
  {
    public DataTemplate TopBarButtonTemplate { get; set; }
    public DataTemplate TopBarComboTemplate { get; set; }
    public DataTemplate TopBarSeparatorTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      DataTemplate dataTemplate = base.SelectTemplate(item, container);
      if (item != null)
      {
        // The checks go by type, so TopBarToggleButtonOption, a subclass of TopBarButtonOption,
        // gets the button template. Any other item, including a plain TopBarOption, keeps the base
        // selector's result.
        if (item is TopBarButtonOption)
          dataTemplate = TopBarButtonTemplate;
        else if (item is TopBarComboOption)
          dataTemplate = TopBarComboTemplate;
        else if (item is TopBarSeparatorOption)
          dataTemplate = TopBarSeparatorTemplate;

      }
      return dataTemplate;
    }
  }
  #endregion

  #region TopBarComboBoxItemDataTemplateSelector
  // -------------------------------------------------------------------------------------------
  // TopBarComboBoxItemDataTemplateSelector
  // -------------------------------------------------------------------------------------------
  public class TopBarComboBoxItemDataTemplateSelector : DataTemplateSelector
  {


    public DataTemplate SelectedTemplate { get; set; }
    public DataTemplate ListTemplate { get; set; }

    /// <summary>
    /// A combo box's closed selection area is templated with the ComboBox itself as templated
    /// parent, while dropdown entries are templated by their item containers; this check tells the
    /// two apart. A container without a templated parent gets no template.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      DataTemplate dataTemplate = null;

      FrameworkElement frameworkElement = container as FrameworkElement;
      if (frameworkElement != null)
      {
        DependencyObject parent = frameworkElement.TemplatedParent as DependencyObject;
        if (parent != null)
        {
          if (parent is ComboBox)
            dataTemplate = SelectedTemplate;
          else
            dataTemplate = ListTemplate;

        }
      }
      return dataTemplate;
    }
  }
  #endregion
}

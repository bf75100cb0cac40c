/*
 * A bindable description of one navigation bar entry: its name, normal and selected images,
 * visibility, context menu, and the URI and data to navigate with. Name, both images, IsVisible
 * and Menu raise PropertyChanged on each set, even when the value is the same. ID, NavigationUri,
 * NavigationData and IsSyncOption are plain properties whose later changes are not announced.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;

namespace QuaviRex.Objects
{
  public class NavigationBarOption : System.ComponentModel.INotifyPropertyChanged
  {
    public long ID { get; set; }

    private string _Name;
    private System.Windows.Media.ImageSource _ImageSource;
    private System.Windows.Media.ImageSource _ImageSourceSelected;
    private ContextMenu _Menu;
    /// <summary>
    /// Entries are visible unless set otherwise, including when built with the parameterless
    /// constructor.
    /// </summary>
    private bool _IsVisible = true;

    public Uri NavigationUri { get; set; }
    public object NavigationData { get; set; }

    public string Name
    {
      get
      {
        return _Name;
      }
      set
      {
        _Name = value;
        OnPropertyChanged("Name");
      }
    }

    public System.Windows.Media.ImageSource ImageSource
    {
      get
      {
        return _ImageSource;
      }

      set
      {
        _ImageSource = value;
        OnPropertyChanged("ImageSource");
      }
    }

    public System.Windows.Media.ImageSource ImageSourceSelected
    {
      get
      {
        return _ImageSourceSelected;
      }

      set
      {
        _ImageSourceSelected = value;
        OnPropertyChanged("ImageSourceSelected");
      }
    }

    public bool IsSyncOption { get; set; }

    public bool IsVisible
    {
      get
      {
        return _IsVisible;
      }

      set
      {
        _IsVisible = value;
        OnPropertyChanged("IsVisible");
      }
    }

    public ContextMenu Menu
    {
      get
      {
        return _Menu;
      }

      set
      {
        _Menu = value;
        OnPropertyChanged("Menu");
      }
    }

    /// <summary>
    /// Chains to the full constructor with no navigation data.
    /// </summary>
    public NavigationBarOption(
      long lID,
      string sName,
      ImageSource imageSource,
      ImageSource imageSourceSelected,
      Uri navigationUri) : this(lID, sName, imageSource, imageSourceSelected, navigationUri, null)
    {
    }

    public NavigationBarOption(
      long lID,
      string sName,
      ImageSource imageSource,
      ImageSource imageSourceSelected,
      Uri navigationUri,
      object navigationData)
    {
      // Assigning through the properties raises PropertyChanged, but no handler can be attached
      // yet during construction, so nothing observes these notifications.
      ID = lID;
      Name = sName;
      ImageSource = imageSource;
      ImageSourceSelected = imageSourceSelected;
      NavigationUri = navigationUri;
      NavigationData = navigationData;
    }

    /// <summary>
    /// Leaves every property at its default: null references, ID 0, IsSyncOption false and
    /// IsVisible true.
    /// </summary>
    public NavigationBarOption()
    {
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string sProperty)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
      }
    }
  }
}

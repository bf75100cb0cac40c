/*
 * Turns a top-bar button into a cycling toggle. Parallel lists hold each option's image or emoji,
 * its value and its name, and ImageIndex marks the current option. Setting ImageIndex copies the
 * value from Values into SelectedValue, and setting SelectedValue looks up its index. Either one
 * can drive the other, because each setter stops once the values agree. The displayed Name, Image
 * and Emoji come from NextIndex, the option after the current one, and MoveToNextIndex advances
 * with the same wrap to 0.
 */
using QuaviRex.Options;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuaviRex.Controls
{
    public class TopBarToggleButtonOption : TopBarButtonOption
    {
        public bool Checkable { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is the same.
        /// </summary>
        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private object _SelectedValue;
        public object SelectedValue 
        { 
            get {  return _SelectedValue; }
            // Assigning a value equal to the current one does nothing. A value not found in Values
            // is stored while ImageIndex keeps its old position.
            set {  if (_SelectedValue == null || _SelectedValue.Equals(value) == false) 
                    {
                        _SelectedValue = value;
                        
                        int iCount = Values.Count;
                        for (int i = 0; i < iCount; i++)
                        {
                            if (Values[i].Equals(_SelectedValue))
                            {
                                ImageIndex = i;
                                return;
                            }
                        }
                    }
                }
        }

        public TopBarToggleButtonOption(int id, string sName) : this(id, null, Visibility.Visible, sName, null)
        {
        }

        /// <summary>
        /// The lists are kept parallel by index. Values and Names grow on every AddToggleOption
        /// call, Images only in the image overload and Emojis only in the emoji overload.
        /// </summary>
        List<BitmapImage> Images = new List<BitmapImage>();
        List<object> Values = new List<object>();
        List<string> Names = new List<string>();
        List<string> Emojis = new List<string>();

        public TopBarToggleButtonOption(int id, object data, Visibility visibility, string sName, object valueSelected) : base(id, data, visibility, (BitmapImage)null, sName)
        {
            _SelectedValue = valueSelected;
        }

        public void AddToggleOption(BitmapImage image, object value, string sName)
        {
            Images.Add(image);
            Values.Add(value);
            Names.Add(sName);

            // Only the add of the preselected value, or the first add without one, picks the
            // starting index. Later adds keep the current state.
            if (ImageIndex < 0)
            {
                if (SelectedValue == null)
                    ImageIndex = 0;
                else if (SelectedValue.Equals(value))
                    ImageIndex = OptionCount - 1;
            }

            // With the current option at 0, adding the second option makes 0 + 1 == 2 - 1 true.
            // The display is then refreshed to show the option just added, which is now NextIndex.
            if (ImageIndex + 1 == Names.Count - 1)
                UpdateImageAndName(); // Here for a timing issue
        }

        /// <summary>
        /// Emoji counterpart of the image overload, with the same starting-index and refresh rules.
        /// </summary>
        public void AddToggleOption(string sEmoji, object value, string sName)
        {
            Emojis.Add(sEmoji);
            Values.Add(value);
            Names.Add(sName);

            if (ImageIndex < 0)
            {
                if (SelectedValue == null)
                    ImageIndex = 0;
                else if (SelectedValue.Equals(value))
                    ImageIndex = OptionCount - 1;
            }

            if (ImageIndex + 1 == Names.Count - 1)
                UpdateImageAndName(); // Here for a timing issue
        }

        /// <summary>
        /// Stays -1 until an AddToggleOption call sets a starting index. The setter reads
        /// Values[index], so an index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        private int _ImageIndex = -1;
        public int ImageIndex
        {
            get { return _ImageIndex; }
            set
            {
                if (ImageIndex != value)
                {
                    _ImageIndex = value;

                    SelectedValue = Values[_ImageIndex];

                    UpdateImageAndName();
                }
            }
        }

        /// <summary>
        /// Counts images when there are any, and emojis otherwise.
        /// </summary>
        public int OptionCount
        {
            get 
            { 
                if (Images != null && Images.Count > 0)
                    return Images.Count;
                else if (Emojis != null && Emojis.Count > 0)
                    return Emojis.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// With 3 options, ImageIndex 2 wraps to 0, while 0 and 1 each step up by one.
        /// </summary>
        public void MoveToNextIndex()
        {
            if (ImageIndex >= OptionCount - 1)
                ImageIndex = 0;
            else
                ImageIndex += 1;
        }

        public void UpdateImageAndName()
        {
            Name = Names[NextIndex];
            if (Images.Count > 0)
                Image = Images[NextIndex];
            if (Emojis.Count > 0)
                Emoji = Emojis[NextIndex];
        }

        /// <summary>
        /// With 3 options, ImageIndex 2 gives NextIndex 0 and ImageIndex -1 also gives 0.
        /// </summary>
        public int NextIndex {
            get
            {
                int iNextIndex = ImageIndex + 1;
                if (iNextIndex >= OptionCount)
                    iNextIndex = 0;
                return iNextIndex;
            }
        }
    }
}

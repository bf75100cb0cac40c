/*
 * Describes one top-bar item: an integer ID, arbitrary Data, a visibility, and either an image or
 * an emoji with a name. Visibility, Image, Name and Emoji raise PropertyChanged only when the
 * value actually changes, and Emoji also announces IsEmojiForImage. FillContextMenuOptions passes
 * the caller's list to FillContextMenu handlers so they can add menu entries.
 */
using QuaviRex.Options;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuaviRex.Controls
{
    public class TopBarOption : INotifyPropertyChanged
    {
        public int ID;
        public object Data;
        public int Placement;
        public bool HiddenDueToSize;
        public double ActualWidth;
        public int OptionMenu;
        public class FillContextMenuArgs
        {
            public List<BaseOption<long>> ListMenuOptions;
            public FillContextMenuArgs(List<BaseOption<long>> listMenuOptions)
            {
                ListMenuOptions = listMenuOptions;
            }
        }
        /// <summary>
        /// Handlers receive the caller's own list inside FillContextMenuArgs, so entries they add
        /// end up directly in it.
        /// </summary>
        public delegate bool FillContextMenuHandler(object source, FillContextMenuArgs e);
        public event FillContextMenuHandler FillContextMenu;

        private Visibility _Visibility;
        public Visibility Visibility 
        { 
            get { return _Visibility; } 
            set { if (_Visibility != value) 
                { 
                    _Visibility = value; 
                    OnPropertyChanged("Visibility");

                    // If we are setting it visible, clear HiddenDueToSize True, because someone specifically set visibility.
                    if (value == Visibility.Visible)
                        HiddenDueToSize = false;
                } 
            }
        }

        private BitmapImage _Image;
        public BitmapImage Image
        {
            get { return _Image; }
            set
            {
                if (_Image != value)
                {
                    _Image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        private string _Name;
        public string Name 
        { 
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _Emoji;
        public string Emoji
        {
            get { return _Emoji; }
            set
            {
                if (_Emoji != value)
                {
                    _Emoji = value;
                    OnPropertyChanged("Emoji");
                    OnPropertyChanged("IsEmojiForImage");
                }
            }
        }
        /// <summary>
        /// Derived from Emoji, which is why the Emoji setter also raises a change for this name.
        /// Null or whitespace gives false.
        /// </summary>
        public bool IsEmojiForImage { get { return !string.IsNullOrWhiteSpace(Emoji); } }

        /// <summary>
        /// Shorthand for a visible option with no data, image or name. The cast picks the image
        /// constructor, since the string overload would also accept null in the fourth position.
        /// </summary>
        public TopBarOption(int id) : this(id, null, Visibility.Visible, (BitmapImage)null, null)
        {
        }

        /// <summary>
        /// The field behind Visibility starts at WPF's default, Visible. Passing Visible here
        /// therefore raises no change and leaves HiddenDueToSize untouched.
        /// </summary>
        public TopBarOption(int id, object data, Visibility visibility, BitmapImage image, string sName)
        {
            ID = id;
            Data = data;
            Visibility = visibility;
            Image = image;
            Name = sName;
        }

        /// <summary>
        /// Emoji counterpart of the image constructor, with Image left null.
        /// </summary>
        public TopBarOption(int id, object data, Visibility visibility, string sEmoji, string sName)
        {
            ID = id;
            Data = data;
            Visibility = visibility;
            Emoji = sEmoji;
            Name = sName;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
        }
        public void FillContextMenuOptions(List<BaseOption<long>> listOptions)
        {
            if (FillContextMenu != null)
                FillContextMenu(this, new FillContextMenuArgs(listOptions));
        }
    }
}

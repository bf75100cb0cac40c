/*
 * Models a top-bar entry whose value is one item from a list of options, keeping the chosen ID and
 * option object in step. Choosing by ID, option object, index or the constructor all go through
 * the ID-based UpdateSelection. That method looks the ID up in Options and raises change
 * notifications for all four selection properties together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace QuaviRex.Controls
{
    public class TopBarComboOption : TopBarOption
    {
        /// <summary>
        /// A choice in the list whose identity is its ID alone, so two instances with the same ID
        /// compare equal and hash alike even if their names differ.
        /// </summary>
        public class Option : INotifyPropertyChanged
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public BitmapImage Image { get; set; }
            public string SelectedName { get; set; }
            public bool Checkable { get; set; }

            private bool _IsChecked;

            public bool IsChecked { 
                get
                {
                    return _IsChecked;
                }
                set
                {
                    _IsChecked = value;
                    // Only IsChecked raises a change notification, so bound views are not told
                    // when the other properties change.
                    OnPropertyChanged("IsChecked");
                }
            }

            public object Tag { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public Option(long lID, string sName)
            {
                this.ID = lID;
                this.Name = sName;
            }

            public override string ToString()
            {
                return Name;
            }

            public override int GetHashCode()
            {
                return ID.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is Option))
                    return false;

                Option option = (Option)obj;
                return this.ID == option.ID;
            }

            protected void OnPropertyChanged(string sProperty)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
                }
            }
        }
        
        public DataTemplate ContextMenuTemplate { get; set; }
        public DataTemplate ContextMenuComboOptionsListTemplate { get; set; }

        public List<Option> Options { get; set; }
        private Int64 _SelectedID;

        public long SelectedID
        {
            get
            {
                return _SelectedID;
            }
            set
            {
                UpdateSelection(value);
            }
        }

        private Option _SelectedOption;

        public Option SelectedOption
        {
            get
            {
                return _SelectedOption;
            }
            set
            {
                UpdateSelection(value);
            }
        }

        public int SelectedIndex
        {
            get
            {
                // Yields -1 while nothing is selected. Because List.IndexOf uses Equals, this is
                // the first option whose ID matches.
                return Options.IndexOf(SelectedOption);
            }
            set
            {
                // An index outside Options throws, whereas an unknown ID is quietly ignored.
                UpdateSelection(Options[value].ID);
            }
        }

        public string SelectedName
        {
            get
            {
              
                // When ShowSelection is false, the chosen value is hidden by reporting no name.
                if (!ShowSelection)
                    return null;

                return SelectedOption?.Name;
            }
        }

        public TopBarComboOption(int id, string sName, List<Option> options, long lSelectedID, BitmapImage image) : this(id, sName, Visibility.Visible, options, lSelectedID, image)
        {
            
        }

        public bool ShowSelection { get; set; } = true;

        public TopBarComboOption(int id, string sName, Visibility visibility, List<Option> options, long lSelectedID, BitmapImage image) : base(id, null, visibility, image, sName)
        {
            this.Options = options;
            UpdateSelection(lSelectedID);
        }

        private void UpdateSelection(long lSelectedID)
        {
            // Skips the lookup and notifications when the ID is unchanged. The null check stops
            // the first call from being skipped: a fresh instance starts with ID 0 and no option,
            // so selecting ID 0 still does the lookup.
            if (lSelectedID == SelectedID && SelectedOption != null)
                return;

            if (Options != null)
            {
                // An ID that is not found leaves the previous selection in place and raises
                // nothing. With options 3 and 7 and 3 chosen, asking for 9 keeps 3, while asking
                // for 7 sets both fields and raises all four notifications.
                foreach (Option oOption in Options)
                {
                    if (oOption.ID == lSelectedID)
                    {
                        _SelectedID = oOption.ID;
                        _SelectedOption = oOption;
                        OnPropertyChanged("SelectedOption");
                        OnPropertyChanged("SelectedID");
                        OnPropertyChanged("SelectedIndex");
                        OnPropertyChanged("SelectedName");
                        break;
                    }
                }
            }

        }

        private void UpdateSelection(Option optionSelected)
        {
            // A null option is ignored, so the selection cannot be cleared through SelectedOption.
            if (optionSelected != null)
                UpdateSelection(optionSelected.ID);
        }

        private void UpdateWidth(ComboBox comboBox)
        {
        }

        /// <summary>
        /// A linear scan that returns the first option with the given ID, or null when none
        /// matches.
        /// </summary>
        public Option GetOption(long lID)
        {
            Option option = null;
            foreach (Option optionCur in this.Options)
            {
                if (optionCur.ID == lID)
                {
                    option = optionCur;
                    break;
                }
            }

            return option;
        }
    }
}

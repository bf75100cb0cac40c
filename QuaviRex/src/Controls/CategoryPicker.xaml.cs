/*
 * Shows the stored categories in a list box and reports the user's choice through the
 * CategoriesSelected event. The item list is loaded from a CategoryManager in the constructor and
 * reloaded whenever ShowCategoryAll or ShowCategoryUnfiled changes; those flags decide whether the
 * two special categories appear. Selection state lives in each CategoryItem's Selected flag and is
 * kept in step with SelectedCategoryList, a ";"-joined string of names: setting the string marks
 * the items, and OK or Cancel writes the marked names back before raising the event. In
 * single-select mode, picking an item raises the event at once with just that name.
 */
using QuaviRex.Database;
using QuaviRex.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for CategoryPicker.xaml
    /// </summary>
    public partial class CategoryPicker : UserControl
    {
        #region Delegate

        /// <summary>
        /// Event payload. SelectedCategoryList holds either the ";"-joined names or, in
        /// single-select mode, one name. Result is true for OK or a single pick and false for
        /// Cancel.
        /// </summary>
        public class CategoriesSelectedArgs
        {
            public string SelectedCategoryList;
            public bool Result;

            public CategoriesSelectedArgs(string sSelectedCategoryList, bool bResult)
            {
                SelectedCategoryList = sSelectedCategoryList;
                Result = bResult;
            }
        }

        public delegate void CategoriesSelectedHandler(object source, CategoryPicker.CategoriesSelectedArgs e);

        public event CategoriesSelectedHandler CategoriesSelected;

        #endregion

        /// <summary>
        /// Read while the list is built, and changing it rebuilds and re-filters the list.
        /// </summary>
        private static readonly DependencyProperty ShowCategoryAllProperty =
            DependencyProperty.Register("ShowCategoryAll", typeof(bool), typeof(CategoryPicker), new PropertyMetadata(false, OnShowCategoryChanged));

        private static readonly DependencyProperty ShowCategoryUnfiledProperty =
            DependencyProperty.Register("ShowCategoryUnfiled", typeof(bool), typeof(CategoryPicker), new PropertyMetadata(false, OnShowCategoryChanged));

        /// <summary>
        /// A rebuild creates fresh items with Selected false, so the selection is reapplied from
        /// SelectedCategoryList afterwards. CategoryItems must be assigned first, because the
        /// update walks that list. The ItemsSource is reset because a plain List raises no change
        /// notifications.
        /// </summary>
        private static void OnShowCategoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CategoryPicker picker = (CategoryPicker)d;
            picker.CategoryItems = picker.GetCategoryItems();
            picker.ListBoxCategories.ItemsSource = picker.CategoryItems;
            picker.UpdateCategoryItemSelection();
        }

        public bool ShowCategoryAll
        {
            get { return (bool)GetValue(ShowCategoryAllProperty); }
            set { SetValue(ShowCategoryAllProperty, value); }
        }

        public bool ShowCategoryUnfiled
        {
            get { return (bool)GetValue(ShowCategoryUnfiledProperty); }
            set { SetValue(ShowCategoryUnfiledProperty, value); }
        }

        /// <summary>
        /// Changes re-mark the items by name. Writing the same string again fires no callback,
        /// since WPF calls it only when the value differs.
        /// </summary>
        private static readonly DependencyProperty SelectedCategoryListProperty =
            DependencyProperty.Register("SelectedCategoryList", typeof(string), typeof(CategoryPicker), new PropertyMetadata(null, OnSelectedCategoryListChanged));

        public string SelectedCategoryList
        {
            get { return (string)GetValue(SelectedCategoryListProperty); }
            set { SetValue(SelectedCategoryListProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a dependency property, so the setter itself swaps the item
        /// template each time it is assigned.
        /// </summary>
        private bool _MultiSelect;

        public bool MultiSelect
        {
            get
            {
                return _MultiSelect;
            }
            set
            {
                _MultiSelect = value;

                OnMultiSelectChanged();
            }
        }

        /// <summary>
        /// Row model for the list box. Only Selected raises PropertyChanged, so code that sets it
        /// updates bound views, while changes to ID, Name or SpecialCode are not announced.
        /// </summary>
        public class CategoryItem : INotifyPropertyChanged
        {
            public long ID { get; set; }

            public string Name { get; set; }

            public Categories.SpecialCode SpecialCode { get; set; }

            /// <summary>
            /// SpecialCode exposed as a long.
            /// </summary>
            public long SpecialCodeLong
            {
                get { return (long)SpecialCode; }
            }

            private bool _Selected;
            public bool Selected
            {
                get { return _Selected; }
                set
                {
                    _Selected = value;
                    OnPropertyChanged("Selected");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string sProperty)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
                }
            }
        }

        private List<CategoryItem> CategoryItems { get; set; }

        public CategoryPicker()
        {
            InitializeComponent();

            // Loaded when the control is created and again when a show flag changes; categories
            // added later are not otherwise picked up by this instance.
            CategoryItems = GetCategoryItems();

            ListBoxCategories.ItemsSource = CategoryItems;
        }

        /// <summary>
        /// Reads every record from a new CategoryManager, taking column 0 as the ID, 1 as the name
        /// and 5 as the special code. Records whose code is AllCategories or Unfiled are kept only
        /// when the matching show flag is on.
        /// </summary>
        private List<CategoryItem> GetCategoryItems()
        {
            List<CategoryItem> categoryItems = new List<CategoryItem>();

            CategoryManager categoryManager = new CategoryManager();

            CategoryItem categoryItem = null;
            long nSpecialCode = 0;

            foreach (Record record in categoryManager)
            {
                nSpecialCode = record.GetLong(5);
                if ((nSpecialCode != (long)Categories.SpecialCode.AllCategories || ShowCategoryAll)
                    && (nSpecialCode != (long)Categories.SpecialCode.Unfiled || ShowCategoryUnfiled)
                    )
                {
                    categoryItem = new CategoryItem();
                    categoryItem.Name = record.GetString(1);
                    categoryItem.ID = record.GetLong(0);
                    categoryItem.Selected = false;
                    categoryItem.SpecialCode = (Categories.SpecialCode)record.GetLong(5);

                    categoryItems.Add(categoryItem);
                }
            }

            // Orders items by descending SpecialCode value, then by name with string.CompareTo,
            // which is culture-sensitive. Special categories with higher codes head the list, and
            // names with equal codes sort alphabetically, so "Home" comes before "Work".
            categoryItems.Sort((item1, item2) =>
            {
                return item1.SpecialCode > item2.SpecialCode ? -1 : item1.SpecialCode < item2.SpecialCode ? 1 : item1.Name.CompareTo(item2.Name);
            });

            return categoryItems;
        }

        private List<string> SelectedCategoryNames
        {
            get
            {
                List<string> selectedCategories = new List<string>();
                foreach (CategoryItem categoryItem in CategoryItems)
                {
                    if (categoryItem.Selected)
                    {
                        selectedCategories.Add(categoryItem.Name);
                    }
                }

                return selectedCategories;
            }
        }

        private List<long> SelectedCategoryIDs
        {
            get
            {
                List<long> selectedCategories = new List<long>();
                foreach (CategoryItem categoryItem in CategoryItems)
                {
                    if (categoryItem.Selected)
                    {
                        selectedCategories.Add(categoryItem.ID);
                    }
                }

                return selectedCategories;
            }
        }

        /// <summary>
        /// The Selected flags are written back into SelectedCategoryList before the event is
        /// raised, so handlers read the current choice.
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectedIDList();

            if (CategoriesSelected != null)
            {
                CategoriesSelected(this, new CategoriesSelectedArgs(SelectedCategoryList, true));
            }
        }

        /// <summary>
        /// Cancel also writes the current marks back into SelectedCategoryList before reporting
        /// Result false, so the property is updated even on cancel.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectedIDList();

            if (CategoriesSelected != null)
            {
                CategoriesSelected(this, new CategoriesSelectedArgs(SelectedCategoryList, false));
            }
        }

        /// <summary>
        /// Only single-select mode reacts here: the first newly selected item is reported
        /// immediately with Result true. In multi-select mode list selection is ignored, and the
        /// choice is gathered from the Selected flags when OK or Cancel is pressed.
        /// </summary>
        private void ListBoxCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!MultiSelect)
            {
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    if (CategoriesSelected != null)
                    {
                        CategoryItem categoryItem = e.AddedItems[0] as CategoryItem;

                        CategoriesSelected(this, new CategoriesSelectedArgs(categoryItem.Name, true));
                    }
                }
            }
        }

        /// <summary>
        /// Matching is by exact, case-sensitive name against the ";"-separated pieces. Duplicate
        /// names collapse into one dictionary key. Every item not named is cleared, so a null or
        /// empty list deselects everything.
        /// </summary>
        protected void UpdateCategoryItemSelection()
        {
            Dictionary<string, bool> selectedCategories = new Dictionary<string, bool>();

            string[] categories = Utility.StringToArray(SelectedCategoryList, ";");
            if (categories != null && categories.Length > 0)
            {
                foreach (string sCategory in categories)
                {
                    if (!string.IsNullOrEmpty(sCategory))
                    {
                        selectedCategories[sCategory] = true;
                    }
                }
            }

            if (CategoryItems != null && CategoryItems.Count > 0)
            {
                foreach (CategoryItem categoryItem in CategoryItems)
                {
                    categoryItem.Selected = selectedCategories.ContainsKey(categoryItem.Name);
                }
            }
        }

        /// <summary>
        /// Joins the names of marked items with ";", the same separator UpdateCategoryItemSelection
        /// reads. The assignment fires OnSelectedCategoryListChanged when the string differs,
        /// re-marking the items from the names just written.
        /// </summary>
        protected void UpdateSelectedIDList()
        {
            List<string> selectedCategories = new List<string>();
            foreach (CategoryItem categoryItem in CategoryItems)
            {
                if (categoryItem.Selected)
                {
                    selectedCategories.Add(categoryItem.Name);
                }
            }

            SelectedCategoryList = Utility.ArrayToString(selectedCategories.ToArray(), ";");
        }

        private static void OnSelectedCategoryListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CategoryPicker)d).UpdateCategoryItemSelection();
        }

        /// <summary>
        /// FindResource throws when the template key cannot be found, so both "ListItemMultiSelect"
        /// and "ListItemSingleSelect" must be reachable from this control before MultiSelect is
        /// set.
        /// </summary>
        private void OnMultiSelectChanged()
        {
            if (MultiSelect)
            {
                ListBoxCategories.ItemTemplate = (DataTemplate)this.FindResource("ListItemMultiSelect");
            }
            else
            {
                ListBoxCategories.ItemTemplate = (DataTemplate)this.FindResource("ListItemSingleSelect");
            }
        }
    }
}

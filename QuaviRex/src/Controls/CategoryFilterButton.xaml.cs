using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuaviRex.Controls
{
    /// <summary>
    /// The button over a list that shows its category filter and opens the filter choice. The
    /// names come from the page's CategoryFilterList (inherited DataContext) unless Categories is
    /// set; the page handles Click.
    /// </summary>
    public partial class CategoryFilterButton : UserControl
    {
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(IEnumerable<string>), typeof(CategoryFilterButton), new PropertyMetadata(null, OnCategoriesChanged));
        public IEnumerable<string> Categories
        {
            get { return (IEnumerable<string>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        private static readonly DependencyPropertyKey FilterTextPropertyKey = DependencyProperty.RegisterReadOnly("FilterText", typeof(string), typeof(CategoryFilterButton), new PropertyMetadata(null));
        public static readonly DependencyProperty FilterTextProperty = FilterTextPropertyKey.DependencyProperty;

        /// <summary>
        /// The chosen names joined with commas, or the all-categories text when none is chosen.
        /// </summary>
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
        }

        public event RoutedEventHandler Click;

        public CategoryFilterButton()
        {
            InitializeComponent();
            SetBinding(CategoriesProperty, new Binding("CategoryFilterList"));
            UpdateFilterText();
        }

        private static void OnCategoriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CategoryFilterButton)d).UpdateFilterText();
        }

        private void UpdateFilterText()
        {
            List<string> names = Categories?.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            SetValue(FilterTextPropertyKey, (names == null || names.Count == 0) ? App.GetString("AllCategories") : string.Join(", ", names));
        }

        private void ButtonFilter_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}

/*
 * Renders a category string inside GridCategoryList, either as a vertical list of colour swatches
 * with names or as a single "label: a, b" line. Setting Categories fires OnCategoriesChanged,
 * which picks the layout from UseColorCircle and rebuilds the grid from scratch. UseColorCircle
 * and CategoryManager are only read during that rebuild and trigger none themselves, so they must
 * be set before Categories to take effect. The string is split with the database multi-category
 * separator, and the colour layout resolves each name to a record through CategoryManager.
 */
using QuaviRex.Database;
using QuaviRex.Helpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for CategoryListItemControl.xaml
    /// </summary>
    public partial class CategoryListItemControl : UserControl
    {
        private const string TAG = "CategoryListItemControl";

        /// <summary>
        /// Only this property has a change callback. WPF invokes it only when the value actually
        /// differs, so assigning the same string again does not rebuild the grid.
        /// </summary>
        public static readonly DependencyProperty CategoriesProperty =
            DependencyProperty.Register("Categories", typeof(string), typeof(CategoryListItemControl), new PropertyMetadata(null, OnCategoriesChanged));

        public static readonly DependencyProperty CategoryManagerProperty =
            DependencyProperty.Register("CategoryManager", typeof(CategoryManager), typeof(CategoryListItemControl), new PropertyMetadata(null));
        
        public static readonly DependencyProperty UseColorCircleProperty =
            DependencyProperty.Register("UseColorCircle", typeof(bool), typeof(CategoryListItemControl), new PropertyMetadata(false));

        public string Categories
        {
            get { return (string)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        public CategoryManager CategoryManager
        {
            get { return (CategoryManager)GetValue(CategoryManagerProperty); }
            set { SetValue(CategoryManagerProperty, value); }
        }

        public bool UseColorCircle
        {
            get { return (bool)GetValue(UseColorCircleProperty); }
            set { SetValue(UseColorCircleProperty, value); }
        }

        public CategoryListItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static WPF callback that forwards to the instance. The type check guards the cast,
        /// though the property is registered only on this type.
        /// </summary>
        private static void OnCategoriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CategoryListItemControl)
            {
                CategoryListItemControl pThis = d as CategoryListItemControl;

                pThis.OnCategoriesChanged();
            }
        }

        private void OnCategoriesChanged()
        {
            BuildCategoryList();
        }

        /// <summary>
        /// The mode is chosen once per rebuild. Toggling UseColorCircle afterwards leaves the
        /// current layout in place until Categories changes again.
        /// </summary>
        private void BuildCategoryList()
        {
            if (UseColorCircle)
            {
                BuildCategoryListColorCircle();
            }
            else
            {
                BuildCategoryListText();
            }
        }

        /// <summary>
        /// Builds one grid row per category that resolves to a record, each row holding a
        /// one-record ColorListItem swatch followed by the name.
        /// </summary>
        private void BuildCategoryListColorCircle()
        {
            // Clearing first makes every build start empty, so a blank or whitespace Categories
            // value leaves an empty grid.
            GridCategoryList.Children.Clear();

            if (!string.IsNullOrWhiteSpace(Categories))
            {
                // When no manager was supplied, one is created and stored back through the
                // dependency property, so later rebuilds reuse it.
                if (CategoryManager == null)
                {
                    CategoryManager = new CategoryManager();
                }

                List<string> categoryList = BaseTable.ToList(Categories, Constants.DB.MULTICATEGORY_SEPERATOR);

                int nRowIndex = 0;

                if (categoryList != null && categoryList.Count > 0)
                {
                    foreach (string category in categoryList)
                    {
                        if (!string.IsNullOrWhiteSpace(category))
                        {
                            Record categoryRecord = CategoryManager.GetCategory(category);

                            // Names with no matching record are skipped without using a row. For
                            // example, "A", "Missing", "B" puts A in row 0 and B in row 1, so rows
                            // stay contiguous.
                            if (categoryRecord != null)
                            {
                                StackPanel stackPanel = new StackPanel()
                                {
                                    Orientation = Orientation.Horizontal,
                                    Margin = new Thickness(0, 2, 0, 0)
                                };

                                List<Record> categoryRecordList = new List<Record>();

                                ColorListItem colorListItem = new ColorListItem();

                                categoryRecordList.Add(categoryRecord);
                                colorListItem.Categories = categoryRecordList;

                                // A resource reference rather than a fixed value, so the swatch
                                // width follows the "CategoryListCircleSize" resource if it
                                // changes later.
                                colorListItem.SetResourceReference(UserControl.WidthProperty , "CategoryListCircleSize");

                                stackPanel.Children.Add(colorListItem);

                                TextBlock textBlockCategory = new TextBlock()
                                {
                                    Text = category,
                                    Margin = new Thickness(5, 0, 0, 0)
                                };

                                textBlockCategory.SetResourceReference(TextBlock.StyleProperty, "TextBlockViewValue");

                                stackPanel.Children.Add(textBlockCategory);

                                // Row definitions are added only when missing and are never
                                // removed. Rows left over from a longer earlier list stay, but
                                // being Auto-sized with no children they take no height.
                                Grid.SetRow(stackPanel, nRowIndex);

                                while (GridCategoryList.RowDefinitions.Count <= nRowIndex)
                                {
                                    RowDefinition rowDefinition = new RowDefinition();
                                    rowDefinition.Height = new GridLength(1.0, GridUnitType.Auto);

                                    GridCategoryList.RowDefinitions.Add(rowDefinition);
                                }

                                ++nRowIndex;

                                GridCategoryList.Children.Add(stackPanel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single row: a label from the "Categories" resource, a ":" separator, then the
        /// names joined with ", ".
        /// </summary>
        private void BuildCategoryListText()
        {
            GridCategoryList.Children.Clear();

            if (!string.IsNullOrWhiteSpace(Categories))
            {
                if (CategoryManager == null)
                {
                    CategoryManager = new CategoryManager();
                }

                List<string> categoryList =BaseTable.ToList(Categories, Constants.DB.MULTICATEGORY_SEPERATOR);

                string sCategories = "";

                if (categoryList != null && categoryList.Count > 0)
                {
                    // Blank entries are dropped and commas are placed only between kept names, so
                    // "Home", " ", "Work" yields "Home, Work" with no stray separator.
                    foreach (string category in categoryList)
                    {
                        if (!string.IsNullOrWhiteSpace(category))
                        {
                            if (sCategories.Length > 0)
                            {
                                sCategories += ", ";
                            }
                            sCategories += category;
                        }
                    }
                }

                // If every entry was blank, nothing is added and the grid stays empty, matching
                // the empty-input case.
                if (!string.IsNullOrWhiteSpace(sCategories))
                {
                    StackPanel stackPanel = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 2, 0, 0)
                    };

                    TextBlock textBlockCategoryLabel = new TextBlock();
                    textBlockCategoryLabel.SetResourceReference(TextBlock.StyleProperty, "TextBlockViewValue");
                    // The label text is a dynamic resource lookup keyed "Categories", not the
                    // Categories property value.
                    textBlockCategoryLabel.SetResourceReference(TextBlock.TextProperty, "Categories");

                    stackPanel.Children.Add(textBlockCategoryLabel);

                    // Despite its name, this block shows only the ":" separator. Its right margin
                    // of 5 spaces it from the joined names.
                    TextBlock textBlockCategoryValue = new TextBlock()
                    {
                        Text = ":",
                        Margin = new Thickness(0, 0, 5, 0)
                    };

                    textBlockCategoryValue.SetResourceReference(TextBlock.StyleProperty, "TextBlockViewValue");

                    stackPanel.Children.Add(textBlockCategoryValue);

                    TextBlock textBlockCategories = new TextBlock()
                    {
                        Text = sCategories
                    };

                    textBlockCategories.SetResourceReference(TextBlock.StyleProperty, "TextBlockViewValue");

                    stackPanel.Children.Add(textBlockCategories);

                    GridCategoryList.Children.Add(stackPanel);
                }
            }
        }
    }
}

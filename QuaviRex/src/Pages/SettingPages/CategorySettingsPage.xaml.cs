/*
 * Category settings page that gives XAML bindings localized option lists and a flag that gates
 * multi-category modes by product version. It also handles two buttons. One opens the category
 * list. The other looks for unused categories on a background task while a cancellable delay
 * dialog is shown modally. A continuation on the UI scheduler then closes the dialog, asks Yes/No
 * for each unused category and deletes those confirmed. Cancelling only stops the results from
 * being acted on, because the query itself still runs to completion.
 */
using System;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Collections.Generic;

using QuaviRex.Controls;
using QuaviRex.Prefs;
using QuaviRex.Options;
using System.Windows;
using QuaviRex.Dialogs;
using QuaviRex.Database;
using System.ComponentModel;
using QuaviRex.Pages.CategoryPages;

namespace QuaviRex.Pages.SettingPages
{
    public partial class CategorySettingsPage : BaseSettingsPage
    {
        private const string TAG = "CategorySettingsPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/CategorySettingsPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return null; } }

        protected override string PageDisplayName
        {
            get { return App.GetString("SettingsCategory"); }
        }

        private List<BaseOption<bool>> _UseMultipleCategoriesOptions;
        /// <summary>
        /// Lazily built and cached. The false option (single category) comes first, so list index 0
        /// maps to false.
        /// </summary>
        public List<BaseOption<bool>> UseMultipleCategoriesOptions
        {
            get
            {
                if (_UseMultipleCategoriesOptions == null)
                {
                    _UseMultipleCategoriesOptions = new List<BaseOption<bool>>();
                    _UseMultipleCategoriesOptions.Add(new BaseOption<bool>(App.GetString("SingleCategory"), false));
                    _UseMultipleCategoriesOptions.Add(new BaseOption<bool>(App.GetString("MultipleCategories"), true));
                }
                return _UseMultipleCategoriesOptions;
            }
        }

        private List<BaseOption<bool>> _MultiSelectOptions;
        /// <summary>
        /// Same pattern as the category-count list: false for single select comes first, then true
        /// for multi-select.
        /// </summary>
        public List<BaseOption<bool>> MultiSelectOptions
        {
            get
            {
                if (_MultiSelectOptions == null)
                {
                    _MultiSelectOptions = new List<BaseOption<bool>>();
                    _MultiSelectOptions.Add(new BaseOption<bool>(App.GetString("SingleSelect"), false));
                    _MultiSelectOptions.Add(new BaseOption<bool>(App.GetString("MultiSelect"), true));
                }
                return _MultiSelectOptions;
            }
        }

        private List<BaseOption<CategoryPrefs.CategorySearchOption>> _CategorySearchOptions;
        /// <summary>
        /// Maps the localized labels to the search scope: within the selected category first, all
        /// records second.
        /// </summary>
        public List<BaseOption<CategoryPrefs.CategorySearchOption>> CategorySearchOptions
        {
            get
            {
                if (_CategorySearchOptions == null)
                {
                    _CategorySearchOptions = new List<BaseOption<CategoryPrefs.CategorySearchOption>>();
                    _CategorySearchOptions.Add(new BaseOption<CategoryPrefs.CategorySearchOption>(App.GetString("WithinSelectedCategory"), CategoryPrefs.CategorySearchOption.SelectedCategory));
                    _CategorySearchOptions.Add(new BaseOption<CategoryPrefs.CategorySearchOption>(App.GetString("AllRecords"), CategoryPrefs.CategorySearchOption.AllCategories));
                }
                return _CategorySearchOptions;
            }
        }


        private List<BaseOption<CategoryPrefs.MultiCategoryModeOption>> _MultiCategoryModeOptions;
        /// <summary>
        /// Or is listed before And, and the page shows these modes only if
        /// IsMultiCategoryModeSupported allows it.
        /// </summary>
        public List<BaseOption<CategoryPrefs.MultiCategoryModeOption>> MultiCategoryModeOptions
        {
            get
            {
                if (_MultiCategoryModeOptions == null)
                {
                    _MultiCategoryModeOptions = new List<BaseOption<CategoryPrefs.MultiCategoryModeOption>>();
                    _MultiCategoryModeOptions.Add(new BaseOption<CategoryPrefs.MultiCategoryModeOption>(App.GetString("Or"), CategoryPrefs.MultiCategoryModeOption.Or));
                    _MultiCategoryModeOptions.Add(new BaseOption<CategoryPrefs.MultiCategoryModeOption>(App.GetString("And"), CategoryPrefs.MultiCategoryModeOption.And));
                }
                return _MultiCategoryModeOptions;
            }
        }

        private List<BaseOption<CategoryPrefs.ListCategoryColorOption>> _ListCategoryColorOptions;
        /// <summary>
        /// Two display styles for a category colour in lists, Circle then OnBackground, built once
        /// and cached.
        /// </summary>
        public List<BaseOption<CategoryPrefs.ListCategoryColorOption>> ListCategoryColorOptions
        {
            get
            {
                if (_ListCategoryColorOptions == null)
                {
                    _ListCategoryColorOptions = new List<BaseOption<CategoryPrefs.ListCategoryColorOption>>();
                    _ListCategoryColorOptions.Add(new BaseOption<CategoryPrefs.ListCategoryColorOption>(App.GetString("Circle"), CategoryPrefs.ListCategoryColorOption.Circle));
                    _ListCategoryColorOptions.Add(new BaseOption<CategoryPrefs.ListCategoryColorOption>(App.GetString("OnBackground"), CategoryPrefs.ListCategoryColorOption.OnBackground));
                }
                return _ListCategoryColorOptions;
            }
        }


        /// <summary>
        /// Are Multi-Category modes supported by the current year version
        /// </summary>
        public bool IsMultiCategoryModeSupported
        {
            get
            {
                // True for a DPCVersion of 2 or more: a value of 1 gives false and 2 gives true.
                return Product.DPCVersion >= 2;
            }
        }

        public CategorySettingsPage()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this page's option lists and the support flag.
            this.DataContext = this;
        }

        private void ButtonCategoryList_Click(object sender, RoutedEventArgs e)
        {
            CategoryListPage.ShowList(this.ParentWindow);
        }

        private void ButtonClearUnusedCategories_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonClearUnusedCategories_Click()");

            DialogDelayBox delayBox = new DialogDelayBox(App.GetString("CheckingCategories"), this.ParentWindow);
            
            // Captured by both lambdas. The cancel handler sets it, and the continuation reads it
            // once the query has finished.
            bool bCancel = false; 
            
            delayBox.ShowCancelButton = true;
            delayBox.CancelClick += (senderCancel, eCancel) =>
            {
                bCancel = true;
            };

            // The query runs on the thread pool so the UI can keep running the modal delay box
            // meanwhile.
            Task.Run(() =>
            {
                return App.DB.GetUnusedCategories();
            })
            .ContinueWith((T) =>
            {
                // The continuation is scheduled on TaskSchedulerUI, so the prompts and deletes run
                // on the UI thread. The box closes first, whatever the result, and this also ends
                // the ShowDialog call below.
                delayBox.Close();
                // If the query threw, reading Result throws here, before the cancel flag is
                // checked.
                List<Dictionary<string, object>> unusedCategories = T.Result;

                if (!bCancel)
                {
                    if (unusedCategories != null && unusedCategories.Count > 0)
                    {
                        Log.d(TAG, "ButtonClearUnusedCategories_Click() found " + unusedCategories.Count + " unused categories");

                        // One prompt per category: each Yes deletes right away, and a No skips
                        // only that one. There is no way to stop partway.
                        foreach (Dictionary<string, object> category in unusedCategories)
                        {
                            // A non-string value yields null through "as", while the autoid cast
                            // throws unless the value is a boxed long.
                            string clxcategory = category["clxcategory"] as string;
                            long autoid = (long)category["autoid"];

                            if (DialogPrompt.Show(App.GetString("DeleteConfirmation", clxcategory, null, null), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                            {
                                Log.d(TAG, "Deleting category: " + clxcategory);
                                App.DB.Categories.DeleteRecord(autoid);
                            }
                            else
                            {
                                Log.d(TAG, "Not Deleting category: " + clxcategory);
                            }
                        }
                    }
                    else
                    {
                        Log.d(TAG, "ButtonClearUnusedCategories_Click() found no unused categories");
                        // A null result and an empty list both end up here and show the same
                        // message.
                        DialogPrompt.Show(App.GetString("NoUnusedCategories"), DialogPrompt.PromptType.OK);
                    }
                }
                else
                {
                    Log.d(TAG, "ButtonClearUnusedCategories_Click() canceled");
                }
            }, TaskSchedulerUI);

            // The task is already running when this modal call starts, and the continuation's
            // Close call is what returns from it.
            delayBox.ShowDialog();
        }
    }
}

/*
 * Shows a row of quick options and gives each one an Alt+letter keyboard shortcut on the Page that
 * hosts the control. Each QuickOptionItem marks its shortcut by placing an underscore before a
 * letter in its name. When Items is set, OnItemsChanged reads those letters back and registers key
 * bindings on the parent page through a private command. That command calls
 * OnQuickOptionCommandShortcut, which selects the item in the list. Bindings from the previous
 * Items value are found through the stored command instance and removed first. A SelectedValue
 * change raises ClickQuickOptionItem with the list's current selection.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;


#endregion

namespace QuaviRex.Controls
{
    public partial class QuickOptionsHorizontalBar: System.Windows.Controls.UserControl
    {
        #region Constants

        private const string TAG = "QuickOptionsHorizontalBar";

        #endregion

        #region Constructors

        public QuickOptionsHorizontalBar()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The change callback fires only when the property is given another collection, not when
        /// items are added to or removed from the current one, so shortcuts are rebuilt only on
        /// replacement.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
                                                                                              typeof(ObservableCollection<QuickOptionItem>),
                                                                                              typeof(QuickOptionsHorizontalBar),
                                                                                              new PropertyMetadata(null, OnItemsChanged));

        public ObservableCollection<QuickOptionItem> Items
        {
            get
            {
                return((ObservableCollection<QuickOptionItem>)GetValue(ItemsProperty));
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// An option whose Name carries an underscore before its shortcut letter, the marker that
        /// OnItemsChanged later parses back.
        /// </summary>
        public class QuickOptionItem: Options.BaseOption<long>
        {
            // Optional Fields:
            public string ShortcutLetter = null;

            public QuickOptionItem(string sName, long lValue)
                : this(sName, lValue, null, null)
            {
            }

            public QuickOptionItem(string sName,
                                   long lValue,
                                   string sShortcutLetter)
                : this(sName, lValue, sShortcutLetter, null)
            {
            }

            /// <summary>
            /// The name is rewritten once, here, after the shortcut letter is stored; assigning
            /// ShortcutLetter later does not change Name.
            /// </summary>
            public QuickOptionItem(string sName,
                                   long lValue,
                                   string sShortcutLetter,
                                   object oTag)
                : base(sName, lValue, null, oTag)
            {
                ShortcutLetter = sShortcutLetter;
                UpdateNameWithShortcutLetter();
            }

            private void UpdateNameWithShortcutLetter()
            {
                // A name that already contains an underscore keeps its own marker, and an empty
                // name or letter leaves the name as it is.
                if (string.IsNullOrWhiteSpace(ShortcutLetter) == false &&
                    string.IsNullOrWhiteSpace(Name) == false &&
                    Name.IndexOf("_") < 0)
                {
                    // Find the character and add a '_' before the character:
                    int iIndex = Name.IndexOf(ShortcutLetter, StringComparison.InvariantCultureIgnoreCase);
                    if (iIndex >= 0)
                    {
                        // The first case-insensitive match is used, so the name "Weekly" with
                        // letter "k" becomes "Wee_kly"; a letter not found in the name leaves it
                        // unchanged.
                        Name = Name.Substring(0, iIndex) + "_" + Name.Substring(iIndex);
                    }
                }
            }
        }

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue",
                                                                                                     typeof(long),
                                                                                                     typeof(QuickOptionsHorizontalBar),
                                                                                                     new FrameworkPropertyMetadata(-1L,
                                                                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                            OnSelectedValueChanged));
        public long SelectedValue
        {
            get
            {
                return((long)GetValue(SelectedValueProperty));
            }
            set
            {
                SetValue(SelectedValueProperty, value);
            }
        }

        /// <summary>
        /// Reads and writes the list's selection directly; a selected object that is not a
        /// QuickOptionItem reads as null.
        /// </summary>
        public QuickOptionItem SelectedItem
        {
            get
            {
                return (ListOfItems.SelectedItem as QuickOptionItem);
            }
            set
            {
                ListOfItems.SelectedItem = value;
            }
        }

        #endregion

        #region Overrides

        #endregion

        #region Events

        #endregion

        #region Methods

        private void ListOfItems_KeyUp(object sender,
                                       System.Windows.Input.KeyEventArgs e)
        {
        }

        public event QuickOptionItemClicked ClickQuickOptionItem;
        public delegate void QuickOptionItemClicked(object sender,
                                                    QuickOptionItemSelectedArgs e);
        public class QuickOptionItemSelectedArgs
        {
            public QuickOptionItem Item;

            public QuickOptionItemSelectedArgs(QuickOptionItem item)
            {
                Item = item;
            }
        }

        private static void OnSelectedValueChanged(DependencyObject d,
                                                   DependencyPropertyChangedEventArgs e)
        {
            var rootControl = d as QuickOptionsHorizontalBar;

            if (rootControl != null)
            {
                rootControl.OnSelectedValueChanged();
            }
        }

        /// <summary>
        /// The event carries the list's current selection, not an item looked up by SelectedValue.
        /// It is not raised when nobody listens or nothing is selected.
        /// </summary>
        private void OnSelectedValueChanged()
        {
            Log.d(TAG, "OnSelectedValueChanged()");
            if (ClickQuickOptionItem != null)
            {
                var item = SelectedItem;
                if (item != null)
                {
                    ClickQuickOptionItem(this, new QuickOptionItemSelectedArgs(SelectedItem));
                }
            }
        }

        private static void OnItemsChanged(DependencyObject d,
                                           DependencyPropertyChangedEventArgs e)
        {
            var rootControl = d as QuickOptionsHorizontalBar;

            if (rootControl != null)
            {
                rootControl.OnItemsChanged();
            }
        }

        /// <summary>
        /// Walks up the visual tree, starting from the control's parent, and returns the nearest
        /// Page ancestor, or null when the control is not yet in a tree under a page.
        /// </summary>
        Page ParentPage
        {
            get
            {
                Page parentPage = null;

                var searchParent = this as DependencyObject;

                while (searchParent != null)
                {
                    searchParent = VisualTreeHelper.GetParent(searchParent);
                    if (searchParent is Page)
                    {
                        parentPage = searchParent as Page;
                        break;
                    }
                }
                return parentPage;
            }
        }

        private void OnItemsChanged()
        {
            Page parentPage = this.ParentPage;
            // Without a page nothing is removed or added, so items set before the control is
            // placed under a page get no shortcuts from this call.
            if (parentPage == null)
            {
                Log.d(TAG, "OnItemsChanged() unable to add input bindings, no parent page");
                return;
            }

            // Remove any previous input bindings:
            for (int i = parentPage.InputBindings.Count-1; i >= 0; i--)
            {
                // Iterating from the end lets RemoveAt drop entries without shifting ones not yet
                // visited. Only bindings that hold the command stored by the previous run are
                // removed, so the page's other bindings stay.
                var command = parentPage.InputBindings[i].Command as QuickOptionCommand;
                if (command != null && command == m_InputCommand)
                {
                    parentPage.InputBindings.RemoveAt(i);
                }
            }

            // A null collection still clears the old shortcuts above and leaves none in their
            // place.
            if (Items == null)
            {
                return;
            }

            // Add the new input key bindings:
            var inputCommand = new QuickOptionCommand(OnQuickOptionCommandShortcut);
            // A fresh command per run, remembered so the next run can find and remove exactly
            // these bindings.
            m_InputCommand = inputCommand;
            foreach (var item in Items)
            {
                if (item.Name != null)
                {
                    string sShortcutLetter = null;
                    int iIndex = item.Name.IndexOf("_");
                    // The letter is the character right after the first underscore, so "Wee_kly"
                    // gives "k"; an underscore at the end of the name gives no letter.
                    if (iIndex >= 0 && iIndex < item.Name.Length - 1)
                    {
                        sShortcutLetter = item.Name.Substring(iIndex + 1, 1);
                    }
                    try
                    {
                        if (string.IsNullOrWhiteSpace(sShortcutLetter) == false)
                        {
                            // Create and add the input binding:
                            var keyConverter = new KeyConverter();
                            // KeyConverter maps the letter to a Key, such as "k" to Key.K. A
                            // character with no Key name throws, and the catch below logs it and
                            // moves on to the next item.
                            var key = (Key)keyConverter.ConvertFromString(sShortcutLetter);
                            InputBinding keyBinding = new KeyBinding(inputCommand, key, ModifierKeys.Alt);
                            // The item travels as the command parameter so Execute can hand it
                            // back to OnQuickOptionCommandShortcut.
                            keyBinding.CommandParameter = item;
                            parentPage.InputBindings.Add(keyBinding);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.d(TAG, "OnItemsChanged()", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Marks which of the page's input bindings were added by this control.
        /// </summary>
        private QuickOptionCommand m_InputCommand = null;

        private delegate void OnQuickOptionCommandShortcutHandler(QuickOptionItem item);

        /// <summary>
        /// Adapts the shortcut handler to ICommand so it can back a KeyBinding. CanExecute is
        /// always true, so CanExecuteChanged has nothing to raise and its accessors are empty.
        /// </summary>
        private class QuickOptionCommand: ICommand
        {
            private OnQuickOptionCommandShortcutHandler Handler;

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public QuickOptionCommand(OnQuickOptionCommandShortcutHandler handler)
            {
                Handler = handler;
            }

            public bool CanExecute(object parameter)
            {
                return (true);
            }

            public void Execute(object parameter)
            {
                if (Handler != null)
                {
                    // A parameter that is not a QuickOptionItem arrives as null, which
                    // OnQuickOptionCommandShortcut ignores.
                    Handler(parameter as QuickOptionItem);
                }
            }
        }

        /// <summary>
        /// Selects the item in the list through SelectedItem; a null item is ignored.
        /// </summary>
        public void OnQuickOptionCommandShortcut(QuickOptionItem item)
        {
            if (item != null)
            {
                Log.d(TAG, "OnQuickOptionCommandShortcut(" + item.Name + ")");
                SelectedItem = item;
            }
        }

        #endregion
    }
}

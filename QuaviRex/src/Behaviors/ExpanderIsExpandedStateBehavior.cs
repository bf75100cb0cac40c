/*
 * Remembers, per group name, whether each Expander in a grouped ItemsControl is open, and restores
 * that state when the expander loads or its group changes. The state is a Dictionary<string, bool>
 * stored on the nearest ancestor ItemsControl, so every expander under that control shares one
 * map. The map is built on first read from the collection view's groups and the default, and
 * preferences then override it. Expanded and Collapsed events write into the map and save it as
 * two user preferences keyed from the enclosing BaseListPage. Loaded re-applies the state and
 * attaches a Collapse All / Expand All context menu.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xaml;

using Microsoft.Xaml.Behaviors;

using QuaviRex.Extensions;
using QuaviRex.Pages;

namespace QuaviRex.Behaviors
{
    public class ExpanderIsExpandedStateBehavior : Behavior<Expander>, INotifyPropertyChanged
    {
        private const string TAG = "ExpanderIsExpandedStateBehavior";

        /// <summary>
        /// Key into the shared state map; the callback lets OnGroupNameChanged re-sync the expander
        /// when the value changes after the first assignment.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(nameof(GroupName), typeof(string), typeof(ExpanderIsExpandedStateBehavior), new PropertyMetadata("", GroupNameChanged));
        /// <summary>
        /// Holds the shared map; it is set on the ancestor ItemsControl rather than on the
        /// behavior, so all expanders in that list read and write the same dictionary.
        /// </summary>
        public static readonly DependencyProperty ExpandedStateProperty = DependencyProperty.Register(nameof(ExpandedStateProperty), typeof(Dictionary<string, bool>), typeof(ExpanderIsExpandedStateBehavior), null);
        /// <summary>
        /// A nullable bool, so null means unset; it is read from the ItemsControl first and from
        /// the behavior second.
        /// </summary>
        public static readonly DependencyProperty IsExpandedDefaultProperty = DependencyProperty.Register(nameof(IsExpandedDefault), typeof(bool?), typeof(ExpanderIsExpandedStateBehavior));
        public string GroupName
        {
            get
            {
                return (string)this.GetValue(GroupNameProperty);
            }
            set
            {
                this.SetValue(GroupNameProperty, value);
            }
        }
        /// <summary>
        /// Set while a group name change after the first assignment switches the expander to the
        /// new group's state, so that Expanded or Collapsed event is not recorded.
        /// </summary>
        private bool SuppressNextExpansion = false;

        /// <summary>
        /// Null until the ancestor ItemsControl can be found. On first read it seeds every current
        /// group with IsExpandedDefault and then lets saved preferences overwrite those entries, so
        /// saved choices win. For example, groups A and B with default true and B saved as
        /// collapsed give A=true, B=false.
        /// </summary>
        public Dictionary<string, bool> ExpandedState
        {
            get
            {
                ItemsControl control = ItemControl;
                if (control == null)
                    return null;

                var oState = control.GetValue(ExpandedStateProperty) as Dictionary<string, bool>;
                if (oState == null)
                {
                    oState = new Dictionary<string, bool>();

                    foreach (string sGroupKey in AllGroups)
                    {
                        oState[sGroupKey] = IsExpandedDefault;
                    }

                    LoadExpandedStateFromPreferences(oState);

                    control.SetValue(ExpandedStateProperty, oState);
                }

                return oState;
            }
        }

        /// <summary>
        /// Falls back from the control's value to the behavior's own value and then to true; it
        /// also returns true while the expander is not loaded.
        /// </summary>
        public bool IsExpandedDefault
        {
            get
            {
                ItemsControl control = ItemControl;
                if (control == null)
                    return true;

                bool? bResult = (bool?)control.GetValue(IsExpandedDefaultProperty);
                if (!bResult.HasValue)
                {
                    bResult = (bool?)this.GetValue(IsExpandedDefaultProperty);
                    if (!bResult.HasValue)
                    {
                        bResult = true;
                    }
                }

                return bResult.Value;
            }
            set
            {
                ItemsControl control = ItemControl;
                if (control == null)
                {
                    Log.e(TAG, "DictionaryExpandedState failed, invalid control");
                    return;
                }
                // Written to both objects, so other expanders on the same control see the new
                // default through the first lookup step.
                control.SetValue(IsExpandedDefaultProperty, value);
                this.SetValue(IsExpandedDefaultProperty, value);
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion INotifyPropertyChanged

        /// <summary>
        /// A group missing from the map, such as one that appeared after the map was built, reads
        /// as the default.
        /// </summary>
        protected bool IsExpanded
        {
            get
            {
                bool bIsExpanded = IsExpandedDefault;

                Dictionary<string, bool> oState = ExpandedState;
                if (oState != null && oState.ContainsKey(GroupName))
                {
                    bIsExpanded = oState[GroupName];
                }

                return bIsExpanded;
            }
            set
            {
                Dictionary<string, bool> oState = ExpandedState;

                // Changes before Loaded are ignored. Preferences are saved only for a new key or a
                // changed value, so repeated events with the same state do not rewrite them.
                if (this.AssociatedObject.IsLoaded && oState != null)
                {
                    if (!oState.ContainsKey(GroupName) || oState[GroupName] != value)
                    {
                        oState[GroupName] = value;
                        SaveExpandedStateToPreferences(oState);
                    }
                }
            }
        }

        /// <summary>
        /// Walks visual parents up from the expander to the first ItemsControl, and returns null
        /// before the expander is loaded, so state reads then fall back to defaults.
        /// </summary>
        protected ItemsControl? ItemControl
        {
            get
            {
                if (this.AssociatedObject == null)
                    return null;

                if (this.AssociatedObject.IsLoaded == false)
                    return null;

                DependencyObject? oParentControl = this.AssociatedObject;
                while (oParentControl != null && (oParentControl is ItemsControl) == false)
                    oParentControl = VisualTreeHelper.GetParent(oParentControl);

                return oParentControl as ItemsControl;
            }
        }

        /// <summary>
        /// Same upward walk, stopping at the first BaseListPage; it supplies the preference key.
        /// </summary>
        protected BaseListPage? ListPageControl
        {
            get
            {
                if (this.AssociatedObject == null)
                    return null;

                if (this.AssociatedObject.IsLoaded == false)
                    return null;

                DependencyObject? oParentControl = this.AssociatedObject;
                while (oParentControl != null && (oParentControl is BaseListPage) == false)
                    oParentControl = VisualTreeHelper.GetParent(oParentControl);

                return oParentControl as BaseListPage;
            }
        }

        protected string? BasePreferenceKey
        {
            get
            {
                BaseListPage control = ListPageControl;
                if (control == null)
                    return null;

                return control.ExpandedStatePreferenceKey;
            }
        }

        /// <summary>
        /// For a base key K this gives K_Expanded; it is null when no BaseListPage encloses the
        /// expander.
        /// </summary>
        protected string? PreferenceKeyExpanded
        {
            get
            {
                string? sKey = BasePreferenceKey;
                if (sKey != null)
                    sKey += "_Expanded";

                return sKey;
            }
        }

        /// <summary>
        /// For a base key K this gives K_Collapsed, and null under the same condition as the
        /// expanded key.
        /// </summary>
        protected string? PreferenceKeyCollapsed
        {
            get
            {
                string? sKey = BasePreferenceKey;
                if (sKey != null)
                    sKey += "_Collapsed";

                return sKey;
            }
        }

        /// <summary>
        /// Names of the top-level groups of the default collection view over ItemsSource, converted
        /// with ToString. Groups with a null Name are skipped.
        /// </summary>
        protected List<string> AllGroups
        {
            get
            {
                // must return the key to every group in our list view
                List<string> oGroups = new List<string>();

                try
                {
                    ICollectionView? cv = CollectionViewSource.GetDefaultView(ItemControl.ItemsSource);
                    if (cv != null)
                    {
                        foreach (CollectionViewGroup group in cv.Groups)
                        {
                            if (group.Name != null)
                            {
                                oGroups.Add(group.Name.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "AllGroups", ex);
                }

                return oGroups;
            }
        }
        #region Overridden Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            // Applied before the handlers are hooked up. At this point the state usually cannot be
            // reached yet, so this typically expands the expander until Loaded applies the stored
            // value.
            this.AssociatedObject.IsExpanded = IsExpanded;
            this.AssociatedObject.Expanded += AssociatedObject_Expanded;
            this.AssociatedObject.Collapsed += AssociatedObject_Collapsed;
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        /// <summary>
        /// Removes exactly the three handlers that OnAttached added.
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.Expanded -= AssociatedObject_Expanded;
            this.AssociatedObject.Collapsed -= AssociatedObject_Collapsed;
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;

            base.OnDetaching();
        }

        #endregion Overridden Methods

        #region Event Handlers

        private void AssociatedObject_Collapsed(object sender, RoutedEventArgs e)
        {
            // The flag means this event came from OnGroupNameChanged's own switch, so it is
            // consumed and the stored value is re-asserted instead of being recorded.
            if (SuppressNextExpansion)
            {
                SuppressNextExpansion = false;
                this.AssociatedObject.IsExpanded = IsExpanded;
            }
            else
            {
                IsExpanded = false;
            }
        }

        private void AssociatedObject_Expanded(object sender, RoutedEventArgs e)
        {
            if (SuppressNextExpansion)
            {
                SuppressNextExpansion = false;
                this.AssociatedObject.IsExpanded = IsExpanded;
            }
            else
            {
                // A user expansion is recorded for the current group and persisted through the
                // IsExpanded setter.
                IsExpanded = true;
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // The ancestor ItemsControl is now reachable, so the real stored state replaces
            // whatever OnAttached applied.
            this.AssociatedObject.IsExpanded = IsExpanded;

            LoadMenu();
        }

        #endregion Event Handlers

        #region Control Methods

        /// <summary>
        /// Replaces the whole map: it clears it, sets every current group to the given value,
        /// stores that value as the control's default for groups added later, and saves. Saved
        /// entries for groups not currently shown are dropped because of the clear.
        /// </summary>
        public static void ResetIsExpanded(ExpanderIsExpandedStateBehavior behavior, ItemsControl? control, bool bIsExpanded)
        {
            if (behavior == null || control == null)
            {
                Log.e(TAG, "ResetIsExpanded() failed, invalid parameters");
                return;
            }

            Log.d(TAG, $"ResetIsExpanded({bIsExpanded}) START");

            Dictionary<string, bool>? state = control.GetValue(ExpandedStateProperty) as Dictionary<string, bool>;

            state.Clear();

            List<string>? allGroups = behavior.AllGroups;
            if (allGroups != null)
            {
                foreach (string sGroupKey in allGroups)
                {
                    state[sGroupKey] = bIsExpanded;
                }
            }

            // Only the control's default is changed; because IsExpandedDefault reads the control
            // first, that value takes precedence over the behavior's own value.
            control!.SetValue(IsExpandedDefaultProperty, bIsExpanded);

            behavior.SaveExpandedStateToPreferences(state);

            Log.d(TAG, "ResetIsExpanded() END");
        }

        /// <summary>
        /// Builds a fresh menu on each Loaded and attaches it to the ToggleButton that
        /// FindVisualChild returns; if none is found, the expander gets no menu.
        /// </summary>
        private void LoadMenu()
        {
            ContextMenu context = new ContextMenu();

            MenuItem menu = null;

            menu = new MenuItem();
            menu.Header = App.GetString("CollapseAll");
            menu.Click += MenuCollapseAll_Click;
            context.Items.Add(menu);

            menu = new MenuItem();
            menu.Header = App.GetString("ExpandAll");
            menu.Click += MenuExpandAll_Click;
            context.Items.Add(menu);

            System.Windows.Controls.Primitives.ToggleButton? togglebutton = ListViewExtensions.FindVisualChild<System.Windows.Controls.Primitives.ToggleButton>(this.AssociatedObject);
            if (togglebutton != null)
            {
                togglebutton.ContextMenu = context;
            }
        }

        private void MenuCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            ResetIsExpanded(this, ItemControl, false);
            // The items are refreshed after the reset so the displayed groups are regenerated and
            // pick up the new state.
            ItemControl?.Items.Refresh();
        }

        private void MenuExpandAll_Click(object sender, RoutedEventArgs e)
        {
            ResetIsExpanded(this, ItemControl, true);
            ItemControl?.Items.Refresh();
        }

        #endregion Control Methods

        private void OnPropertyChanged(string sPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
        }

        /// <summary>
        /// Stores the map as two ';'-joined lists, one for expanded names and one for collapsed
        /// names, with ';' inside a name encoded as %3B. For example, {"A;1": true, "B": false,
        /// "C": true} gives expanded "A%3B1;C" and collapsed "B".
        /// </summary>
        private void SaveExpandedStateToPreferences(Dictionary<string, bool>? state)
        {
            try
            {
                string? sKeyExpanded = PreferenceKeyExpanded;
                string? sKeyCollapsed = PreferenceKeyCollapsed;
                // With no page key there is nowhere to save, so the method returns without
                // writing.
                if (String.IsNullOrWhiteSpace(sKeyExpanded) || String.IsNullOrWhiteSpace(sKeyCollapsed))
                    return;

                if (state == null)
                    return;

                Log.d(TAG, "SaveExpandedStateToPreferences()");

                string? sFirstKey = null;
                string? sLastKey = null;
                int iCount = 0;

                List<string>? keyGroups = AllGroups;

                StringBuilder sbExpanded = new StringBuilder();
                StringBuilder sbCollapsed = new StringBuilder();

                foreach (string sKey in state.Keys)
                {
                    if (sFirstKey == null)
                        sFirstKey = sKey;
                    sLastKey = sKey;
                    iCount++;

                    if (state[sKey])
                    {
                        if (sbExpanded.Length > 0)
                            sbExpanded.Append(";");

                        sbExpanded.Append(EncodePreferenceStateKey(sKey));
                    }
                    else
                    {
                        if (sbCollapsed.Length > 0)
                            sbCollapsed.Append(";");

                        sbCollapsed.Append(EncodePreferenceStateKey(sKey));
                    }
                }

                // The first key, last key and count are only logged.
                Log.d(TAG, "First: " + sFirstKey + ", Last: " + sLastKey + ", Count: " + iCount);

                // Both lists are written even when empty, so an emptied list also replaces the
                // previous one.
                App.Prefs.App.SetUserPref(sKeyExpanded, sbExpanded.ToString());
                App.Prefs.App.SetUserPref(sKeyCollapsed, sbCollapsed.ToString());
            }
            catch (Exception ex)
            {
                Log.e(TAG, "SaveExpandedStateToPreferences()", ex);
            }
        }

        /// <summary>
        /// Adds entries from the two saved lists to the given map, including names for groups not
        /// currently present.
        /// </summary>
        private void LoadExpandedStateFromPreferences(Dictionary<string, bool>? state)
        {
            try
            {
                string? sKeyExpanded = PreferenceKeyExpanded;
                string? sKeyCollapsed = PreferenceKeyCollapsed;
                if (String.IsNullOrWhiteSpace(sKeyExpanded) || String.IsNullOrWhiteSpace(sKeyCollapsed))
                    return;

                if (state == null)
                    return;

                Log.d(TAG, "LoadExpandedStateFromPreferences()");

                string? sListExpanded = App.Prefs.App.GetUserPrefStr(sKeyExpanded, null);
                string? sListCollapsed = App.Prefs.App.GetUserPrefStr(sKeyCollapsed, null);

                if (String.IsNullOrWhiteSpace(sListExpanded) == false)
                {
                    var listExpanded = sListExpanded.ToList(";");
                    if (listExpanded != null)
                    {
                        foreach (string sKey in listExpanded)
                        {
                            state[DecodePreferenceStateKey(sKey)] = true;
                        }
                    }
                }
                // The collapsed list is applied after the expanded one, so a name found in both
                // ends up collapsed.
                if (String.IsNullOrWhiteSpace(sListCollapsed) == false)
                {
                    var listCollapsed = sListCollapsed.ToList(";");
                    if (listCollapsed != null)
                    {
                        foreach (string sKey in listCollapsed)
                        {
                            state[DecodePreferenceStateKey(sKey)] = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadExpandedStateFromPreferences()", ex);
            }
        }

        /// <summary>
        /// Escapes ';' so a group name cannot split the ';'-joined list it is saved in.
        /// </summary>
        static private string EncodePreferenceStateKey(string sKey)
        {
            if (sKey == null)
                return sKey;

            sKey = sKey.Replace(";", "%3B");

            return sKey;
        }

        /// <summary>
        /// Reverses EncodePreferenceStateKey on each entry read back from preferences.
        /// </summary>
        static private string DecodePreferenceStateKey(string sKey)
        {
            if (sKey == null)
                return sKey;

            sKey = sKey.Replace("%3B", ";");

            return sKey;
        }

        #region Callbacks

        /// <summary>
        /// Forwards the old and new values from the static dependency-property callback to the
        /// instance.
        /// </summary>
        private static void GroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ExpanderIsExpandedStateBehavior).OnGroupNameChanged(e.OldValue as string, e.NewValue as string);
        }

        #endregion

        /// <summary>
        /// The first assignment, whose old value is empty or whitespace, does nothing. Later
        /// changes move the expander to the new group's stored value. For example, if old group A
        /// is open and new group B is saved collapsed, IsExpanded becomes false, and the Collapsed
        /// handler clears the flag instead of recording false for B.
        /// </summary>
        private void OnGroupNameChanged(string? sOldName, string? sNewName)
        {
            if (!String.IsNullOrWhiteSpace(sOldName) && this.AssociatedObject != null)
            {
                // The next expansion is caused by the state change itself - in Group Name
                bool bIsExpanded = IsExpanded;
                // The flag is set only when the value really differs. Assigning the same value
                // raises no Expanded or Collapsed event, so a flag set then would stay armed and
                // swallow the user's next click.
                SuppressNextExpansion = this.AssociatedObject.IsExpanded != bIsExpanded;
                if (SuppressNextExpansion)
                {
                    this.AssociatedObject.IsExpanded = bIsExpanded;
                }
            }
        }
    }
}

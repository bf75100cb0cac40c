using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Converter for multiple checkbox menu items.
    /// </summary>
    /// <remarks>
    /// On reset we set the checkbox state to false irregardless of the actual state.
    /// This causes the actual items checkstate binding to bubble into the menu item and force it to false, as well.
    /// </remarks>
    internal class CheckBoxAmbiguousConverter : IMultiValueConverter
    {
        /// <summary>
        /// We have to use a list instead of a single table because the same converter will be used for multiple 
        /// list items.
        /// </summary>
        private List<long> _AmbiguousIDs;
        public List<long> AmbiguousIDs
        {
            get { return _AmbiguousIDs; }
            set
            {
                _AmbiguousIDs = value;
                OnAmbiguousIdsChanged();
            }
        }

        /// <summary>
        /// Keeps track of the ambiguous nature of each item.
        /// There is no notification so the XAML must manually refresh the bindings when necessary.
        /// </summary>
        private Dictionary<long, bool> _CurrentAmbiguousState;
        public Dictionary<long, bool> CurrentAmbiguousState
        {
            get { return _CurrentAmbiguousState; }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // args are bool bState
            // if null then update using ConvertBack to force false and ignore ambiguous

            bool? bNewValue = null;

            // A missing or non-bool state counts as false, and a non-long ID becomes 0.
            bNewValue = (values[0] is bool ? (bool)values[0] : false);
            long id = (values[1] is long ? (long)values[1] : (long)0);

            // if this is not the last checkbox click
            // and ambiguous set it to false
            // return null and bubble the value up to the parent
            // which causes all children to be null, also
            if (CurrentAmbiguousState != null
                && CurrentAmbiguousState.ContainsKey(id) && CurrentAmbiguousState[id]
                && bNewValue != false)
            {
                bNewValue = null;
            }
            else  // otherwise update to false and notify source that there are no ambiguities
            {
                bNewValue = bNewValue;
            }

            return bNewValue;  // return null for intermediate checkbox state or user has selected it from ambiguous state
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // this forces the source information to update... in our case, to reset ambiguous state

            object[] obj = new object[2];
            bool val = value != null && value is bool ? (bool)value : false;
            obj[0] = val;
            // A null ID is pushed back to the source, which resets the ambiguity, as the class
            // remarks describe.
            obj[1] = null;
            return obj;
        }

        /// <summary>
        /// Setting AmbiguousIDs rebuilds the lookup as a whole. Editing the list in place does not
        /// update it.
        /// </summary>
        private void OnAmbiguousIdsChanged()
        {
            if (AmbiguousIDs == null)
            {
                _CurrentAmbiguousState = null;
            }
            else
            {
                // populate a dictionary for faster lookups
                _CurrentAmbiguousState = new Dictionary<long, bool>();
                foreach (long id in AmbiguousIDs)
                {
                    CurrentAmbiguousState[id] = true;
                }
            }
        }
    }
}

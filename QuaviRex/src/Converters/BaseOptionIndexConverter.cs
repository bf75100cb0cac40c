/*
 * Maps a value of type T to its position in a list of BaseOption<T> entries, so that an
 * index-bound selector shows the matching option. ConvertBack maps a chosen index back to that
 * option's value. Options and DefaultValue are dependency properties, so markup can set or bind
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Options;

namespace QuaviRex.Converters
{
    public class BaseOptionIndexConverter<T> : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register("Options", typeof(List<BaseOption<T>>), typeof(BaseOptionIndexConverter<T>), new PropertyMetadata(null));
        public List<BaseOption<T>> Options
        {
            get { return (List<BaseOption<T>>)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register("DefaultValue", typeof(T), typeof(BaseOptionIndexConverter<T>), new PropertyMetadata(default(T)));
        public T DefaultValue
        {
            get { return (T)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int iIndex = (-1);
            List<BaseOption<T>> options = Options;

            if ((options != null) && (options.Count > 0))
            {
                // A null or wrongly typed value is replaced by DefaultValue before the search, so
                // the default option gets selected.
                if ((value == null) || (!(value is T))) {
                    value = DefaultValue;
                }

                for (int i = 0, j = options.Count; i < j; i++)
                {
                    if (options[i].Value.Equals((T)value))
                    {
                        iIndex = i;
                        break;
                    }
                }
            }

            // A missing match, or an empty or unset options list, falls back to index 0, the first
            // entry. For example, a value absent from a three-item list yields 0, not -1.
            if (iIndex < 0) {
                iIndex = 0;
            }

            return iIndex;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The incoming value is expected to be the selected index as an Int32.
            return Options[(Int32)value].Value;
        }
    }
}

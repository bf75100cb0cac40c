/*
 * Turns a stored backup path into display text for a one-way binding. A custom path is shown as it
 * is, while a null, blank or default path becomes a localized default-folder label that includes
 * App.DefaultBackupPath.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Pages.SettingPages
{
  public class BackupLocationConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string retVal = null;
      string BackupPath = value as string;

      // The comparison ignores case, so a path that differs from the default only in letter case
      // is still shown as the default label.
      if (!string.IsNullOrWhiteSpace(BackupPath) && !string.Equals(BackupPath, App.DefaultBackupPath, StringComparison.InvariantCultureIgnoreCase))
        retVal = BackupPath;
      else
        retVal = App.GetString("DefaultFolderWithPath", App.DefaultBackupPath);

      return retVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Only display conversion is supported; any attempt to write back through this converter
      // throws.
      throw new NotImplementedException();
    }
  }
}

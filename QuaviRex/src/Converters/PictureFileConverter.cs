/*
 * Resolves a picture file name to a Uri, trying the name as given and then through
 * App.GetPicturePath. When the binding target is ImageSource, it loads the file into a BitmapImage
 * and applies the rotation reported by BackgroundPictureHelper for files found through
 * GetPicturePath.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaviRex.Converters
{
    public class PictureFileConverter : IValueConverter
    {
        #region properties and variables

        private const string TAG = "PictureFileConverter";
        #endregion 

        #region Methods

        // Forward path.
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {

            object obj = null;
            int iRotation = 0;

            // A null, empty or whitespace value, or a file found under neither path, leaves the
            // result null.
            if (!string.IsNullOrWhiteSpace(value as string))
            {
                string sPictureFile = value as string;
                if (File.Exists(sPictureFile))
                {
                    // A name that exists as given is resolved against the current directory by
                    // GetFullPath, and no rotation is read for it.
                    obj = new Uri(Path.GetFullPath(sPictureFile));
                }
                else
                {
                    sPictureFile = App.GetPicturePath(sPictureFile, false);
                    if (File.Exists(sPictureFile))
                    {
                        obj = new Uri(App.GetPicturePath(value as string, false));
                        // Rotation is read only for files found through App.GetPicturePath.
                        iRotation = Helpers.BackgroundPictureHelper.GetOrientation(sPictureFile);
                    }
                }
                
            }

            // For any other target type the Uri itself is returned, so an image is built only when
            // an ImageSource is expected.
            if(obj != null && targetType == typeof(ImageSource))
            {
                BitmapImage bitmap = new BitmapImage();
               
                try
                {
                    bitmap.BeginInit();
                    bitmap.UriSource = obj as Uri;
                    // With OnLoad the whole image is read when EndInit runs, so the file is not
                    // kept open after the conversion.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                }
                catch (Exception e)
                {
                    Log.d(TAG, "Convert()", e);
                    // A load failure is logged and yields null instead of throwing into the
                    // binding.
                    bitmap = null;
                    Log.d(TAG, "Uri: " + (obj as Uri)?.ToString());
                }

                if(iRotation != 0 && bitmap != null)
                {
                    TransformedBitmap transform = new TransformedBitmap();
                    transform.BeginInit();
                    transform.Source = bitmap as BitmapSource;
                    // RotateTransform takes degrees, so a value of 90 turns the picture a quarter
                    // turn clockwise.
                    RotateTransform rotation = new RotateTransform(iRotation);
                    transform.Transform = rotation;

                    transform.EndInit();
                    
                    obj = transform;
                }
                else
                {
                    obj = bitmap;
                }
            }
            // The result is a TransformedBitmap, a BitmapImage, a Uri or null, depending on the
            // target type and the rotation.
            return obj; // overwrite "value"
        }

        // Back conversion.
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

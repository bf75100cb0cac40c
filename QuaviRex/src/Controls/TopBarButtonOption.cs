/*
 * A top-bar option whose constructors default Data to null and visibility to Visible, passing
 * either an image or an emoji, plus a name, to the base option.
 */
using QuaviRex.Options;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuaviRex.Controls
{
    public class TopBarButtonOption : TopBarOption
    {

        public TopBarButtonOption(int id, BitmapImage image, string sName) : this(id, null, Visibility.Visible, image, sName)
        {
        }
        public TopBarButtonOption(int id, string sEmoji, string sName) : base(id, null, Visibility.Visible, sEmoji, sName)
        {
        }
        public TopBarButtonOption(int id, object data, Visibility visibility, BitmapImage image, string sName) : base(id, data, visibility, image, sName)
        {
        }

    }
}

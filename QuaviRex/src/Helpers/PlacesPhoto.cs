/*
 * Holds one photo's reference, pixel size and HTML attributions; getPhoto passes reference, width
 * and height to PlacesAutocomplete.GetPhoto and returns its bytes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace QuaviRex.Helpers
{
    public class PlacesPhoto
    {
        public string PhotoReference;
        public int Height;
        public int Width;
        public byte[] getPhoto()
        {
            return PlacesAutocomplete.GetPhoto(PhotoReference, Width, Height);
        }
        public List<string> HtmlAttributions = new List<string>();
    }
}

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Google Places web API access shared by PlacesEntry (details) and PlacesPhoto (photos).
    /// </summary>
    public static class PlacesAutocomplete
    {
        private const string TAG = "PlacesAutocomplete";

        private const string PLACES_PHOTO_URL = "https://maps.googleapis.com/maps/api/place/photo";

        /// <summary>
        /// API key sent with every request. None ships with the program; without one the service
        /// refuses the requests.
        /// </summary>
        public static string API_KEY { get; set; } = "";

        /// <summary>
        /// Image bytes of a place photo scaled to fit within the given size, or null when the
        /// request fails or there is no reference.
        /// </summary>
        public static byte[] GetPhoto(string sPhotoReference, int iMaxWidth, int iMaxHeight)
        {
            if (string.IsNullOrEmpty(sPhotoReference))
                return null;

            string sURL = PLACES_PHOTO_URL;
            sURL += "?photoreference=" + System.Net.WebUtility.UrlEncode(sPhotoReference);
            if (iMaxWidth > 0)
                sURL += "&maxwidth=" + iMaxWidth;
            if (iMaxHeight > 0)
                sURL += "&maxheight=" + iMaxHeight;
            sURL += "&key=" + System.Net.WebUtility.UrlEncode(API_KEY);
            Log.d(TAG, "GetPhoto() " + sPhotoReference);

            return Inet.GetBytes(sURL, null);
        }
    }
}

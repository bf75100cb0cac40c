namespace QuaviRex
{
    /// <summary>
    /// Client versions that Product.DPCVersion is compared against.
    /// </summary>
    public static class ProductVersion
    {
        /// <summary>
        /// Version 2: notes are kept as rich text (Product.IsHTMLNoteSupported).
        /// </summary>
        public const int CE = 2;
    }
}

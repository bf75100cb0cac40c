namespace QuaviRex
{
    /// <summary>
    /// Fixed values shared by pages and controls.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Owner ID of records that belong to no user (the "Unassigned" row of the user list).
        /// </summary>
        public const long UNASSIGNED_ID = 0;

        public static class DB
        {
            /// <summary>
            /// Most rows a text search returns.
            /// </summary>
            public const int SEARCH_LIMIT_DEFAULT = 1000;

            /// <summary>
            /// Separator of the names in a multi-category field.
            /// </summary>
            public const char MULTICATEGORY_SEPERATOR = ';';

            /// <summary>
            /// Category filter entry that stands for "no category filter"; never a real category.
            /// </summary>
            public const string CATEGORY_NO_FILTER = "-";
        }

        public static class UserLevel
        {
            /// <summary>
            /// The first level (counting from Master, the widest) that may not see or manage the
            /// other users' data.
            /// </summary>
            public const Database.Users.UserLevel ManageSubUsers = Database.Users.UserLevel.Full;
        }

        /// <summary>
        /// Keys of the parameters pages hand to each other.
        /// </summary>
        public static class IntentKeys
        {
            public const string PARAMETER_CATEGORIES = Pages.BasePage.PARAMETER_CATEGORIES;
        }
    }
}

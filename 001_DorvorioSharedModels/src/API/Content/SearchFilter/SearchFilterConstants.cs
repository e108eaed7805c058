namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
    /// <summary>
    /// Names used in search and filter queries.
    /// </summary>
    public static class SearchFilterConstants
    {
        /// <summary>Document fields a query parameter can test.</summary>
        public static class QueryField
        {
            public const string CONTENT_TYPE = "ContentType";
            public const string REFERENCE_CONTENT_TYPE = "ReferenceContentType";
            public const string SOURCE = "Source";
            public const string TAG = "Tag";
            public const string EXTENSION = "Extension";
            public const string TYPE = "Type";
        }
    }
}

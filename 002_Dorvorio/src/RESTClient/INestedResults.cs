// Stand-in for RESTClient (REST helper library of the Azure storage client), written from this project's calls.
namespace RESTClient
{
    /// <summary>
    /// A paged result that wraps an array of items and their total count in named fields.
    /// </summary>
    public interface INestedResults<T>
    {
        /// <summary>Sets the items.</summary>
        void SetArray(T[] array);

        /// <summary>Sets the total count.</summary>
        void SetCount(uint count);

        /// <summary>Name of the JSON field that holds the items.</summary>
        string GetArrayField();

        /// <summary>Name of the JSON field that holds the count.</summary>
        string GetCountField();
    }
}

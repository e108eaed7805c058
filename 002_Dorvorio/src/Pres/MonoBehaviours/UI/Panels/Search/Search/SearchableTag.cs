/*
 * Holds the fixed token string that TagSearch prefix-matches user input against.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class SearchableTag
    {
        public string Token { get; }

        public SearchableTag(string token)
        {
            Token = token;
        }
    }
}

// Stand-in for Odin Inspector and Serializer (Sirenix.OdinInspector, Sirenix.Utilities), written from this project's calls.
namespace Sirenix.Utilities
{
    /// <summary>String helpers.</summary>
    public static class StringExtensions
    {
        /// <summary>Whether the string is null, empty or only white space.</summary>
        public static bool IsNullOrWhitespace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}

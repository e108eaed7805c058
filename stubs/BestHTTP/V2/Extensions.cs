// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using System.Text;

namespace BestHTTP.Extensions
{
    /// <summary>
    /// BestHTTP's string helpers.
    /// </summary>
    public static class Extensions
    {
        /// <summary>The string as ASCII bytes (characters above 127 become '?').</summary>
        public static byte[] GetASCIIBytes(this string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }
    }
}

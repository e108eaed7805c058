/*
 * Strips every configured token from a number string by plain replacement, in array order, before
 * a retry parse; with the tokens " " and "%", "1 000%" becomes "1000".
 */
namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class StandardStringNumberCleaner : IStringNumberCleaner
    {
        private string[] _tokensToRemove;
        public StandardStringNumberCleaner(string[] tokensToRemove)
        {
            _tokensToRemove = tokensToRemove;
        }

        public string CleanString(string clutteredStringNumber)
        {
            string theString = clutteredStringNumber;
            foreach (var tok in _tokensToRemove)
            {
                theString = theString.Replace(tok, "");
            }
            return theString;
        }
    }
}

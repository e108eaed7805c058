/*
 * Turns a ResourceClass value into a display label made of its class number or range followed by a
 * short production-status description. The class holds no state, so one instance can serve any
 * number of calls.
 */
namespace Dorvorio.Shared.Models.ProductionProfiles;

public class ResourceClassUtils
{
    /// <summary>
    /// Range members such as ZeroToThree get a combined label like "0-3"; Unknown and any value not
    /// named in the switch, which an enum can hold when cast from an integer, both return
    /// "Unknown".
    /// </summary>
    public string GetResourceClassLongName( ResourceClass rc )
    {
        switch( rc )
        {
            case ResourceClass.Unknown:
                return "Unknown";
            case ResourceClass.Zero:
                return "0 (Produced)";
            case ResourceClass.ZeroPlusOne:
                return "0+1 (Produced and in production)";
            case ResourceClass.ZeroToThree:
                return "0-3 (Produced to decided for production)";
            case ResourceClass.One:
                return "1 (In production)";
            case ResourceClass.Two:
                return "2 (Approved for production)";
            case ResourceClass.Three:
                return "3 (Decided for production)";
            case ResourceClass.Four:
                return "4 (Production in clarification phase)";
            case ResourceClass.FourToFive:
                return "4-5 (Production in clarification phase to likely, but unclarified)";
            case ResourceClass.FourToSeven:
                return "4-7 (Production in clarification phase to not evaluated)";
            case ResourceClass.Five:
                return "5 (Production likely, but unclarified)";
            case ResourceClass.Six:
                return "6 (Production unlikely)";
            case ResourceClass.Seven:
                return "7 (Production not evaluated)";
            case ResourceClass.Eight:
                return "8 (Prospects)";
            case ResourceClass.Nine:
                return "9 (Unmapped resources)";
            default:
                return "Unknown";
        }
    }
}

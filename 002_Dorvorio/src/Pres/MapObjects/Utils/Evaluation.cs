/*
 * Enumerates evaluation categories; Apa is first and the zero default.
 */
namespace Dorvorio.Pres.MapObjects.Utils
{
    public enum Evaluation
    {
        Apa,
        Round,
        Dataroom,
        Digitized,
        LicenceWork,
        NotEvaluated,
        Unknown
    }
}

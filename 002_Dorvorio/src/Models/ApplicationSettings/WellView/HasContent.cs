/*
 * A value type of four content flags plus the wellbore id they describe.
 */
namespace Dorvorio.Models.ApplicationSettings.WellView
{
    public struct HasContent
    {
        public bool HasCpi;
        public bool HasXrf;
        public bool HasXrd;
        public bool HasQemScan;
        public System.Guid WellboreId;
    }
}

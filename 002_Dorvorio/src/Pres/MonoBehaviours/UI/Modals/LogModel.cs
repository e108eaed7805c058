/*
 * Holds the wellbore name and parsed log shared by both import kinds. Validity requires a wellbore
 * name that is not the empty string, a type other than None, and a check supplied by each
 * subclass. CPI models need their raw log, and XRF models need the parsed log.
 */
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public abstract class LogModel
    {
        public string WellboreName { get; set; }
        public ILog Log { get; set; }

        public bool IsValid => WellboreName != string.Empty && LogType != LogType.None && IsBaseValid;

        public abstract LogType LogType { get; }
        protected abstract bool IsBaseValid { get; }
    }
    
    public class CpiLogModel : LogModel
    {
        public ICpiLog LogRaw { get; set; }
        public override LogType LogType { get; } = LogType.Cpi;
        protected override bool IsBaseValid => LogRaw != null;
    }
    
    public class XrfLogModel : LogModel
    {
        public CuttingsXrfLog XrfLog { get; set; }
        
        protected override bool IsBaseValid => Log != null;
        public override LogType LogType => LogType.Xrf;
    }
}

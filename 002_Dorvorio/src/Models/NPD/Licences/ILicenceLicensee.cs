/*
 * One licensee company's interest and SDFI in a licence, with validity dates, operator dates and
 * an IsOperator flag. IsOperator is a separate bool, so it can be read without checking the
 * operator dates.
 */
using System;

namespace Dorvorio.Models.NPD.Licences
{
    public interface ILicenceLicensee
    {
        string ProductionLicence { get;  }
        DateTime DateLicenseeValidFrom { get; }
        DateTime DateLicenseeValidTo { get;  }
        string CompanyLongName { get;  }
        double Interest { get; }
        double SDFI { get; }
        DateTime DateOperatorFrom { get; }
        DateTime DateOperatorTo { get;  }
        bool IsOperator { get; }
        DateTime DateUpdated { get;  }
        DateTime DateSynchNpd { get; }
    }
}

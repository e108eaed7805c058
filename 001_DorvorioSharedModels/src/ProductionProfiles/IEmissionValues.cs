/*
 * Contract for CO2 and NOx discharge totals held in lists parallel to a time list, filled one row
 * at a time or as whole series.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public interface IEmissionValues
{
    List<int> TimeValues { get; }
    List<double> Co2DischargeTotal { get; }
    List<double> NoxDischargeTotal { get; }

    void AddValues(int timeValue, double co2Value, double noxValue);

    void SetCo2Values(List<double> values);

    void SetNoxValues(List<double> values);
}

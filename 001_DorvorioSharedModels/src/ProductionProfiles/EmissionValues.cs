/*
 * Keeps CO2 and NOx discharge totals as two lists parallel to TimeValues. AddValues appends one
 * time and both totals together, while SetCo2Values and SetNoxValues replace a whole series by
 * reference without touching the time list or checking its length.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public class EmissionValues: IEmissionValues
{
    // Time values
    public List< int > TimeValues { get; }
    public List< double > Co2DischargeTotal { get; private set; }
    public List< double > NoxDischargeTotal { get; private set; }

    public EmissionValues()
    {
        TimeValues = new List< int >();
        Co2DischargeTotal = new List< double >();
        NoxDischargeTotal = new List< double >();
    }

    /// <summary>
    /// Uses the given lists directly, not copies.
    /// </summary>
    public EmissionValues( List< int > timeValues
                         , List< double > co2DischargeTotal
                         , List< double > noxDischargeTotal )
    {
        TimeValues = timeValues;
        Co2DischargeTotal = co2DischargeTotal;
        NoxDischargeTotal = noxDischargeTotal;
    }

    /// <summary>
    /// Each call grows all three lists by one, keeping index i aligned across them.
    /// </summary>
    public void AddValues( int timeValue, double co2Value, double noxValue )
    {
        TimeValues.Add( timeValue );
        Co2DischargeTotal.Add( co2Value );
        NoxDischargeTotal.Add( noxValue );
    }

    public void SetCo2Values( List< double > values )
    {
        Co2DischargeTotal = values;
    }

    public void SetNoxValues( List< double > values )
    {
        NoxDischargeTotal = values;
    }
}

/*
 * Plain serializable preference records for the application modal: a company and year, plus, for
 * each company and year, the application ContentIds in priority order. Each ToNiceObject returns
 * the instance itself.
 */
using System;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  public class ApaModalPreferences : ISerializable<ApaModalPreferences> {
    public string Company;
    public int Year;
    public ApplicationPriorityPreferences[] ApplicationPriority;
    
    public ApaModalPreferences(string company, int year, ApplicationPriorityPreferences[] applicationPriority) {
      Company = company;
      Year = year;
      ApplicationPriority = applicationPriority;
    }
    
    public ApaModalPreferences ToNiceObject() => this;
  }
  
  public class ApplicationPriorityPreferences : ISerializable<ApplicationPriorityPreferences> {
    public string Company;
    public int Year;
    /// <summary>
    /// An ordered list of ContentIds, null by default. ApaModel reorders loaded applications by it
    /// and overwrites it.
    /// </summary>
    public Guid[] ApplicationPriority;
    
    public ApplicationPriorityPreferences(string company, int year, Guid[] applicationPriority = null) {
      Company = company;
      Year = year;
      ApplicationPriority = applicationPriority;
    }
    
    public ApplicationPriorityPreferences ToNiceObject() => this;
  }
}

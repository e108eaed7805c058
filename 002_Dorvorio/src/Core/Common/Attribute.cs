/*
 * Holds name/value pairs and converts an attribute name plus parameters to and from a
 * "name[p1,p2]" string.
 */
using System.Linq;

namespace Dorvorio.Core.Common
{
  public struct Attribute
  {
    public string Name;
    public string Value;
    
    public Attribute(string name, string value)
    {
      this.Name = name;
      this.Value = value;
    }
    
    public override string ToString()
    {
      return Name + ": " + Value;
    }
  }

  public static class AttributeExtensions
  {
    /// <summary>
    /// Returns the bare name when parameters are null or all empty strings; otherwise ("x", "1",
    /// "2") gives "x[1,2]".
    /// </summary>
    public static string Serialize(string name, params string[] parameters)
    {
      if (parameters is null || !parameters.Any(p => p != ""))
        return name;
      
      return name + '[' + string.Join(",", parameters) + ']';
    }

    /// <summary>
    /// Inverts Serialize: "x[1,2]" gives ("x", ["1","2"]), "x" gives ("x", null) and null gives
    /// (null, null).
    /// </summary>
    public static (string, string[]) Deserialize(string attrWithParameters)
    {
      var splitName = attrWithParameters?.TrimEnd(']').Split('[');
      var name = splitName?.FirstOrDefault();
      var attributes = splitName is { Length: > 1 } ? splitName.LastOrDefault()?.Split(',') : null;
      return (name, attributes);
    }
  }
}

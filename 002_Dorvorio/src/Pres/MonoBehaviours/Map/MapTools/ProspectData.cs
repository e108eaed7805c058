/*
 * Holds a mutable map from attribute names to string values. Every constructor ends in the
 * dictionary one, which copies each pair through SetData.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public class ProspectData
    {
        public ProspectData() : this(new string[0])
        {
        }
        
        
        public readonly Dictionary<string, string> Data = new();
        /// <summary>
        /// Each attribute starts with an empty value. Duplicate names make ToDictionary throw.
        /// </summary>
        public ProspectData(string[] attributes) : this(attributes.ToDictionary(k => k, _ => ""))
        {
        }

        public ProspectData(Dictionary<string, string> attributes)
        {
            // A null dictionary leaves Data empty.
            if (attributes != null)
            {
                foreach (var pair in attributes)
                {
                    SetData(pair.Key, pair.Value);
                }
            }
        }
        
        public void SetData(string attribute, string value)
        {
            if (Data.ContainsKey(attribute))
            {
                Data[attribute] = value;
            }
            else
            {
                Data.Add(attribute, value);
            }
        }
    }
}

using System;

#nullable enable

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Berechnet den korrekten Anzeige-Namen für alle relevanten Prospect-Attribute.
    /// 
    /// Logik:
    /// 1. Entfernt unerwünschte Präfixe (z.B. "Parameters", "Probability", "Resources")
    /// 2. Entfernt führende Leerzeichen/Doppelpunkte
    /// </summary>
    public static class ProspectAttributeFormatter
    {
        private static readonly string[] PrefixesToRemove = new[]
        {
            "Parameters",
            "Probability",
            "Resources"
        };

        public static string GetDisplayName(string rawAttributeName)
        {
            string result = rawAttributeName;

            // Entferne Präfixe, damit aus "Parameters: Critical Factor" -> "Critical Factor" wird.
            bool prefixRemoved = false;
            foreach (var prefix in PrefixesToRemove)
            {
                // Replace removes every occurrence anywhere in the name, case-sensitively.
                // "Resources: Probability Index" becomes ":  Index", then "Index" after trimming.
                if (result.Contains(prefix))
                {
                    result = result.Replace(prefix, "");
                    prefixRemoved = true;
                    // Wir entfernen alle gefundenen.
                }
            }

            // Names without a prefix keep any leading colons or spaces.
            if (prefixRemoved)
            {
                // Trim mögliche Reste von Doppelpunkten oder Leerzeichen am Anfang
                result = result.TrimStart(':', ' ');
            }
            return result;
        }
    }
}

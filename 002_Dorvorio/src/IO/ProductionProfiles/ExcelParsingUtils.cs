/*
 * Maps free-text spreadsheet cells to enum values. Resource class cells are normalised and reduced
 * to their leading token, while project category cells must match exactly. Anything unrecognised
 * becomes the Unknown member rather than an exception.
 */
using System;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.IO.ProductionProfiles {
    public static class ExcelParsingUtils {
        public static ResourceClass ParseResourceClass(string input) {
            // Trimming and lower-casing first means "RC 2", " rc 2" and "Rc 2" all reach the
            // prefix check in the same form. A null input throws here.
            input = input.Trim().ToLower();
            if (input.StartsWith("rc ")) {
                // Input may be of the form "rc 2 - possible"
                input = input.Substring(3).Trim();
            }
            // Only the first space-separated token decides the class. For example, "rc 2 -
            // possible" becomes "2 - possible" and then "2", giving Two. An empty cell yields ""
            // and falls to Unknown.
            string firstPart = input.Split(new[] {' '}, StringSplitOptions.None)[0];
            switch (firstPart) {
            case "0":
                return ResourceClass.Zero;
            case "0+1":
                return ResourceClass.ZeroPlusOne;
            case "0-3":
                return ResourceClass.ZeroToThree;
            case "1":
                return ResourceClass.One;
            case "2":
                return ResourceClass.Two;
            case "3":
                return ResourceClass.Three;
            case "4":
                return ResourceClass.Four;
            case "4-5":
                return ResourceClass.FourToFive;
            case "5":
                return ResourceClass.Five;
            case "6":
                return ResourceClass.Six;
            case "7":
                return ResourceClass.Seven;
            case "8":
                return ResourceClass.Eight;
            case "9":
                return ResourceClass.Nine;
            default:
                return ResourceClass.Unknown;
            }
        }

        public static ProjectCategory ParseProjectCategory(string input) {
            // Exact, case-sensitive match with no trimming, so "a" or "A " return Unknown.
            switch (input) {
            case "A":
                return ProjectCategory.A;
            case "F":
                return ProjectCategory.F;
            default:
                return ProjectCategory.Unknown;
            }
        }
    }
}

/*
 * Turns text from source data into numbers and dates, and also converts between units and between
 * float and double. Most parsers return a default when the text does not parse: a caller-given
 * value, or NaN, 0 or DateTime.MaxValue in the shorter overloads. Number parsing tries invariant
 * culture first, then rewrites commas to periods, then uses an optional IStringNumberCleaner. Each
 * dictionary overload looks up a key, returns the default if the key is missing, and otherwise
 * hands the value to the string overload without a cleaner.
 */
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.NOD.Prospect;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dorvorio.Shared.Models.Internal.Utils
{
	/// <summary>
	/// A class that converts from source data into easier to work with data types.
	/// </summary>
	public class Conversions
	{
		/// <summary>
		/// Culture whose format the datePattern in ParseDate(string, string, DateTime) is matched
		/// against.
		/// </summary>
		private static readonly CultureInfo NorwegianCulture = new CultureInfo("nb-NO");
		private static readonly string ShortDateFormat = @"d";
		/// <summary>
		/// Invariant culture used by the float, int and dictionary date parsers, so results do not
		/// depend on the machine's culture.
		/// </summary>
		private static readonly IFormatProvider _cultureFormat = CultureInfo.InvariantCulture;

		/// <summary>
		/// Multiply degrees by DEG2RAD to get radians, or radians by RAD2DEG to get degrees; 180 *
		/// DEG2RAD is π.
		/// </summary>
		public const double DEG2RAD = Math.PI / 180.0;
		public const double RAD2DEG = 180.0 / Math.PI;

		/// <summary>
		/// Method to convert a string value, with delimited as "." or ",", to double.
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns>Returns the original value if double, else it returns zero.</returns>
		public static double TryConvertDouble(string strValue)
		{
			// Uses the current culture, unlike ParseDouble; a null string is not checked, and Trim
			// throws on it.
			strValue = strValue.Trim();

			var result = 0.0;
			if (Double.TryParse(strValue, out var value))
			{
				result = value;
			}
			else if (Double.TryParse(strValue.Replace(".", ","), out value))
			{
				result = value;
			}

			return result;
		}

		/// <summary>
		/// Replaces the delimiter "," with ".".
		/// </summary>
		/// <param name="input"></param>
		/// <returns>Returns the input with "," replaced by ".".</returns>
		private static string TryReplaceDelimiter(string input)
		{
			var output = input;

			// Every comma is replaced, so "2,5" becomes "2.5".
			if (input.Contains(","))
			{
				output = input.Replace(",", ".");
			}

			return output;
		}

		/// <summary>
		/// Converts strDoubleVal to double ignoring current culture.
		/// </summary>
		/// <param name="strDoubleVal">Double value as a string</param>
		/// <returns>A double. defaultValue if unable to convert strDoubleVal to double.</returns>
		public static double ParseDouble(string strDoubleVal, double defaultValue, IStringNumberCleaner cleaner = null)
		{
			// A null string returns defaultValue at once; otherwise parsing goes invariant
			// culture, then comma-to-period rewrite, then the cleaner. For example, "3,75" fails
			// the first try and parses as "3.75", giving 3.75.
			if (strDoubleVal == null) return defaultValue;

			if (!double.TryParse(strDoubleVal, NumberStyles.Float, CultureInfo.InvariantCulture, out double dubVal))
			{
				strDoubleVal = TryReplaceDelimiter(strDoubleVal);

				if (!double.TryParse(strDoubleVal, NumberStyles.Float, CultureInfo.InvariantCulture, out dubVal))
				{
					if (cleaner != null)
					{
						// The cleaner receives the string after the comma rewrite, not the
						// original text.
						if (!double.TryParse(cleaner.CleanString(strDoubleVal), NumberStyles.Float, CultureInfo.InvariantCulture, out dubVal))
						{
							dubVal = defaultValue;
						}
					}
					else
					{
						dubVal = defaultValue;
					}
				}
			}

			return dubVal;
		}

		/// <summary>
		/// With NaN as the default, callers must test the result with double.IsNaN, because NaN
		/// never equals itself.
		/// </summary>
		public static double ParseDouble(string strDoubleVal)
		{
			return ParseDouble(strDoubleVal, double.NaN);
		}

		public static double ParseDouble(IDictionary<string, string> dict, string key, double defaultValue)
		{
			if (!dict.TryGetValue(key, out string value))
				return defaultValue;

			return ParseDouble(value, defaultValue);
		}

		public static double ParseDouble(IDictionary<string, string> dict, string key)
		{
			return ParseDouble(dict, key, double.NaN);
		}

		public static float ParseFloat(string strFloatVal, float defaultValue, IStringNumberCleaner cleaner = null)
		{
			// Unlike ParseDouble there is no comma rewrite, so "2,5" gives defaultValue unless a
			// cleaner fixes it; null input fails TryParse, skips the cleaner and returns
			// defaultValue.
			if (!float.TryParse(strFloatVal, NumberStyles.Float, _cultureFormat, out float floatVal))
			{
				if (cleaner != null && strFloatVal != null)
				{
					if (!float.TryParse(cleaner.CleanString(strFloatVal), NumberStyles.Float, _cultureFormat, out floatVal))
					{
						floatVal = defaultValue;
					}
				}
				else
				{
					floatVal = defaultValue;
				}
			}

			return floatVal;
		}

		public static float ParseFloat(string strFloatVal)
		{
			return ParseFloat(strFloatVal, float.NaN);
		}

		public static float ParseFloat(IDictionary<string, string> dict, string key, float defaultValue)
		{
			if (!dict.TryGetValue(key, out string value))
				return defaultValue;

			return ParseFloat(value, defaultValue);
		}

		public static float ParseFloat(IDictionary<string, string> dict, string key)
		{
			return ParseFloat(dict, key, float.NaN);
		}

		public static double FloatToDouble(float value)
		{
			// To convert float to double doesnt work(?), therefore need to do some stuff..
			// Convert to string, split by ',' and count number of decimals after ','. Then use Math. Round to get correct double value
			var text = value.ToString();
			// The digit count comes from the current-culture ToString; exponent output such as
			// "1E-05" is parsed directly from that text instead.
			if (text.Contains("E"))
				return double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture);
			// Splitting on either mark yields two parts when there are decimals; for 2.25f the
			// text "2.25" (or "2,25") gives 2 decimals, and rounding the widened value to 2 places
			// gives 2.25 instead of the float's binary approximation.
			var splitOnComma = text.Replace(',', '.').Split('.');
			var decimals = splitOnComma.Length == 2 ? splitOnComma[1].Length : 0;
			return Math.Round(value, decimals);
		}

		public static float DoubleToFloat(double value, int decimals)
		{
			// Rounds in double before narrowing; for example DoubleToFloat(3.14159, 2) returns
			// 3.14f.
			return (float)Math.Round(value, decimals);
		}

		public static int ParseInt(string strIntVal, int defaultValue, IStringNumberCleaner cleaner = null)
		{
			// NumberStyles.Integer allows no decimal point, so "12.0" gives defaultValue, as does
			// any value outside the int range.
			if (!int.TryParse(strIntVal, NumberStyles.Integer, _cultureFormat, out int intVal))
			{
				if (cleaner != null && strIntVal != null)
				{
					if (!int.TryParse(cleaner.CleanString(strIntVal), NumberStyles.Integer, _cultureFormat, out intVal))
					{
						intVal = defaultValue;
					}
				}
				else
				{
					intVal = defaultValue;
				}
			}

			return intVal;
		}

		public static int ParseInt(string strIntVal)
		{
			// A default of 0 means a parsed "0" and a failed parse return the same value.
			return ParseInt(strIntVal, 0);
		}

		public static int ParseInt(IDictionary<string, string> dict, string key, int defaultValue)
		{
			if (!dict.TryGetValue(key, out string value))
				return defaultValue;

			return ParseInt(value, defaultValue);
		}

		public static int ParseInt(IDictionary<string, string> dict, string key)
		{
			return ParseInt(dict, key, 0);
		}

		public static string ParseText(IDictionary<string, string> dict, string key, string defaultValue)
		{
			if (!dict.TryGetValue(key, out string value))
				return defaultValue;

			// Matches "null" in any letter case; a null dictionary value makes ToLower throw.
			if (value.ToLower().Equals("null"))
				value = defaultValue;

			return value;
		}

		public static string ParseText(IDictionary<string, string> dict, string key)
		{
			return ParseText(dict, key, String.Empty);
		}

		public static string ParseText(string aString, string defaultValue)
		{
			// Unlike the dictionary overload, this match is case-sensitive, so "NULL" is returned
			// unchanged.
			if ("null".Equals(aString))
				return defaultValue;

			return aString;
		}

		public static string[] ParseTextArray(string[] aString)
		{
			// A null array becomes an empty array.
			if (aString == null)
				return new string[] { };

			if ("null".Equals(aString))
				return new string[] { };

			return aString;
		}

		public static DateTime ParseDate(string date, string datePattern, DateTime defaultDateValue)
		{
			if (DateTime.TryParseExact(date, datePattern, NorwegianCulture, DateTimeStyles.None, out DateTime parsedDate))
				return parsedDate;

			// Falls back to a current-culture parse when the exact nb-NO pattern does not match.
			if (DateTime.TryParse(date, out parsedDate))
				return parsedDate;

			// The default applies only to null, empty or whitespace input; other text that does
			// not parse returns the DateTime.MinValue left by the failed TryParse.
			if (string.IsNullOrWhiteSpace(date) || date.Equals(String.Empty))
				parsedDate = defaultDateValue;

			return parsedDate;
		}

		public static DateTime ParseDate(string date, string datePattern)
		{
			// DateTime.MaxValue is one of the values DateTimeUtils.IsMinOrMaxDate detects, so such
			// dates display as "N/A".
			return ParseDate(date, datePattern, DateTime.MaxValue);
		}

		public static DateTime ParseDate(string date)
		{
			return ParseDate(date, @"dd.MM.yyyy");
		}

		public static DateTime ParseDate(IDictionary<string, string> dict, string key, string datePattern, DateTime defaultValue)
		{
			if (!dict.TryGetValue(key, out string value))
				return defaultValue;

			if (string.IsNullOrWhiteSpace(value) || "null".Equals(value.ToLower()))
				return defaultValue;

			// Periods become slashes in both the pattern and the value, so they match under the
			// invariant culture, whose date separator is "/".
			datePattern = datePattern.Replace(".", "/");
			value = value.Replace(".", "/");

			// rDate is returned whether or not the parse succeeded; on failure it holds
			// DateTime.MinValue, not defaultValue.
			DateTime.TryParseExact(value, datePattern, _cultureFormat, DateTimeStyles.None, out DateTime rDate);
			return rDate;
		}

		public static void DrillingDecIncFromXYZ(double x1, double y1, double z1, double x2, double y2, double z2, out double decl, out double incl)
		{
			var x = x2 - x1;
			var y = y2 - y1;
			var z = z2 - z1;
			var decHorSqrt = Math.Sqrt(Math.Pow(x,2) + Math.Pow(y,2));
			var decVer = z;
			// decl is the angle from the +y axis toward +x, in degrees, so a step with x = 1 and y
			// = 0 gives 90; incl stays in radians, giving 0 for a purely vertical step and π/2 for
			// a horizontal one.
			decl = Math.Atan2(x, y) * Conversions.RAD2DEG;
			incl = Math.Atan2(decHorSqrt, decVer);
		}

		/// <summary>
		/// International foot; for example 100 feet gives 30.48 meters, and MetersToFeet divides by
		/// the same factor.
		/// </summary>
		private static float FootToMeter => 0.3048f;
		/// <summary>
		/// Converts feet to meters
		/// </summary>
		/// <param name="feet"></param>
		/// <returns>meters</returns>
		public static float FeetToMeters(float feet)
		{
			return feet * FootToMeter;
		}

		/// <summary>
		/// Converts meters to feet
		/// </summary>
		/// <param name="meters"></param>
		/// <returns>feet</returns>
		public static float MetersToFeet(float meters)
		{
			return meters/ FootToMeter;
		}
	}
}

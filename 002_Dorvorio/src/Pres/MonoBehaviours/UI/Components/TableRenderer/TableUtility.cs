/*
 * Classifies a table cell string as Block, Date, Number or String. The checks run in a fixed
 * order, and the first one that matches decides the type.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dorvorio.Core.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    public static class TableUtility
    {
        public enum ValueType
        {
            String,
            Block,
            Number,
            Date
        }
        
        public static ValueType GetValueType(string value)
        {
            // Requires both '/' and '-' plus a digits, non-digit, digits, dash, digit pattern, so
            // "12/3-4" is a Block.
            if (value.Contains('/') && value.Contains('-') && Regex.IsMatch(value, @"[0-9+]+\D[0-9+]+-[0-9+]"))
            {
                return ValueType.Block;
            }

            if (value.MightBeDate() && DateTime.TryParse(value, out DateTime dateTime) && dateTime.IsValid())
            {
                return ValueType.Date;
            }

            // Float parsing runs before int, and the int check only catches what float rejects.
            if (float.TryParse(value, out float _))
            {
                return ValueType.Number;
            }
            
            if (int.TryParse(value, out int _))
            {
                return ValueType.Number;
            }
            
            // "nan" in any letter case counts as a Number.
            if (value.ToLower() == "nan")
            {
                return ValueType.Number;
            }

            return ValueType.String;
        }
    }
}

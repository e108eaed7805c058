// Stand-in for FlexFramework.Excel (Excel workbook reader), written from this project's calls.
using System;
using System.Globalization;

namespace FlexFramework.Excel
{
    /// <summary>
    /// One cell value: whole numbers read as Integer, other numbers as Double, text as String.
    /// </summary>
    public class Cell
    {
        internal Cell(object raw)
        {
            if (raw is double d && Math.Abs(d % 1) < double.Epsilon && d >= int.MinValue && d <= int.MaxValue)
            {
                Value = (int)d;
            }
            else if (raw is string s && s.Length == 0)
            {
                Value = null;
            }
            else
            {
                Value = raw;
            }
        }

        /// <summary>The value (int, double, float, string, bool or DateTime), null for an empty cell.</summary>
        public object Value { get; }

        /// <summary>Whether the value is a whole number.</summary>
        public bool IsInteger => Value is int;

        /// <summary>Whether the value is a double.</summary>
        public bool IsDouble => Value is double;

        /// <summary>Whether the value is a float.</summary>
        public bool IsSingle => Value is float;

        /// <summary>Whether the value is text.</summary>
        public bool IsString => Value is string;

        /// <summary>The value as a whole number.</summary>
        public int Integer => Convert.ToInt32(Value, CultureInfo.InvariantCulture);

        /// <summary>The value as a double.</summary>
        public double Double => Convert.ToDouble(Value, CultureInfo.InvariantCulture);

        /// <summary>The value as a float.</summary>
        public float Single => Convert.ToSingle(Value, CultureInfo.InvariantCulture);

        /// <summary>The value as text.</summary>
        public string String => ToString();

        /// <inheritdoc />
        public override string ToString() => Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString() ?? string.Empty;
    }
}

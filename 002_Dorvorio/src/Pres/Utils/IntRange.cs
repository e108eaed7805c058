/*
 * Holds two small value helpers. DecimalInputValidation stores a decimal limit and forwards each
 * typed character to InputValidation.DecimalValidation. IntRange is an integer range with
 * inclusive bounds, clamping and a width.
 */
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public class DecimalInputValidation
    {
        /// <summary>
        /// null - unlimited
        /// </summary>
        public readonly int? MaxDecimals;

        /// <param name="maxDecimals">null | negative numbers - unlimited.</param>
        public DecimalInputValidation(int? maxDecimals) => MaxDecimals = maxDecimals;

        public char ValidateInput(string text, int index, char addedChar)
        {
            return InputValidation.DecimalValidation(text, index, addedChar, MaxDecimals);
        }
    }
    public class IntRange : IIntRange
    {
        public int From { get; }
        public int To { get; }

        public IntRange(int from, int to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Both ends count, so (3 to 5) includes 3, 4 and 5; when From exceeds To, nothing is
        /// included.
        /// </summary>
        public bool Includes(int value) => From <= value && value <= To;

        public int Restricted(int value) => Mathf.Clamp(value, From, To);

        public int Range() => Mathf.RoundToInt(Mathf.Abs(To - From));

        public FloatRange ToFloatRange =>
            new FloatRange(Mathf.RoundToInt(From), Mathf.RoundToInt(To));

        public override string ToString() => $"({From} to {To})";
    }

}

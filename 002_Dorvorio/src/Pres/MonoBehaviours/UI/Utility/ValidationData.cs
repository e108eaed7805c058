/*
 * Bundles what InputValidationElement needs to check one value type: a rule text, an example text,
 * a validity predicate, an equality comparer and a formatter. The shorter constructors default the
 * example to an empty string and equality to DefaultIsEqual.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public partial class ValidationData<TInputValue>
    {
        public string ValidationRule { get; private set; }
        public string ValidationExample { get; private set; }
        public Func<TInputValue, bool> Validate { get; private set; }
        /// <summary>
        /// The only public setter, so callers can change how the saved value is shown after
        /// construction.
        /// </summary>
        public Func<TInputValue, string> ValueToString { get; set; } = DefaultToString;
        public Func<TInputValue, TInputValue, bool> IsEqual { get; private set; }

        public ValidationData(
            string rule, 
            Func<TInputValue, bool> validate) 
                : this(rule, string.Empty, validate, DefaultIsEqual) {}

        public ValidationData(
            string rule, 
            string example, 
            Func<TInputValue, bool> validate) 
                : this(rule, example, validate, DefaultIsEqual) {}

        public ValidationData(
            string rule, 
            string example, 
            Func<TInputValue, bool> validate, 
            Func<TInputValue, TInputValue,bool> isEqual)
        {
            ValidationRule = rule;
            ValidationExample = example;
            Validate = validate;
            IsEqual = isEqual;
        }

        /// <summary>
        /// Validate always returns true and the texts are empty, so only the unsaved-changes dot
        /// can appear.
        /// </summary>
        public static ValidationData<TInputValue> AlwaysValidWithDefaultCompare() => 
            AlwaysValid(DefaultIsEqual);

        public static ValidationData<TInputValue> AlwaysValid(Func<TInputValue, TInputValue,bool> isEqual) => 
            new ValidationData<TInputValue>(string.Empty, string.Empty, _ => true, isEqual);
    }
}

using System.Collections.Generic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public partial class ValidationData<TInputValue>
    {
        /// <summary>
        /// The value's own text, empty for null.
        /// </summary>
        private static string DefaultToString(TInputValue value)
        {
            return value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Equality by the type's default comparer.
        /// </summary>
        private static bool DefaultIsEqual(TInputValue a, TInputValue b)
        {
            return EqualityComparer<TInputValue>.Default.Equals(a, b);
        }
    }
}

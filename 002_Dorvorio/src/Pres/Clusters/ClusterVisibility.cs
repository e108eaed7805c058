using System;
using Dorvorio.Core.Watchables;

namespace Dorvorio.Pres.Clusters
{
    /// <summary>
    /// Whether a clustered map object shows on its own: the rule is evaluated again on each
    /// RefreshVisible and the result kept in IsVisible.
    /// </summary>
    public class ClusterVisibility
    {
        private readonly Func<bool> _isVisible;

        /// <summary>The last evaluated visibility.</summary>
        public BoolWatchable IsVisible { get; } = new BoolWatchable();

        /// <summary>
        /// Visibility by the given rule, evaluated at once.
        /// </summary>
        public ClusterVisibility(Func<bool> isVisible)
        {
            _isVisible = isVisible;
            RefreshVisible();
        }

        /// <summary>
        /// Evaluates the rule again.
        /// </summary>
        public void RefreshVisible()
        {
            IsVisible.Value = _isVisible == null || _isVisible();
        }
    }
}

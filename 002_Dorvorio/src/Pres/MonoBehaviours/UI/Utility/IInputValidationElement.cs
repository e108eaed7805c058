/*
 * An input field with watchable unsaved and error flags, validation, example and last-saved texts,
 * and calls to retheme, refresh indicators and reset changes.
 */
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Theme;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public interface IInputValidationElement
    {
        BoolWatchable HasUnsavedChanged { get; }
        BoolWatchable HasError { get; }
        string ValidationText { get; }
        string ExampleText { get; }
        string PreviousSavedValueText { get; }
        void SetTheme(IUiStyle style);
        void RefreshIndicators();
        void ResetChanges();
    }
}

/*
 * A preferences section with a name, its RectTransform, and Init and SetTheme calls.
 */
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences
{
    public interface IPreferencesCategory
    {
        string Name { get; }

        RectTransform RectTransform { get; }

        void Init();
        void SetTheme(IUiStyle style);
    }
}

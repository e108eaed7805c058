/*
 * Describes a selectable list row with a click callback, a theme setter and a selected-state
 * visual toggle.
 */
using System;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    public interface IListItemSelectable
    {
        RectTransform RectTr { get; }
        Action OnClicked { get; set; }

        void SetTheme(IUiStyle style);
        void SetSelectedVisuals(bool isSelected);
    }
}

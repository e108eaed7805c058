/*
 * Describes one filter control in the filters panel: an id and data type, an always-active flag,
 * the IFilterModel it exposes, visibility and theme calls, a name-label refresh and a destroy
 * callback.
 */
using System;
using Dorvorio.Core.Filters;
using Dorvorio.Pres.Theme;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers
{
    public interface IFilterController
    {
        Guid Id { get; }
        DataType DataType { get; }
        bool AlwaysActive { get; set; }

        void SetControllerVisible(bool visible);
        RectTransform RectTr { get; }
        IFilterModel Model { get; }
        Action OnDestroying { get; set; }
        void SetTheme(IUiStyle style);
        void UpdateNameLabel();
    }
}

/*
 * Base for info panels tied to a map object. It stores the view model's MapObject and Name
 * together with the tab views it is given, and leaves DataType and GeneralTab to subclasses.
 */
using System;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Mapbox.Utils;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class InfoPanelView<TMapObject> : IInfoPanelView where TMapObject : MapObject
    {
        public readonly TMapObject MapObject;

        protected InfoPanelView(InfoPanelViewModel<TMapObject> viewModel, ITabView[] tabs)
        {
            MapObject = viewModel.MapObject;

            Name = viewModel.Name;

            Tabs = tabs;
        }

        public string Name { get; }

        public abstract Shared.Models.Internal.DataManagement.DataType DataType { get; }

        public ITabView[] Tabs { get; }
        public abstract UnityEngine.RectTransform GeneralTab { get; }

        public virtual Vector2d[] GeometryPreview { get; }

        public virtual Action InspectView { get; }

        /// <summary>
        /// A subclass that overrides InspectView with a non-null action reports HasInspectView as
        /// true without further code.
        /// </summary>
        public virtual bool HasInspectView => InspectView != null;

        public void Dispose()
        {
        }
    }
}

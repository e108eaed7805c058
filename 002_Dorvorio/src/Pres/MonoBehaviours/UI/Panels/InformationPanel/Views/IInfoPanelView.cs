/*
 * Describes an information panel view for one data type: a name, tab views, a general tab, an
 * inspect action and disposal. Each tab supplies its content RectTransform and is disposable.
 */
using System;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public interface IInfoPanelView
    {
        string Name { get; }
        DataType DataType { get; }
        ITabView[] Tabs { get; }
        RectTransform GeneralTab { get; }
        Action InspectView { get; }
        
        void Dispose();
    }

    public interface ITabView : IDisposable
    {
        string Name { get; }
        RectTransform GetContent();
    }
}

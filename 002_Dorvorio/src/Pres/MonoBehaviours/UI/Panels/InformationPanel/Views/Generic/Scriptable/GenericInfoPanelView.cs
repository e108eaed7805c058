/*
 * Builds an info panel view from a GenericInfoPanelViewModel by turning each serialized tab view
 * model into the matching tab view, chosen by its TabType. MakeTabs keeps the input order, so tab
 * i of the panel comes from Tabs[i] of the view model. The panel has no general tab and no inspect
 * action. Dispose disposes every tab it created.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic.Scriptable;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic.Scriptable
{
    public class GenericInfoPanelView : IInfoPanelView
    {
        public string Name { get; }
        public DataType DataType { get; }

        public ITabView[] Tabs { get; }
        public RectTransform GeneralTab { get; }
        public Action InspectView { get; }
        public bool HasInspectView { get; }

        public GenericInfoPanelView(GenericInfoPanelViewModel viewModel)
        {
            Name = viewModel.Name;
            DataType = viewModel.DataType;
            Tabs = MakeTabs(viewModel);

            GeneralTab = null;
            InspectView = null;
            HasInspectView = false;
        }

        /// <summary>
        /// Returns an array the same length as viewModel.Tabs, and an empty Tabs gives an empty
        /// array. Any exception from building a tab, including one for an unknown TabType,
        /// propagates and stops construction of the whole panel.
        /// </summary>
        public static ITabView[] MakeTabs(GenericInfoPanelViewModel viewModel)
        {
            var tabs = new ITabView[viewModel.Tabs.Length];

            for (var i = 0; i < viewModel.Tabs.Length; i++)
            {
                var newTab = CreateTabViewFromViewModel(viewModel.Tabs[i]);

                tabs[i] = newTab;
            }

            return tabs;
        }

        private static ITabView CreateTabViewFromViewModel(IInfoPanelTab tab)
        {
            // The `as` casts below give null when the tab is not of the expected serializable
            // type, so the view model constructors receive null instead of failing at the cast.
            var e = tab.TabType;
            switch (e)
            {
                case InfoPanelTabType.TextListAndImage:
                    // If building from the older serializable type throws, for example because the
                    // cast gave null, the same tab is retried as the New variant of that type. An
                    // exception from that second attempt is not caught.
                    try
                    {
                        return new GenericGeneralInfoTabView(
                            new GenericTextListAndImageTabViewModel(tab as SerializableTextListAndImageTabViewModel));
                    }
                    catch (Exception e1)
                    {
                        return new GenericGeneralInfoTabView(
                            new GenericTextListAndImageTabViewModel(
                                tab as SerializableTextListAndImageTabViewModelNew));
                   }


                // Text-only lists reuse the list-and-image view and view model, with the same
                // older-then-New fallback as above.
                case InfoPanelTabType.TextList:
                    try
                    {
                        return new GenericGeneralInfoTabView(
                            new GenericTextListAndImageTabViewModel(tab as SerializableTextListTabViewModel));
                    }
                    catch (Exception e2)
                    {
                        return new GenericGeneralInfoTabView(
                            new GenericTextListAndImageTabViewModel(tab as SerializableTextListTabViewModelNew));
                    }


                case InfoPanelTabType.ImageOnly:
                    return new GenericImageOnlyTabView(
                        new GenericImageOnlyTabViewModel(tab as SerializableImageOnlyViewModel));

                case InfoPanelTabType.ImageGallery:
                    return new GenericImageGalleryTabView(
                        new GenericImageGalleryViewModel(tab as SerializableImageGalleryViewModel));

                case InfoPanelTabType.BarGraph:
                    return new GenericBarGraphTabView(
                        new GenericBarGraphTabViewModel(tab as SerializableAxisGraphModel));

                case InfoPanelTabType.PieGraph:
                    return new GenericPieGraphTabView(
                        new GenericPieChartTabViewModel(tab as SerializablePieGraphModel));

                case InfoPanelTabType.TaskList:
                    return new GenericTaskListTabView(
                        new GenericTaskListViewModel(tab as SerializableTaskListViewModel));

                case InfoPanelTabType.Description:
                    return new GenericDescriptionTabView(
                        new GenericDescriptionTabViewModel(tab as SerializableDescriptionViewModel));
                default:
                    // A tab type with no case here stops panel construction with an exception.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void Dispose()
        {
            // Tabs are disposed in creation order. No entry can be null, because every case
            // returns a view or throws.
            foreach (var tab in Tabs)
            {
                tab.Dispose();
            }
        }
    }
}

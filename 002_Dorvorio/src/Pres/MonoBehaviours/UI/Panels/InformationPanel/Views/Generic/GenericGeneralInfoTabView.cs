/*
 * Tab that shows a list of text items from a GenericTextListAndImageTabViewModel. It reports the
 * TextListAndImage tab type and fills the inherited InfoPanelList from the view model's List when
 * content is requested.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic
{
    public class GenericGeneralInfoTabView : ListAndImageView<GenericTextListAndImageTabViewModel>, IInfoPanelTab
    {
        public override string Name { get; }

        public GenericGeneralInfoTabView(GenericTextListAndImageTabViewModel viewModel) : base(viewModel)
        {
            Name = viewModel.Name;
        }

        public InfoPanelTabType TabType =>
            InfoPanelTabType.TextListAndImage;

        protected override InfoPanelList.ItemData[] GetList(GenericTextListAndImageTabViewModel model)
        {
            return model.List;
        }

        public override RectTransform GetContent()
        {
            // The list is initialised from the view model on every GetContent call, so it reflects
            // the List as it stands at that moment.
            ContentList.Init(ViewModel.List);
            return ContentList.GetComponent<RectTransform>();
        }

        public override void Dispose()
        {
        }
    }
}

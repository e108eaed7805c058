/*
 * Description tab whose content comes from the view model's GetContent, called once in the
 * constructor and passed to DescriptionView; it takes its Name from the view model and has nothing
 * to dispose.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic
{
    public class GenericDescriptionTabView : DescriptionView<GenericDescriptionTabViewModel>, ITabView
    {
        public string Name { get; }

        public GenericDescriptionTabView(GenericDescriptionTabViewModel viewModel) : base(viewModel, viewModel.GetContent())
        {
            Name = viewModel.Name;
        }

        public override void Dispose()
        {
        }
    }
}

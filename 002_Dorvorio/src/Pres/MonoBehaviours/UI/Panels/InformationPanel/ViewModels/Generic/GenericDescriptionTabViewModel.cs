using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel tab with a description text, built from a stored tab definition.
    /// </summary>
    public class GenericDescriptionTabViewModel
    {
        private readonly DescriptionContent _content;

        /// <summary>The tab header.</summary>
        public string Name { get; }

        public GenericDescriptionTabViewModel(SerializableDescriptionViewModel dto)
        {
            Name = dto.Name;
            _content = dto.Content;
        }

        /// <summary>The description to show.</summary>
        public DescriptionContent GetContent() => _content;
    }
}

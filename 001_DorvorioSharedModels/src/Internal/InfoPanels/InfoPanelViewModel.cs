using System;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dorvorio.Shared.Models.Internal.InfoPanels
{
    /// <summary>
    /// Contains all information a wellbore info panel needs to be populated. Reference content is used as an id in the lookup service.
    /// ViewModel is the populated viewmodel as an object. It derives from <see cref="IInfoPanelViewModel"/> and concrete 
    /// serializable classes will have unique properties depending on the type of view model expected.<para />
    /// On the client side when received it will be deserialized to the native cs class representation, but on the server side it is not deserialized, because server don't need to deal with the contents other than acting as a "pipe"<para />
    /// When sending to api it should be serialized using Json.NET to use the Newtonsoft.Json.JsonConverter. Use <see cref="Prospect.IInfoPanelService.SerializeInfoPanelViewModel"/> on client side,
    /// and it will be deserialized using <see cref="Prospect.IInfoPanelService.DeserializeInfoPanelViewModel"/><para />
    /// </summary>
    public class InfoPanelViewModel : IContentReference
    {
        /// <summary>
        /// ReferenceContentType and ReferenceDataType are get-only, so Json.NET can only fill them
        /// through the constructor parameters.
        /// </summary>
        [JsonProperty("ReferenceContentType")]
        public string ReferenceContentType { get; }
        [JsonProperty("ReferenceContentId")]
        public Guid ReferenceContentId { get; set; }
        [JsonProperty("ReferenceDataType")]
        public DataType ReferenceDataType { get; }
        [JsonProperty("ReferenceContentName")]
        public string ReferenceContentName { get; set; }

        [JsonProperty("ViewModel")]
        public SerializableInfoPanelViewModel ViewModel { get; set;}


        // Json constructor
        [JsonConstructor]
        public InfoPanelViewModel(string referenceContentName, [JsonProperty("ReferenceDataType")] DataType referenceContentDataType, string referenceContentType, Guid referenceContentId, IInfoPanelTab[] tabsViewModel)
        {
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceContentDataType;
            ReferenceContentName = referenceContentName;
            ViewModel = new SerializableInfoPanelViewModel(referenceContentName, referenceContentDataType, tabsViewModel);
        }

        public InfoPanelViewModel(Models.API.Content.InfoPanelViewModelDto dto)
        {
            // Enum.Parse and Guid.Parse throw on strings they cannot parse, so the DTO must carry
            // valid values.
            var referenceDataType = (DataType)Enum.Parse(typeof(DataType), dto.ReferenceDataType);
            ReferenceContentType = dto.ReferenceContentType;
            ReferenceContentId = Guid.Parse(dto.ReferenceContentId);
            ReferenceDataType = referenceDataType;
            ReferenceContentName = dto.ReferenceContentName;
            ViewModel = dto.TabsViewModel;
        }
    }
}

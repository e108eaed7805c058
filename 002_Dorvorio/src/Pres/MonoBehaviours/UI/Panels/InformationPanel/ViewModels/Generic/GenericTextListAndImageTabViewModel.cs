/*
 * Builds an information-panel tab that shows key/value pairs as text rows, along with an optional
 * image URL. Each DTO constructor passes its data to one of two core constructors. Those keep the
 * pairs in _values, build List from them and then call SetContent, which fills the inherited
 * Content dictionary. The DTO constructors without a URL pass string.Empty, so HasImage is false
 * for them.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using JetBrains.Annotations;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public class GenericTextListAndImageTabViewModel : TextListAndImageViewModel, IInfoPanelTab
    {
        public string Name { get; }

        public InfoPanelTabType TabType => InfoPanelTabType.TextListAndImage;


        public bool HasImage { get; }


        /// <summary>
        /// SetContent reads _values, so both core constructors assign it before calling SetContent.
        /// </summary>
        private readonly IDictionary<string, object> _values;
        public readonly InfoPanelList.ItemData[] List;
        public readonly string ImageUrl;

        public GenericTextListAndImageTabViewModel(string name, IDictionary<string, string> values, string imageUrl)
        {
            Name = name;
            // String values are copied into a fresh object dictionary, while the object-typed
            // constructor keeps the caller's dictionary itself.
            _values = new Dictionary<string, object>();

            foreach (var kv in values)
                _values[kv.Key] = kv.Value;

            ImageUrl = imageUrl;
            // A null or empty URL gives false, and a URL such as "a.png" gives true.
            HasImage = !string.IsNullOrEmpty(imageUrl);
            // List follows the enumeration order of values, with one item per pair.
            List = values.Select(kv => new InfoPanelList.ItemData(kv.Key, kv.Value)).ToArray();
            SetContent();
            SetImage();
        }

        public GenericTextListAndImageTabViewModel(string name, IDictionary<string, object> values, string imageUrl)
        {
            Name = name;
            _values = values;
            ImageUrl = imageUrl;
            HasImage = !string.IsNullOrEmpty(imageUrl);
            // A null value throws NullReferenceException here, because ToString is called on it.
            List = values.Select(kv => new InfoPanelList.ItemData(kv.Key, kv.Value.ToString())).ToArray();

            SetContent();
            SetImage();
        }

        public GenericTextListAndImageTabViewModel(SerializableTextListTabViewModel dto) : this(dto.Name, dto.Content, string.Empty)
        {
        }

        /// <summary>
        /// The explicit cast needs dto.Content to be a Dictionary&lt;string, object&gt; at run
        /// time, or it throws InvalidCastException.
        /// </summary>
        public GenericTextListAndImageTabViewModel(SerializableTextListTabViewModelNew dto) : this(dto.Name, (Dictionary<string, object>)dto.Content, string.Empty)
        {
        }

        public GenericTextListAndImageTabViewModel(SerializableTextListAndImageTabViewModel dto) : this(dto.Name, dto.Content, dto.Url)
        {
        }

        public GenericTextListAndImageTabViewModel(SerializableTextListAndImageTabViewModelNew dto) : this(dto.Name, (Dictionary<string, object>)dto.Content, dto.Url)
        {
        }


        protected sealed override void SetContent()
        {
            foreach (var kv in _values)
            {
                // The keys come from one dictionary, so Add never meets a duplicate key, but a
                // null value throws on ToString.
                Content.Add(kv.Key, new TextWithOptionalEvent(kv.Value.ToString()));
            }
        }

        protected sealed override void SetImage()
        {
        }
    }
}

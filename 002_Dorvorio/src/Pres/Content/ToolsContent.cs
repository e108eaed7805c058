using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Pres.Layers;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.Content
{
    /// <summary>
    /// The content holding the user's rulers: a ToolsMainLayer whose sub-layers follow the tools
    /// manager. Its layer is made at once; it has no data source and no features.
    /// </summary>
    public class ToolsContent : AbstractContent
    {
        public ToolsContent(string name) : base(name, null)
        {
            GetLayer();
        }

        protected override MainLayer LayerConstructor()
        {
            return new ToolsMainLayer(ContentId, ContentName, MainLayerSettings, this);
        }

        /// <summary>Tools are not made from features.</summary>
        public override void CreateOrUpdate(IEnumerable<Feature> features, IEditableSublayer layer, bool checkForUpdate)
        {
        }

        protected override void RemoveContent()
        {
        }
    }
}

/*
 * Converts the per-panel layout settings to and from a form made of plain fields. The constructor
 * copies each panel's IndividualLayoutSetting through IndividualLayoutSettingJson.From, and
 * ToNiceObject rebuilds the settings object from those fields. A null panel setting stays null in
 * both directions.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The JSON form of the main panels' own layout settings, one entry per panel.
    /// </summary>
    [Serializable]
    public class MainPanelsIndividualLayoutSettingsJson : ISerializable<IMainPanelsIndividualLayoutSettings>
    {
        public IndividualLayoutSettingJson Layers;
        public IndividualLayoutSettingJson Inspector;
        public IndividualLayoutSettingJson Filters;
        public IndividualLayoutSettingJson Presentation;
        public IndividualLayoutSettingJson StratFilter;
        public IndividualLayoutSettingJson ZoneAttribute;
        public IndividualLayoutSettingJson AttributeTable;
        public IndividualLayoutSettingJson Tags;

        public MainPanelsIndividualLayoutSettingsJson() { }

        public MainPanelsIndividualLayoutSettingsJson(IMainPanelsIndividualLayoutSettings source)
        {
            // A null source leaves every panel field null, and ToNiceObject then still returns a
            // settings object, with every panel null.
            if (source == null) return;
            Layers = IndividualLayoutSettingJson.From(source.Layers);
            Inspector = IndividualLayoutSettingJson.From(source.Inspector);
            Filters = IndividualLayoutSettingJson.From(source.Filters);
            Presentation = IndividualLayoutSettingJson.From(source.Presentation);
            StratFilter = IndividualLayoutSettingJson.From(source.StratFilter);
            ZoneAttribute = IndividualLayoutSettingJson.From(source.ZoneAttribute);
            AttributeTable = IndividualLayoutSettingJson.From(source.AttributeTable);
            Tags = IndividualLayoutSettingJson.From(source.Tags);
        }

        public IMainPanelsIndividualLayoutSettings ToNiceObject()
        {
            // The arguments are positional, and their order differs from the field order:
            // StratFilter and ZoneAttribute come ahead of Presentation. Any change must keep this
            // order matched to the MainPanelsIndividualLayoutSettings constructor's parameters.
            return new MainPanelsIndividualLayoutSettings(Layers?.ToNiceObject(), Inspector?.ToNiceObject(),
                Filters?.ToNiceObject(), StratFilter?.ToNiceObject(), ZoneAttribute?.ToNiceObject(),
                Presentation?.ToNiceObject(), AttributeTable?.ToNiceObject(), Tags?.ToNiceObject());
        }

        /// <summary>One panel's setting.</summary>
        [Serializable]
        public class IndividualLayoutSettingJson : ISerializable<IndividualLayoutSetting>
        {
            public bool IsDocked;
            /// <summary>
            /// Holds the Alignment name rather than its number, so reordering that enum does not
            /// change what is read back.
            /// </summary>
            public string EmptySpaceAlignment;
            public float DockedSize;
            public float SizeX, SizeY;
            public float PositionX, PositionY;
            /// <summary>
            /// Size and position are flattened into four floats. HasFreeMoving tells a missing
            /// free-moving setting apart from one whose size and position are all zero.
            /// </summary>
            public bool HasFreeMoving;

            /// <summary>Null for a null setting.</summary>
            public static IndividualLayoutSettingJson From(IndividualLayoutSetting source)
            {
                if (source == null) return null;
                var json = new IndividualLayoutSettingJson
                {
                    IsDocked = source.IsDocked,
                    EmptySpaceAlignment = source.EmptySpaceAlignment.ToString(),
                    DockedSize = source.DockedSize,
                };
                if (source.FreeMovingSetting != null)
                {
                    json.HasFreeMoving = true;
                    json.SizeX = source.FreeMovingSetting.Size.x;
                    json.SizeY = source.FreeMovingSetting.Size.y;
                    json.PositionX = source.FreeMovingSetting.Position.x;
                    json.PositionY = source.FreeMovingSetting.Position.y;
                }
                return json;
            }

            public IndividualLayoutSetting ToNiceObject()
            {
                // An unknown or missing name makes TryParse fail, which leaves alignment at the
                // enum's zero value. The failure is not reported.
                Enum.TryParse(EmptySpaceAlignment, out Alignment alignment);
                // FreeMovingSetting is rebuilt only when HasFreeMoving was set. A panel without
                // one therefore reads back with null, not a zero-size window at the origin.
                return new IndividualLayoutSetting
                {
                    IsDocked = IsDocked,
                    EmptySpaceAlignment = alignment,
                    DockedSize = DockedSize,
                    FreeMovingSetting = HasFreeMoving
                        ? new UiFreeMovingRef.Settings { Size = new Vector2(SizeX, SizeY), Position = new Vector2(PositionX, PositionY) }
                        : null
                };
            }
        }
    }
}

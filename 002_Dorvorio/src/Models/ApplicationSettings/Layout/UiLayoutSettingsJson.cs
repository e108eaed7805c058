/*
 * Converts the panel layout to a serializable form and back. The docked sections form a tree that
 * UiSectionRefJson copies recursively. The floating panels become a flat array of
 * UiFreeMovingRefJson, with size and position split into floats. HasValue lets a saved null layout
 * read back as null rather than as an empty layout.
 */
using System;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The JSON form of the panel layout (UiLayoutSettings): the tree of docked sections and the
    /// floating panels. Section kinds are stored by name.
    /// </summary>
    [Serializable]
    public class UiLayoutSettingsJson : ISerializable<UiLayoutSettings>
    {
        public UiSectionRefJson RootGroup;
        public UiFreeMovingRefJson[] FreeMovingPanels;
        /// <summary>False when made from null.</summary>
        public bool HasValue;

        public UiLayoutSettingsJson() { }

        public UiLayoutSettingsJson(UiLayoutSettings source)
        {
            if (source == null) return;
            HasValue = true;
            RootGroup = source.RootGroup != null ? new UiSectionRefJson(source.RootGroup) : null;
            FreeMovingPanels = source.FreeMovingPanels?.Select(p => new UiFreeMovingRefJson(p)).ToArray();
        }

        public UiLayoutSettings ToNiceObject()
        {
            if (!HasValue) return null;
            // Floating panels whose section kind no longer parses are dropped, so three stored
            // panels with one unknown kind read back as two. A missing array becomes an empty one,
            // so the result never gets a null panel list.
            return new UiLayoutSettings(RootGroup?.ToNiceObject(),
                FreeMovingPanels?.Select(p => p.ToNiceObject()).Where(p => p != null).ToArray() ?? new UiFreeMovingRef[0]);
        }

        /// <summary>One docked section and its children.</summary>
        [Serializable]
        public class UiSectionRefJson : ISerializable<UiSectionRef>
        {
            public string SectionRef;
            public string[] Params;
            public float Size;
            public UiSectionRefJson[] Children;

            public UiSectionRefJson() { }

            /// <summary>
            /// Copies this section and, through the recursive Children select, the whole subtree
            /// below it. Source must not be null, and a null Children stays null.
            /// </summary>
            public UiSectionRefJson(UiSectionRef source)
            {
                SectionRef = source.SectionRef.ToString();
                Params = source.Params;
                Size = source.Size;
                Children = source.Children?.Select(c => new UiSectionRefJson(c)).ToArray();
            }

            public UiSectionRef ToNiceObject()
            {
                // Turning the stored name back into a section kind is left to
                // UiLayoutSettings.Parse. Children are rebuilt recursively, and a null array is
                // passed on as null.
                return new UiSectionRef(UiLayoutSettings.Parse(SectionRef), Params, Size,
                    Children?.Select(c => c.ToNiceObject()).ToArray());
            }
        }

        /// <summary>One floating panel with its size and position.</summary>
        [Serializable]
        public class UiFreeMovingRefJson : ISerializable<UiFreeMovingRef>
        {
            public string SectionRef;
            public string[] Params;
            public float SizeX, SizeY;
            public float PositionX, PositionY;

            public UiFreeMovingRefJson() { }

            public UiFreeMovingRefJson(UiFreeMovingRef source)
            {
                SectionRef = source.SectionRef.ToString();
                Params = source.Params;
                var settings = source.LayoutSettings;
                // Without layout settings, the size and position keep their zero defaults. The
                // panel then reads back with zero size at (0, 0).
                if (settings != null)
                {
                    SizeX = settings.Size.x;
                    SizeY = settings.Size.y;
                    PositionX = settings.Position.x;
                    PositionY = settings.Position.y;
                }
            }

            /// <summary>An unknown section kind reads as null.</summary>
            public UiFreeMovingRef ToNiceObject()
            {
                if (!Enum.TryParse(SectionRef, out UiManager.UiSectionRef sectionRef))
                    return null;
                return new UiFreeMovingRef(sectionRef, Params, new Vector2(SizeX, SizeY), new Vector2(PositionX, PositionY));
            }
        }
    }
}

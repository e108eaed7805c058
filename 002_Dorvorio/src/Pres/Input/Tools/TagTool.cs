/*
 * Describes the tag tool: on button release it asks TagsManager to tag the hovered map object, and
 * it is the only tool here with EditMode false.
 */
using System;
using Dorvorio.Pres.MapObjects.Tags;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class TagTool : DorvorioTool
    {
        public override string Name => "Tag";
        public override Sprite Icon { get; }
        public override string TooltipText => "Click to tag/untag\nClick ESC to cancel";
        public override ToolType Type => ToolType.Tag;
        public override StartActionInput StartInput => StartActionInput.OnRelease;
        public override bool EditMode => false;
        public override bool BlockPan => false;
        /// <summary>
        /// Resolved through TagsManager.Instance on each read of the property.
        /// </summary>
        public override Action StartToolAction => TagsManager.Instance.TryTaggedHoveredMapObject;
        public override Action OnCancel => () => { };
    }
}

/*
 * Describes the ruler: it starts on button release rather than press, readying ToolsManager's
 * ruler mode, with panning allowed and an empty cancel action.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class RulerTool : DorvorioTool
    {
        public override string Name => "Ruler";
        public override Sprite Icon { get; }
        public override string TooltipText => "Click to add a point\nDouble-click to finish\nPress ESC to cancel";
        public override ToolType Type => ToolType.Ruler;
        /// <summary>
        /// OnRelease, as for click draw, which shares this tool's click-based tooltip.
        /// </summary>
        public override StartActionInput StartInput => StartActionInput.OnRelease;
        public override bool EditMode => true;
        public override bool BlockPan => false;
        public override Action StartToolAction => ToolsManager.Instance.ReadyRulerTool;
        public override Action OnCancel => () => { };
    }
}

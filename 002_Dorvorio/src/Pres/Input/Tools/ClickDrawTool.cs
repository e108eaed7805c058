/*
 * Describes the click draw tool: it starts on button release by readying ToolsManager's click draw
 * mode and leaves panning allowed.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class ClickDrawTool : DorvorioTool
    {
        public override string Name => "Click draw";
        public override Sprite Icon { get; }
        public override string TooltipText => "Click to add a point\nDouble-click to finish\nPress ESC to cancel";
        public override ToolType Type => ToolType.ClickDraw;
        public override StartActionInput StartInput => StartActionInput.OnRelease;
        public override bool EditMode => true;
        public override bool BlockPan => false;
        public override Action StartToolAction => ToolsManager.Instance.ReadyClickDrawTool;
        /// <summary>
        /// An empty action rather than null, so callers can invoke OnCancel without a null check.
        /// </summary>
        public override Action OnCancel => () => { };
    }
}

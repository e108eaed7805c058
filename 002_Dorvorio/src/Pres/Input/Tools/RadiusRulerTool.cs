/*
 * Describes the radius ruler: a press readies ToolsManager's radius ruler mode, panning is left
 * allowed, and cancelling runs an empty action.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class RadiusRulerTool : DorvorioTool
    {
        public override string Name => "Radius Ruler";
        public override Sprite Icon { get; }
        /// <summary>
        /// Newlines split the tooltip into one instruction per line.
        /// </summary>
        public override string TooltipText => "Click and drag to measure radius\nClick ESC to cancel";
        public override ToolType Type => ToolType.Radius;
        public override StartActionInput StartInput => StartActionInput.OnPress;
        public override bool EditMode => true;
        public override bool BlockPan => false;
        public override Action StartToolAction => ToolsManager.Instance.ReadyRadiusRulerTool;
        public override Action OnCancel => () => { };
    }
}

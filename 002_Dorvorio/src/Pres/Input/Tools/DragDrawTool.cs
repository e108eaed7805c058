/*
 * Describes the drag draw tool: a press readies ToolsManager's drag draw mode, BlockPan is set,
 * and cancelling runs an empty action.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class DragDrawTool : DorvorioTool
    {
        public override string Name => "Draw";
        public override Sprite Icon { get; }
        public override string TooltipText => "Draw with the left mouse button\nClick esc to cancel";
        public override ToolType Type => ToolType.DragDraw;
        public override StartActionInput StartInput => StartActionInput.OnPress;
        public override bool EditMode => true;
        public override bool BlockPan => true;
        /// <summary>
        /// ToolsManager.Instance is looked up on each read of this property.
        /// </summary>
        public override Action StartToolAction => ToolsManager.Instance.ReadyDragDrawTool;
        public override Action OnCancel => () => { };
    }
}

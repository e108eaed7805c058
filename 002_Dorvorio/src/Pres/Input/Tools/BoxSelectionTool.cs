/*
 * Describes box selection as a tool: a press starts SelectionManager's box selection, panning
 * stays allowed, and cancelling calls the manager's CancelSelection.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class BoxSelectionTool :DorvorioTool
    {
        public override string Name => "Box selection";
        public override Sprite Icon => null;
        public override string TooltipText => "";
        public override ToolType Type => ToolType.SelectBox;
        public override StartActionInput StartInput => StartActionInput.OnPress;
        public override bool EditMode => true;
        public override bool BlockPan => false;
        /// <summary>
        /// Reads SelectionManager.Instance each time the property is read, not when the tool is
        /// built.
        /// </summary>
        public override Action StartToolAction => SelectionManager.Instance.StartBoxSelection;
        public override Action OnCancel => SelectionManager.Instance.CancelSelection;
    }
}

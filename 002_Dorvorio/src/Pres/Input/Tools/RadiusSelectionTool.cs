/*
 * Describes radius selection: a press starts SelectionManager's radius selection, panning is left
 * allowed, and cancelling calls the manager's CancelSelection.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class RadiusSelectionTool :DorvorioTool
    {
        public override string Name => "Radius selection";
        /// <summary>
        /// No icon and an empty tooltip, as for the other selection tools.
        /// </summary>
        public override Sprite Icon => null;
        public override string TooltipText => "";
        public override ToolType Type => ToolType.SelectRadius;
        public override StartActionInput StartInput => StartActionInput.OnPress;
        public override bool EditMode => true;
        public override bool BlockPan => false;
        public override Action StartToolAction => SelectionManager.Instance.StartRadiusSelection;
        public override Action OnCancel => SelectionManager.Instance.CancelSelection;
    }
}

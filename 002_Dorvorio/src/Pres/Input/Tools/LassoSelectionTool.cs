/*
 * Describes lasso selection: a press starts SelectionManager's lasso selection, BlockPan is set,
 * and cancelling calls the manager's CancelSelection.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public class LassoSelectionTool : DorvorioTool
    {
        public override string Name => "Lasso selection";
        public override Sprite Icon => null;
        public override string TooltipText => "";
        public override ToolType Type => ToolType.SelectLasso;
        public override StartActionInput StartInput => StartActionInput.OnPress;
        public override bool EditMode => true;
        /// <summary>
        /// Set here but not for box or radius selection, which also start on press.
        /// </summary>
        public override bool BlockPan => true;
        public override Action StartToolAction => SelectionManager.Instance.StartLassoSelection;
        public override Action OnCancel => SelectionManager.Instance.CancelSelection;
    }
}

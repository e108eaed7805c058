/*
 * Shows the tooltip described by State while the pointer is over this object, and removes it on
 * pointer exit or when the object is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip
{
	public class TooltipHoverElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public TooltipState State;
		private TooltipUser _tooltip;

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Each enter pushes a new tooltip user built from the current State.
			_tooltip = Tooltip.SetTooltip(State);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Also runs on disable, so the tooltip does not stay up when the object is disabled
			// while hovered.
			_tooltip?.Kill();
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void OnDisable()
		{
			_tooltip?.Kill();
		}
	}
}

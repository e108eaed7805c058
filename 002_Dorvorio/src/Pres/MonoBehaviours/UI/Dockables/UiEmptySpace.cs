using UnityEngine;
using IGraphic = UnityEngine.UI.Graphic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables {
	/// <summary>
	/// Dockable block that fills space no panel takes; its minimum size is 300 by 300.
	/// </summary>
	public class UiEmptySpace : UiBlock {
		public override Core.Managers.AppManagers.UiManager.UiSectionRef          SectionRef => Core.Managers.AppManagers.UiManager.UiSectionRef.Empty;
		public override Vector2 MinimumSize => new Vector2(300, 300);

		public void Init() {
			InitUiBlock();

			Image.color = Color.white;

			// disable raycast (we use that property to detect if any windows are being dragged, this will cover all the screen)
			SetRaycastTarget(false);

			// Raycasts are on only while some panel is being dragged, so outside a drag input
			// passes through this block.
			UiPanel.DraggedPanel.OnChanged += OnDraggedChanged;
			OnDestroying += () => UiPanel.DraggedPanel.OnChanged -= OnDraggedChanged;
		}

		private void OnDraggedChanged(UiPanel anyDragged) {
			SetRaycastTarget(anyDragged);
		}
	}
}

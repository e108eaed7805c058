/*
 * Shows a map pin with an icon sprite at a world position converted from latitude and longitude,
 * raised 10 units, with a label drawn below it. The pin and its label appear only in the Map view,
 * following view-type changes, and a mouse release on the pin runs the given callback.
 */
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Utils;
using System;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
	public class MapPinPrefab : MonoBehaviour
	{
        [SerializeField] private SpriteRenderer _spriteRenderer;
        private ObjectLabel _label;
        private Action _onClick;
        private Vector3 _worldPosition;
        
        /// <summary>
        /// Can run again on the same pin; the label is reused and only created the first time.
        /// </summary>
        public MapPinPrefab Init(Sprite icon, string label, Vector2d latLonPosition, Action onclick)
        {
            _worldPosition = AppManagers.MapManager.Instance.GeoToWorldPosition(latLonPosition);
            // A null callback becomes a no-op, so OnMouseUp can call it without a check.
            _onClick = onclick ?? (() => { });
            GetComponent<ObjectSizeScaler>().Init(15, new FloatRange(.001f, 1f));
            if (!_label)
                _label = Instantiate(AppManagers.UiManager.Instance.PrefabContainer.UiContainer.ObjectLabelPrefab, MapObjectLabelManager.Parent).InitLabel();
            // The label is bottom-aligned and shifted 20 units down from the pin's world position.
            _label.SetLabel(label, _worldPosition, IsVivible, new LabelSettings(Size.Medium, CornerAlignment.Bottom, Vector2.down * 20));
            transform.position = _worldPosition + Vector3.up * 10;
            _spriteRenderer.sprite = icon;
            gameObject.SetActive(CameraManager.Instance.CurrentViewType == ViewType.Map);
            // The subscription is replaced on every Init and removed when the pin is destroyed.
            CameraManager.Instance.CurrentViewType.OnChanged -= OnViewTypeChanged;
            CameraManager.Instance.CurrentViewType.OnChanged += OnViewTypeChanged;
            return this;
        }

        private void OnViewTypeChanged(ViewType viewMode)
        {
            gameObject.SetActive(viewMode == ViewType.Map);
        }

        private void OnDestroy()
        {
            // Skipped when the camera manager is already destroyed, as during scene teardown.
            if (CameraManager.Instance == false)
                return;

            CameraManager.Instance.CurrentViewType.OnChanged -= OnViewTypeChanged;
        }

        /// <summary>
        /// Used by the label as its visibility test.
        /// </summary>
        private bool IsVivible()
        {
            return CameraManager.Instance.CurrentViewType == ViewType.Map;
        }
        
        /// <summary>
        /// Unity calls OnMouseUp by name when a mouse release ends over this object's collider.
        /// </summary>
        [UsedImplicitly]
        private void OnMouseUp()
        {
            _onClick();
        }
	}
}

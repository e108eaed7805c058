using DG.Tweening;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    /// <summary>
    /// Toggle managing a single wellbore.
    /// Hovering the toggle highlights the attached map object, and hovering the map object highlights the toggle.
    /// </summary>
    public class LabeledWellboreToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [HideInInspector] public WellZoneToggleGroup ToggleGroup;

        [SerializeField] private Toggle _toggle;
        public Image ToggleImage;
        public GameObject NotValidGameObject;
        public Button DeleteButton;
        
        [SerializeField] private Image _backgroundImage;

        private readonly Color _emptyColor = new Color(0,0,0,0);

        /// <summary>
        /// The style of the parent graph panel
        /// Used to change the background hover color of the toggle
        /// </summary>
        private IUiStyle _style;

        /// <summary>
        /// The MapObject attached to this toggle
        /// </summary>
        private MapObject _mapObject;
        
        /// <summary>
        /// Must be called before any pointer event, since the handlers use _mapObject and _style
        /// without null checks.
        /// </summary>
        public void Init(WellZoneToggleGroup toggleGroup, MapObject mapObject)
        {
            ToggleGroup = toggleGroup;
            _style = ApplicationSettings.Theme.UiStyle;
            _mapObject = mapObject;
            // Hovering the map object from elsewhere calls SetHoverState, which keeps this
            // toggle's background in sync.
            _mapObject.IsHovered.OnValueChanged += SetHoverState;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Sets hover on the map object; that also raises SetHoverState, which tweens the
            // background to the same colour.
            _mapObject.IsHovered.Set(true);
            // Lerp to 0.6 from transparent gives 60% of the active colour and alpha.
            var targetBackgroundColor = Color.Lerp(_emptyColor, _style.UiActivePrimary,0.6f);
            _backgroundImage.DOColor(targetBackgroundColor, 0.1f);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            _mapObject.IsHovered.Set(false);
            _backgroundImage.DOColor(_emptyColor, 0.1f);
        }

        private void SetHoverState()
        {
            if (_mapObject.IsHovered.Value)
            {
                var targetBackgroundColor = Color.Lerp(_emptyColor, _style.UiActivePrimary,0.6f);
                _backgroundImage.DOColor(targetBackgroundColor, 0.1f);
            }
            else
            {
                _backgroundImage.DOColor(_emptyColor, 0.1f);
            }
        }

        /// <summary>
        /// Unsubscribes so the map object stops calling a destroyed toggle, and clears any hover
        /// this toggle left on.
        /// </summary>
        private void OnDestroy()
        {
            if (_mapObject != null)
            {
                _mapObject.IsHovered.OnValueChanged -= SetHoverState;
                _mapObject.IsHovered.Set(false);
            }
        }
    }
}

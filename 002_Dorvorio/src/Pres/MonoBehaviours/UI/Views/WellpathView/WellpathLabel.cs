/*
 * Draws a screen-space label that follows a world point seen by the wellpath camera, with optional
 * text, icon, colour marker and a side arrow. Each LateUpdate projects WorldPosition plus
 * GetOffset() through that camera, then shifts the label sideways by 20 + Padding in its alignment
 * direction. The Text, Icon, Coloring, LabelSize and Alignment setters adjust child graphics and
 * the layout group padding directly. SetTheme supplies the plain background colour used when
 * coloring is not Fill. A label that is not interactive fades while the pointer is over it, and
 * Clear turns interaction off and drops its event trigger entries; two small data structs follow
 * the class.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    [RequireComponent(typeof(NonUiElement))]
    public class WellpathLabel : MonoBehaviour
    {
        // ---------------

        private EventTrigger _eventTrigger;
        /// <summary>
        /// Cached on first access.
        /// </summary>
        public EventTrigger EventTrigger => _eventTrigger ?? (_eventTrigger = gameObject.EnsureComponent<EventTrigger>());

        private NonUiElement _nonUi;

        private NonUiElement NonUi => _nonUi ?? (_nonUi = GetComponent<NonUiElement>());

        private FadeableElement _fader;

        private FadeableElement Fader => _fader ?? (_fader = GetComponent<FadeableElement>());
        [UsedImplicitly]
        private void Start()
        {
            Fader.HiddenAlpha = 0.2f;
        }
        
        /// <summary>
        /// Button.enabled is the stored state; the setter also sets NonUi.IsActive to the opposite
        /// value and lets the background take raycasts only while interactive.
        /// </summary>
        private bool IsInteractive
        {
            get => Button.enabled;
            set
            {
                NonUi.IsActive = !value;
                Button.enabled = value;
                
                _background.raycastTarget = value;
            }
        }
        
        // --------------

        // CHILDREN
        
        
        [SerializeField]
        private HorizontalLayoutGroup _container;
        
        /// <summary>
        /// A new dictionary is built on every read; it maps each size to the label's target height.
        /// </summary>
        private Dictionary<Size, float> _size => new Dictionary<Size, float>
        {
            {Size.Small, 20},
            {Size.Medium, 30},
            {Size.Large, 40},
        };
        
        private readonly float _textHeight = 16;
        
        public string Text
        {
            get => _text.text;
            set
            {
                _text.text = value;
                // Only the empty string hides the text object.
                var hasText = value != "";
                _text.gameObject.SetActive(hasText);
                // The Icon setter also assigns targetGraphic, so whichever of text or icon is set
                // last receives button colour feedback.
                if (hasText) Button.targetGraphic = _text;

                // Reapplies the current size so vertical padding is recomputed.
                LabelSize = _labelSize;
            }
        }
        
        private LabelColoring _coloringType;
        
        public LabelColoring Coloring
        {
            get => _coloringType;
            set
            {
                _coloringType = value;
                
                // Edge shows a separate colour strip, Fill paints the background, and any other
                // type keeps the plain background.
                _colorInducator.gameObject.SetActive(value.Type == ColoringType.Edge);
                _colorInducator.color = value.Color;

                _background.color = value.Type == ColoringType.Fill ? value.Color : _bgPlainColor;

                // The arrow always takes the background colour so both read as one shape.
                _arrowImage.color = _background.color;
            }
        }

        public Sprite Icon
        {
            get => _icon.sprite;
            set
            {
                _icon.sprite = value;
                var hasIcon = value != null;
                _icon.gameObject.SetActive(hasIcon);
                if(hasIcon) Button.targetGraphic = _icon;
            }
        }

        private Size _labelSize = Size.Small;
        public Size LabelSize
        {
            get => _labelSize;
            set
            {
                _labelSize = value;

                // Vertical padding centres the 16-high text; Medium gives (30 - 16) / 2 = 7 above
                // and below, Small 2, Large 12.
                var d = (int)(_size[value] - _textHeight) / 2;
                _container.padding = new RectOffset(_container.padding.left, _container.padding.right, d, d);
            }
        }

        public enum Align
        {
            Left, Right
        }

        private Align _alignment;
        public Align Alignment
        {
            get => _alignment;
            set
            {
                _alignment = value;

                var isLeft = Alignment == Align.Left;
                // The side holding the colour strip gets 14 of padding and the other side 10.
                _container.padding = new RectOffset(isLeft? 14 : 10, isLeft ? 10 : 14, _container.padding.top, _container.padding.bottom);

                // Pivot x is 1 for Left, so the label extends leftward from its screen position,
                // and 0 for Right.
                RectTr.pivot = new Vector2(isLeft ? 1 : 0, 0.5f);
                
                // The colour strip is anchored to the far edge from the pivot and mirrored by
                // negative x scale for Right.
                _colorInducator.rectTransform.pivot = new Vector2(isLeft ? 0 : 1, 0.5f);
                _colorInducator.rectTransform.localScale = new Vector3(isLeft ? 1 : -1, 1, 1);
                _colorInducator.rectTransform.anchorMin = new Vector2(isLeft ? 0 : 1, 0);
                _colorInducator.rectTransform.anchorMax = new Vector2(isLeft ? 0 : 1, 1);
                _colorInducator.rectTransform.anchoredPosition = Vector2.zero;

                // The arrow sits on the pivot edge, 15 wide, mirrored by scale so it sticks out of
                // the label, and shifted 1 unit inward to overlap the edge.
                _arrow.pivot = new Vector2(1, 0.5f);
                _arrow.localScale = new Vector3(isLeft ? -1 : 1, 1, 1);
                
                var dx = isLeft ? 1 : 0;
                _arrow.SetAnchors(new Vector2(dx, 0), new Vector2(dx, 1));
                _arrow.ResetOffset();
                _arrow.sizeDelta = new Vector2(15, _arrow.sizeDelta.y);
                _arrow.anchoredPosition = Vector2.right * (isLeft ? -1 : 1);

            }
        }

        public float Padding { get; set; }
        public Vector3 WorldPosition { get; set; }
        
        public void SetTriggerActive(bool active)
        {
            IsInteractive = active;
        }

        private static Camera _cam;

        /// <summary>
        /// Shared by all labels; stays null while no CameraManager exists and is looked up again on
        /// the next read.
        /// </summary>
        private static Camera Cam => _cam ?? (_cam = CameraManager.Instance?.WellpathCamera.Camera);
        
        private Button _button;
        
        public Button Button => _button ?? (_button = GetComponent<Button>());

        private RectTransform _rectTr;
        
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        
        
        // ---------------
        
        // STYLING
        [SerializeField]
        private Image _background;
        
        [SerializeField]
        private RectTransform _arrow;
        [SerializeField]
        private Image _arrowImage;

        [SerializeField]
        private Image _icon;
        [SerializeField]
        private TextMeshProUGUI _text;
        [SerializeField]
        private Image _colorInducator;

        private Color _bgPlainColor;

        public void SetTheme(IUiStyle style)
        {
            _text.StyleTextKeepSize();
            
            _bgPlainColor = style.UiDark;
            // A Fill colour already set is kept instead of being overwritten by the plain colour.
            if (_coloringType.Type != ColoringType.Fill)
                _background.color = _bgPlainColor;

            // Keeps the arrow matching the background after the theme change.
            _arrowImage.color = _background.color;
            
            _icon.color = style.IconColor;
        }
        
        
        // ---------
        
        // FRAME LOGIC 
        
        [UsedImplicitly]
        private void LateUpdate()
        {
            // Without a camera or an offset delegate the label is not moved this frame.
            if (!Cam || GetOffset == null) return;
            
            RectTr.position = Cam.WorldToScreenPoint(WorldPosition + GetOffset());
            // Translate works in the label's own space; with Padding 5 and Right alignment the
            // label moves 25 units right of the projected point.
            RectTr.Translate((Alignment == Align.Right ? Vector3.right : Vector3.left) * (20 + Padding));

            if (!IsInteractive)
            {
                // Fades a passive label while the pointer is over it; Start set its hidden alpha
                // to 0.2.
                var isHeld = RectTr.Intersects(UnityEngine.Input.mousePosition);
                Fader.SetVisible(!isHeld);
            }
        }

        public void Clear()
        {
            SetTriggerActive(false);
            EventTrigger.RemoveAllTriggerEvents();
        }

        /// <summary>
        /// Must be assigned before LateUpdate will position the label.
        /// </summary>
        public Func<Vector3> GetOffset { get; set; }

    }

    /// <summary>
    /// None is the default struct value; Edge builds an edge-strip colouring.
    /// </summary>
    public struct LabelColoring
    {
        public ColoringType Type;
        public Color Color;

        public LabelColoring(ColoringType type, Color color)
        {
            Type = type;
            Color = color;
        }

        public static LabelColoring None => default(LabelColoring);
        public static LabelColoring Edge(Color color) => new LabelColoring(ColoringType.Edge, color);
    }

    /// <summary>
    /// Pairs a world-space Y value with its label text.
    /// </summary>
    public struct RulerPoint
    {
        public float WorldY;
        public string Label;

        public RulerPoint(float worldY, string label)
        {
            WorldY = worldY;
            Label = label;
        }
    }
}

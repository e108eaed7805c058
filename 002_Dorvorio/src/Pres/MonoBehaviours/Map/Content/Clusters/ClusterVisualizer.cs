/*
 * Draws a screen-space marker for one map cluster. The marker sizes itself by how many of the
 * cluster's children are active by layer and shows that count. It fades and shrinks while the
 * cluster is scattered and stops taking input in edit mode. It can also animate a web of lines
 * from the cluster to each child on a shared canvas. InitReferences must set the static canvas and
 * controller before any web is drawn, and Init runs once per instance before SetVisualizer binds
 * or rebinds it to a cluster element. The web colour and size are static, so all instances share
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using PrimitiveUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters
{
    public class ClusterVisualizer : WorldBasedUi
    {
        /// <summary>
        /// Set by SetVisualizer. IsOpen compares it with the controller's current cluster.
        /// </summary>
        private ClusterElement _clusterElement = null;

        [SerializeField]
        private Image _fill = null;
        [SerializeField]
        private Outline _outline = null;
        [SerializeField]
        private TMP_Text _text = null;
        [SerializeField]
        private HoverActionController _hoverController = null;
        [SerializeField]
        private CanvasGroup _canvasGroup = null;

        [Header("Selected")]
        [SerializeField]
        private Image[] _selectedImages;

        /// <summary>
        /// Static and shared by every marker. It is set once through InitReferences, and SetTheme
        /// checks the canvas before it redraws.
        /// </summary>
        private static PrimitiveCanvas _clusterCanvas = null;
        private static ClusterController _clusterController = null;

        private Vector3 _parentPosition;
        private Func<IEnumerable<ClusterObjectItem>> _getChildren;

        private bool IsOpen => _clusterController?.CurrentCluster == _clusterElement;

        private ObjectLabel _label;

        private Rect Bounds { get; set; }

        private Vector3 ClusterWorldPosition => Bounds.center.ToVector3x0y();

        /// <summary>
        /// EnableClusterWeb draws no web for clusters with more than 2000 children.
        /// </summary>
        private static int WebMaxChildren => 2000;

        /// <summary>
        /// Duration in seconds of the tween that grows or shrinks the web.
        /// </summary>
        private static float ClusterWebSizeSpeed => 0.25f;
        private static Color _clusterWebColor;
        /// <summary>
        /// Fraction from 0 to 1 of each web line that is drawn. At 0.5, each line stops halfway
        /// between the cluster and the child. It is static, so tweens from any marker write the
        /// same value.
        /// </summary>
        private static float _clusterWebSize;

        public static void InitReferences(PrimitiveCanvas clusterCanvas, ClusterController controller)
        {
            _clusterCanvas = clusterCanvas;
            _clusterController = controller;
        }

        [UsedImplicitly]
        private void Awake()
        {
            // Set in Awake so the base-class flag is in place before Init or SetVisualizer runs.
            DisableGetVisibleByCamera = true;
        }

        public ClusterVisualizer Init()
        {
            // These subscriptions are removed when the marker is destroyed, so Init should run
            // once per instance.
            EditableSubLayerSettings.OnAnyClusterChange += UpdateContent;
            AppManagers.ToolsManager.Instance.IsInEditMode.OnChanged += OnEditModeChanged;
            // OnDestroy invokes these callbacks. This one also detaches from the IsScattered event
            // of whichever element is bound at that time.
            OnDestroying += () =>
            {
                EditableSubLayerSettings.OnAnyClusterChange -= UpdateContent;
                AppManagers.ToolsManager.Instance.IsInEditMode.OnChanged -= OnEditModeChanged;
                if (_clusterElement != null)
                {
                    _clusterElement.IsScattered.OnChanged -= VisualizeScattered;
                }
            };
            // _isInteractible starts false, so this call passes the guard and applies full alpha
            // and raycast blocking. SetVisualizer then applies the edit-mode state, which can turn
            // it off again.
            SetInteractible(true);

            // Hovering reports this marker's element to the shared controller. There is no exit
            // callback.
            _hoverController.Init(onPointerEnter: () =>
            {
                _clusterController.SetUser(_clusterElement);
            }, null);


            // The same delegate is removed in OnDestroying. The current theme is applied at once,
            // so the marker does not wait for the next theme change.
            Action<ITheme> setThemeAction = SetTheme;
            ApplicationSettings.OnSetTheme += setThemeAction;
            OnDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
            SetTheme(ApplicationSettings.Theme);

            return this;
        }

        private void OnEditModeChanged(bool r)
        {
            SetInteractible(!r);
        }

        /// <summary>
        /// Base edge length of the marker. UpdateContent adds its size extension to this value.
        /// </summary>
        private static float _minSize => 20f;

        /// <summary>
        /// Moves the IsScattered subscription from the previous element to the new one, so only the
        /// bound element animates this marker. It then sets the bounds, world position and child
        /// source, refreshes the count and size, and snaps to the unscattered look with no tween.
        /// This lets a reused marker start in a clean state.
        /// </summary>
        public void SetVisualizer(ClusterElement clusterElement, Func<IEnumerable<ClusterObjectItem>> getChildren)
        {
            if (_clusterElement != null)
            {
                _clusterElement.IsScattered.OnChanged -= VisualizeScattered;
            }

            if (clusterElement != null)
            {
                clusterElement.IsScattered.OnChanged += VisualizeScattered;
            }

            _clusterElement = clusterElement;

            Bounds = clusterElement.Bounds;
            WorldPosition = ClusterWorldPosition;
            _getChildren = getChildren;

            UpdateContent();

            clusterElement.IsScattered.Value = false;
            VisualizeScattered(clusterElement.IsScattered.Value, false);

            // Reapplies interactivity for the current edit mode, because the marker may be rebound
            // while editing.
            SetInteractible(!AppManagers.ToolsManager.Instance.IsInEditMode);
        }
		
		/// <summary>
		/// Restyles the label, fill and outline. If this marker's web is open, it redraws the web
		/// in the new colour. Selected-state images get a colour halfway between the icon colour
		/// and the active colour, at 50% alpha.
		/// </summary>
		private void SetTheme(ITheme theme)
        {
            _text.StyleText(TextType.Menu);
            _text.font = theme.MapStyle.RegularLabelFont;
            _text.color = theme.MapStyle.ClusterLabelColor;

            _fill.color = theme.MapStyle.ClusterFillColor;
            _outline.effectColor = theme.MapStyle.ClusterOutlineColor;

            _clusterWebColor = theme.UiStyle.UiActivePrimary;
            if (_clusterCanvas && IsOpen)
            {
                DrawClusterWeb();
            }

            foreach (Image image in _selectedImages)
            {
                image.color = Color.Lerp(theme.UiStyle.IconColor, theme.UiStyle.UiActivePrimary, 0.5f).Alpha(0.5f);
            }
        }

        /// <summary>
        /// Counts only children whose map object is active by layer. Below 10 there is no
        /// extension, so a count of 9 gives a size of 20. From 10 up, a value remapped from the
        /// range 0–600 onto 5–20 is added. Counts above 9999 show as "9999+". It relies on
        /// _getChildren, which SetVisualizer sets.
        /// </summary>
        private void UpdateContent()
        {
            var displayedCount = _getChildren().Count(c => c.MapObject.IsActiveByLayer);

            float SizeExt = displayedCount >= 10 ? FloatRange.RemapValue(new FloatRange(0, 600), new FloatRange(5, 20), displayedCount) : 0;
            RectTr.sizeDelta = Vector2.one * (_minSize + SizeExt);
            _text.text = displayedCount > 9999 ? "9999+" : displayedCount.ToString();
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            HideClusterListPanel();
        }

        /// <summary>
        /// Stops every coroutine on this component. OnEnable and OnDestroy call it.
        /// </summary>
        private void HideClusterListPanel()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Resets the shared size to 0 and tweens it to 1, so the lines grow out from the cluster.
        /// </summary>
        public void EnableClusterWeb()
        {
            if (_getChildren().Count() > WebMaxChildren)
            {
                return;
            }
            _clusterWebSize = 0f;
            TweenClusterSize(true);
        }

        /// <summary>
        /// Tweens the shared size back to 0. The final redraw at 0 leaves only zero-length paths.
        /// </summary>
        public void DisabeClusterWeb()
        {
            TweenClusterSize(false);
        }

        /// <summary>
        /// Each tween step and the completion redraw the web, so the last frame is drawn at the
        /// exact end value.
        /// </summary>
        private void TweenClusterSize(bool full)
        {
            DOTween.To(
                getter: () => _clusterWebSize,
                setter: x => _clusterWebSize = x,
                endValue: full ? 1f : 0f,
                duration: ClusterWebSizeSpeed
            )
            .OnUpdate(DrawClusterWeb)
            .OnComplete(DrawClusterWeb);
        }

        /// <summary>
        /// Clears the shared canvas first, so a disabled marker or one with no children leaves it
        /// empty. Screen points are divided by the canvas rect size to get normalized coordinates.
        /// On a 1920×1080 canvas, the point (960, 540) becomes (0.5, 0.5).
        /// </summary>
        private void DrawClusterWeb()
        {
            _clusterCanvas.Clear();
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (_getChildren == null)
            {
                return;
            }
            if (!_getChildren().Any())
            {
                return;
            }
            var pointOfView = CameraManager.Instance.Camera;
            var canvasSize = _clusterCanvas.rectTransform.rect.size;

            Func<Vector2, Vector2> processPosition = pos =>
            {
                return new Vector2(pos.x / canvasSize.x, pos.y / canvasSize.y);
            };


            Vector2 startPoint = pointOfView.WorldToScreenPoint(WorldPosition);
            Vector2 _startPoint = processPosition(startPoint);

            var points = _getChildren().Select(m => m.MapObject.BoundingBox.CenterWorld);
            foreach (var point in points)
            {
                var _endpoint = pointOfView.WorldToScreenPoint(point);
                Vector2 endPoint = new Vector2(_endpoint.x / canvasSize.x, _endpoint.y / canvasSize.y);
                // Each path runs from the cluster point to a point between the cluster and the
                // child, found by Lerp with the shared size. The stroke is one unit wide in
                // absolute scale mode.
                _clusterCanvas.DrawPath(new[] { _startPoint, Vector2.Lerp(_startPoint, endPoint, _clusterWebSize) }, new StrokeStyle(_clusterWebColor, 1f, StrokeScaleMode.Absolute));
            }
        }

        /// <summary>
        /// Collects the unsubscription callbacks that Init adds. OnDestroy invokes them.
        /// </summary>
        public Action OnDestroying;

        private bool _fullWebSize;
        private Utils.PointerMovementEvents _childListEvents;

        /// <summary>
        /// This overload matches the IsScattered change event and always tweens.
        /// </summary>
        private void VisualizeScattered(bool isScattered)
        {
            VisualizeScattered(isScattered, true);
        }

        private float _visibleAlpha;

        /// <summary>
        /// A scattered cluster fades to 0.25 alpha and 0.75 scale. Otherwise it returns to
        /// _visibleAlpha and scale 1. When tween is false the duration is 0, so the change is
        /// immediate.
        /// </summary>
        private void VisualizeScattered(bool isScattered, bool tween = true)
        {
            var duration = tween ? 0.2f : 0f;

            _canvasGroup.DOFade(isScattered ? 0.25f : _visibleAlpha, duration);
            RectTr.DOScale(isScattered ? 0.75f : 1f, duration);
        }

        private bool _isInteractible;
        /// <summary>
        /// Returns early when the state is unchanged. _visibleAlpha stores 1 when interactive and
        /// 0.25 otherwise, so VisualizeScattered restores the right alpha after scattering ends.
        /// </summary>
        private void SetInteractible(bool interactible)
        {
            if (_isInteractible == interactible) return;
            _isInteractible = interactible;

            _hoverController.enabled = interactible;
            _canvasGroup.interactable = interactible;
            _canvasGroup.blocksRaycasts = interactible;

            _visibleAlpha = interactible ? 1f : 0.25f;
            _canvasGroup.alpha = _visibleAlpha;
        }

        public void OnDestroy()
        {
            // When no UiManager instance exists, it returns before stopping coroutines or running
            // the OnDestroying callbacks.
            if (!AppManagers.UiManager.Instance) return;
            HideClusterListPanel();
            OnDestroying?.Invoke();
        }
    }

    /// <summary>
    /// Read-only data for one child of a cluster. In this file, only MapObject is read:
    /// UpdateContent uses it for layer activity and DrawClusterWeb uses it for the line endpoints.
    /// </summary>
    public class ClusterObjectItem
    {
        public GameObject GameObject { get; }
        public string Name { get; }
        public Sprite Symbol { get; }
        public MapObjects.MapObject MapObject { get; }
        public Rect Bounds { get; }
        public int TotalChildCount { get; }

        public ClusterObjectItem(GameObject gameObject, string name, Sprite symbol, MapObjects.MapObject mapObject, Rect bounds, int totalChildCount)
        {
            GameObject = gameObject;
            Name = name;
            Symbol = symbol;
            MapObject = mapObject;
            Bounds = bounds;
            TotalChildCount = totalChildCount;
        }
    }
}

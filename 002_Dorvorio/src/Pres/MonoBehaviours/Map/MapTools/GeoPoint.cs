/*
 * Represents a draggable, selectable point on the map. Its position lives in the transform and is
 * converted to and from geographic coordinates through the map manager. Init must run first,
 * because it creates the child sphere used for display, caches the input and subscribes to theme
 * changes. A click over the map hands the point to InputHandler for editing. EditStart logs an
 * undo snapshot, and EditUpdate then follows the mouse ray until the left button is released.
 * Every move goes through SetWorldPosition, which raises the update events that rescale the sphere
 * and collider and notify listeners. GeoPointState captures the geographic position so the undo
 * manager can restore it.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Undoables;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    [RequireComponent(typeof(CapsuleCollider))]
    public class GeoPoint : MonoBehaviour, IClickable, IEditable, IRevertableObject
    {
        private CapsuleCollider _collider;
        /// <summary>
        /// Fetched lazily and cached; RequireComponent guarantees the capsule is present.
        /// </summary>
        private CapsuleCollider Collider => _collider ?? (_collider = GetComponent<CapsuleCollider>());
        
        private bool _isEditable = true;

        /// <summary>
        /// Static, so it is shared by every GeoPoint; each Init adds a handler that kills that
        /// instance's tooltip.
        /// </summary>
        private static Action _onHoverEnter;
        public Action OnHoverEnter, OnHoverExit;

        /// <summary>
        /// Computed from the transform on each read; no geographic value is stored separately.
        /// </summary>
        public Vector2d GeoPosition => AppManagers.MapManager.Instance.WorldToGeoPosition(WorldPosition);
        public Vector3 WorldPosition => transform.position;

        /// <summary>
        /// Its Value sets the sphere scale and, in UpdateOrthoScale, the collider size.
        /// </summary>
        readonly BaseOrthoScale OrthoScaler = new BaseOrthoScale(.02f);
        public bool IsEditing { get; private set; }

        public Action OnEditStart { get; set; }
        public Action OnEditEnd { get; set; }
        public MapObject MapObject => null;
        public Action OnDestroying { get; set; }

        private Transform _pointSphere;
        private bool _pointSphereHidden;
        private Color _pointSphereIdleColor;
        private Color _pointSphereHoverColor;
        private TooltipUser _tooltip;

        public Action OnPositionUpdate, OnDeleting;
        public Action<GeoPoint> OnGeoPointUpdate;

        private bool _hasHoverEffect;

        protected OEInput _input;

        /// <summary>
        /// Returns this so creation can be chained.
        /// </summary>
        public GeoPoint Init(bool showPoint = false)
        {
            _input = InputHandler.Input;
            _pointSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
            _pointSphere.GetComponent<MeshRenderer>().material = MaterialFactory.UnlitColor(
                AppManagers.ToolsManager.BaseLineColor);
            // Removing the primitive's own collider leaves the capsule on this object as the only
            // hit target for picking.
            Destroy(_pointSphere.GetComponent<SphereCollider>());
            Collider.center = Vector3.zero;
            _pointSphere.SetParent(transform);
            _pointSphere.localPosition = Vector3.zero;
            gameObject.layer = LayerMask.NameToLayer("Selectable");

            _onHoverEnter += () => { _tooltip?.Kill(); };
            ShowPoint(showPoint);
            // Related to scaling at distance
            OnPositionUpdate += UpdateOrthoScale;

            // Held in a local so the exact same delegate instance can be removed again when the
            // object is destroyed.
            Action<ITheme> setThemeAction = SetTheme;
            ApplicationSettings.OnSetTheme += setThemeAction;
            OnDestroying += () => { ApplicationSettings.OnSetTheme -= setThemeAction; };
            SetTheme(ApplicationSettings.Theme);

            return this;
        }

        /// <summary>
        /// Recolours the sphere for its current hover state rather than resetting it, then forwards
        /// the theme to OnSetTheme listeners.
        /// </summary>
        private void SetTheme(ITheme theme)
        {
            _pointSphereIdleColor = theme.UiStyle.IconColor;
            _pointSphereHoverColor = theme.UiStyle.UiActivePrimary;
            _pointSphere.GetComponent<MeshRenderer>().material.color = 
                _hasHoverEffect ? _pointSphereHoverColor : _pointSphereIdleColor;
            OnSetTheme?.Invoke(theme);
        }

        /// <summary>
        /// Created on first access of the GeoPositionInput property, parented to this point and
        /// left inactive.
        /// </summary>
        private GeoPositionInput MakeGeoPositionInput()
        {
            var geoPositionInput = Instantiate(AppManagers.UiManager.Instance.UiContainer.GeoPositionInputPrefab,
                transform);
            geoPositionInput.Init(this);
            geoPositionInput.transform.position = Vector3.zero;
            geoPositionInput.gameObject.SetActive(false);
            return geoPositionInput;
        }

        /// <summary>
        /// The local Y is reset so the point stays on the map plane. The tooltip text is refreshed
        /// before OnPositionUpdate, whose handlers include UpdateOrthoScale, and before
        /// OnGeoPointUpdate.
        /// </summary>
        public void SetWorldPosition(Vector3 position)
        {
            transform.position = position;
            transform.ResetLocalPositionY();
            if (_tooltip != null) _tooltip.State.Text = FormattedCoordinate();
            OnPositionUpdate?.Invoke();
            OnGeoPointUpdate?.Invoke(this);
        }

        public void SetGeoPosition(Vector2d position)
        {
            SetWorldPosition(AppManagers.MapManager.Instance.GeoToWorldPosition(position));
        }

        /// <summary>
        /// The undo state is logged after the flag is set, so the snapshot holds the position from
        /// before any drag.
        /// </summary>
        public void EditStart()
        {
            IsEditing = true;
            OnEditStart?.Invoke();
            LogState();
        }

        public void EditEnd()
        {
            IsEditing = false;
            OnEditEnd?.Invoke();
        }

        /// <summary>
        /// While editing, the point moves to where the mouse ray hits the map; a just-released left
        /// button ends the edit through InputHandler.
        /// </summary>
        public void EditUpdate()
        {
            if (IsEditing)
                SetWorldPosition(AppManagers.MapManager.Instance.ScreenRayToWorldPosition(UnityEngine.Input.mousePosition));
            if (_input.MouseLeft.IsJustReleased) InputHandler.Instance.FinishEdit();
        }

        public void LogState()
        {
            AppManagers.UndoManager.Instance.LogRevertableState(GetState());
        }

        public IRevertableState GetState()
        {
            return new GeoPointState(this);
        }

        public bool CanSetToEdit()
        {
            return true;
        }

        /// <summary>
        /// Uses Unity's object truthiness, so a destroyed input is rebuilt on next access.
        /// </summary>
        public GeoPositionInput GeoPositionInput =>
            _geoPositionInput ? _geoPositionInput : _geoPositionInput = MakeGeoPositionInput();

        /// <summary>
        /// Calling the shared static action first closes every point's tooltip before this one
        /// opens. The tooltip tracks WorldPosition through a lambda, so it follows the point as it
        /// moves.
        /// </summary>
        public void HoverEnter()
        {
            _onHoverEnter?.Invoke();

            _tooltip = Tooltip.SetTooltip(TooltipState.PointToWortldPosition(FormattedCoordinate(), () => WorldPosition,
                Core.Utils.Alignment.Top));
            SetHoverEffect(true);
            // Reading the property creates the input on first hover if none was assigned.
            GeoPositionInput?.SetHoverEffect(true);
            OnHoverEnter?.Invoke();
        }

        private GeoPositionInput _geoPositionInput;
        public Action<ITheme> OnSetTheme;

        public void HoverExit()
        {
            _tooltip?.Kill();
            SetHoverEffect(false);
            GeoPositionInput?.SetHoverEffect(false);
            OnHoverExit?.Invoke();
        }


        /// <summary>
        /// Colour tweens over 0.2s. Turning the effect on grows the sphere to the ortho scale, and
        /// faster from hidden (0.1s against 0.25s). Turning it off only shrinks hidden points back
        /// to zero; visible points keep their size.
        /// </summary>
        public void SetHoverEffect(bool on)
        {
            _hasHoverEffect = on;
            _pointSphere?.GetComponent<MeshRenderer>().material
                .DOColor(on ? _pointSphereHoverColor : _pointSphereIdleColor, .2f);
            if (on) {
                _pointSphere.DOScale(Vector3.one * OrthoScaler.Value, _pointSphereHidden ? .1f : .25f);
            }
            else {
                if (_pointSphereHidden)
                    _pointSphere.DOScale(Vector3.one * (_pointSphereHidden ? 0 : OrthoScaler.Value), .1f);
            }
        }

        public void AssignInput(GeoPositionInput input)
        {
            _geoPositionInput = input;
        }

        public void Hover()
        {
            // Ends an in-progress edit when the left button is released over this point.
            if (IsEditing && InputHandler.Input.MouseLeft.IsJustReleased) {
                InputHandler.Instance.FinishEdit();
            }
        }

        public void LongPress()
        {
        }

        public void DoubleClick()
        {
        }

        public void ZoomToCommand()
        {
        }

        /// <summary>
        /// Edit mode starts only when the pointer is over the map, not over UI.
        /// </summary>
        public void Click()
        {
            if (InputHandler.MouseSpace == InputHandler.Space.OverMap)
                InputHandler.Instance.SetToEdit(this, null);
        }

        /// <summary>
        /// The collider is sized from the same scale as the sphere. For example, s = 0.1 gives
        /// radius 0.2 and height 0.3, so the pick area is larger than the visible sphere.
        /// </summary>
        public void UpdateOrthoScale()
        {
            var s = OrthoScaler.Value;
            _pointSphere.DOScale(Vector3.one * (_pointSphereHidden ? 0 : s), .2f);
            Collider.radius = s * 2;
            Collider.height = s * 3;
        }

        /// <summary>
        /// Sets the scale instantly with no tween, and records the hidden flag that later scaling
        /// calls respect.
        /// </summary>
        public void ShowPoint(bool display)
        {
            _pointSphere.localScale = Vector3.one * (display ? OrthoScaler.Value : 0);
            _pointSphereHidden = !display;
        }

        /// <summary>
        /// Disabling the collider removes the point from picking.
        /// </summary>
        public void SetIsEditable(bool isEditable)
        {
            _isEditable = isEditable;
            Collider.enabled = isEditable;
        }

        /// <summary>
        /// x is formatted as latitude and y as longitude, using the format currently selected in
        /// the polygon edit taskbar.
        /// </summary>
        private string FormattedCoordinate()
        {
            var c = GeoPosition;
            var x = CoordinateConversions.Format(
                c.x,
                Core.Utils.GlobeAxis.Latitude,
                PolygonEditViewTaskbar.CurrentCoordinateFormat,
                CoordinateConversions.NFI);
            var y = CoordinateConversions.Format(
                c.y,
                Core.Utils.GlobeAxis.Longitude,
                PolygonEditViewTaskbar.CurrentCoordinateFormat,
                CoordinateConversions.NFI);
            return "lat: " + x + ", long: " + y;
        }

        public void DeletePoint()
        {
            OnDeleting?.Invoke();
        }

        /// <summary>
        /// Raises OnDestroying, which among other handlers removes the theme subscription added in
        /// Init.
        /// </summary>
        [UsedImplicitly]
        private void OnDestroy()
        {
            OnDestroying?.Invoke();
        }
    }

    /// <summary>
    /// Immutable snapshot of one point's geographic position, taken when it is constructed.
    /// </summary>
    class GeoPointState : IRevertableState
    {
        private readonly GeoPoint _geoPoint;
        private readonly Vector2d _geoPosition;

        public IRevertableObject RevertableObject => _geoPoint;

        internal GeoPointState(GeoPoint geoPoint)
        {
            _geoPoint = geoPoint;
            _geoPosition = geoPoint.GeoPosition;
        }

        /// <summary>
        /// Captures the current state before restoring the saved position and returns it, so the
        /// caller holds the inverse step.
        /// </summary>
        public IRevertableState SetState()
        {
            var state = RevertableObject.GetState();
            _geoPoint.SetGeoPosition(_geoPosition);
            return state;
        }

        public bool CancelState()
        {
            // True once the GeoPoint has been destroyed (Unity null), which tells the undo system
            // to drop this state.
            return !_geoPoint;
        }
    }
}

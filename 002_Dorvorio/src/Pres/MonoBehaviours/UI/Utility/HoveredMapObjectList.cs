/*
 * Shows a popup list of map objects next to a screen point and sizes and animates it. InitList
 * stores the objects and the point and defers RefreshList to the next frame. RefreshList fills the
 * rendered list, picks the side with room, places the panel, opens it and registers a
 * click-outside close. SetOpen opens by growing a bar to full width and then to full height, and
 * closes by scaling to zero. InitBase runs once, lazily, and links Close to a modal opening, a
 * camera view change and map dragging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public class HoveredMapObjectList : MonoBehaviour
    {
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        private RectTransform _rectTr;
        [SerializeField] private TMP_InputField _searchField;
        [SerializeField] private RectTransform _mask;
        [SerializeField] private MapObjectList _mapObjectList;
        [SerializeField] private Image _bg;
        [SerializeField] private FadeableElement _fader;
        
        /// <summary>
        /// The list that MapObjectList.Init was given as its source; RefreshList replaces its
        /// contents.
        /// </summary>
        private readonly WatchableList<IMapObjectIdentifier> _renderedList = new WatchableList<IMapObjectIdentifier>();
        private readonly Vector2 _listOffset = Vector2.right * 20;
        private readonly float _paddingHeight = 6;
        private readonly float _listWidth = 180f;
        /// <summary>
        /// Row cap; each row is 20 units tall in GetListHeight.
        /// </summary>
        private readonly int _maxVisibleObjects = 16;
        private bool _showSearch = true;
        
        private int _objectCount;
        private int _dataTypeCount;
        
        private bool _baseInited;

        public void InitBase()
        {
            // Both InitList and RefreshList call this, and the guard keeps the Close subscriptions
            // from stacking.
            if (_baseInited) return;
            _baseInited = true;

            _fader.KeepActiveWhenInvisible = true;
            AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer.HasOpenModal.OnTrue += Close;
            CameraManager.Instance.CurrentViewType.OnValueChanged += Close;
            InputHandler.DraggingMap.OnTrue += Close;
            
            _mapObjectList.Init(_renderedList, MapObjectList.Settings.Simple, null, _searchField);
            // Starts closed at once, with no tween.
            SetOpen(false, false);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private IEnumerable<MapObject> _queuedMapObjects;
        private Vector2 _queuedScreenPos;
        private Tween _showTween;
        
        public void InitList(IEnumerable<MapObject> mapObjects, Vector2 screenPos)
        {
            InitBase();
            _queuedMapObjects = mapObjects;
            _queuedScreenPos = screenPos;
            // Only the fields are overwritten here, so if this is called several times before the
            // next frame, the deferred refresh reads the latest objects and point.
            InputHandler.Instance.CallNextFrameId("RightClickListRefresh", RefreshList);
        }

        private void RefreshList()
        {
            InitBase();
            // Reuses the sequence when it is already an array, so it is not enumerated twice.
            var objects = _queuedMapObjects as MapObject[] ?? _queuedMapObjects.ToArray();
            _objectCount = objects.Length;
            // The list height counts one row per object plus one per distinct DataType.
            _dataTypeCount = objects.Select(o => o.DataType).Distinct().Count();
            _renderedList.ReplaceAllWith(objects, false);
            // Tests whether the open size fits to the right of the point and the 20-unit offset.
            var hasRoom = new RectBounds(_queuedScreenPos, _queuedScreenPos + _listOffset).HasRoomOnSide(GetTargetSizeDelta(true), Alignment.Right);
            _showSearch = _objectCount > 5;
            _searchField.gameObject.SetActive(_showSearch);
            _mask.SetOffsetMaxY(_showSearch ? -30 : -4);
            // With room, the pivot is top-left and the panel sits 20 units right of the point, so
            // it extends rightward. Otherwise the pivot is top-right and it sits 20 units left, so
            // it extends leftward.
            RectTr.pivot = hasRoom ? Vector2.up : Vector2.one;
            RectTr.position = _queuedScreenPos + (hasRoom ? _listOffset : -_listOffset);
            Open();
            // Clicking outside closes the panel only when no options menu in the list is open; the
            // return value reports whether it closed.
            InputHandler.Instance.SetClickOutside(() =>
            {
                var shouldClose = !_mapObjectList.HasOptionsOpen();
                if (shouldClose) Close();
                return shouldClose;
            }, RectTr);
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiMedium;
            _searchField.StyleInputField(style);
            _mapObjectList.SetTheme(style);
        }
        
        public void Open()
        {
            SetOpen(true);
        }

        public void Close()
        {
            SetOpen(false);
        }

        public void SetOpen(bool open, bool tween = true)
        {
            // Tweens last 0.2 seconds, or 0 when not tweening.
            float transition = tween ? 0.2f : 0;
            var targetSize = GetTargetSizeDelta(open);
            _mapObjectList.RectTr.SetDeltaHeight(GetListHeight());
            // Kills running tweens so an open and a close do not animate against each other.
            RectTr.DOKill();

            if (open)
            {
                if (tween) _fader.Show();
                else _fader.ShowImmediate();
                RectTr.localScale = Vector3.one;
                const float barHeight = 24;
                // Resets to zero width and bar height 24, tweens to width 180, then to the target
                // size. With the search field shown, 10 objects and 2 types, the target is (180,
                // 6+24+12*20) = (180, 270).
                RectTr.sizeDelta = Vector2.up * barHeight;
                RectTr.DOSizeDelta(new Vector2(_listWidth, barHeight), transition)
                    .OnComplete(() => RectTr.DOSizeDelta(targetSize, transition).SetEase(Ease.OutBack))
                    .SetEase(Ease.OutBack);
            }
            else if (tween)
            {
                _fader.Hide();
                // The closing tween shrinks the scale to zero and the height to the closed size,
                // which has no list rows.
                RectTr.DOScale(Vector3.zero, transition);
                RectTr.DOSizeDelta(targetSize, transition);
            }
            else
            {
                _fader.HideImmediate();
                RectTr.sizeDelta = targetSize;
                RectTr.localScale = Vector3.zero;
            }

            // Runs on both open and close, so no list submenu stays up.
            _mapObjectList.TryCloseOpenMenus();
        }

        private Vector2 GetTargetSizeDelta(bool open)
        {
            // The base height is 30 with the search field and 10 without it.
            float height = _showSearch ? _paddingHeight + 24 : _paddingHeight + 4;
            if (open) height += GetListHeight();
            return new Vector2(_listWidth, height);
        }

        /// <summary>
        /// For 20 objects of 3 types, min(16, 23) * 20 = 320.
        /// </summary>
        private float GetListHeight() => Mathf.Min(_maxVisibleObjects, _objectCount + _dataTypeCount) * 20;
    }
}

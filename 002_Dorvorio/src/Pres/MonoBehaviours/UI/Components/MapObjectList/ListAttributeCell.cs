/*
 * Shows one value of a tabular list as a text cell, or a header cell that can be dragged to
 * reorder, resized by a handle and clicked to request sorting. Text starting with "http" becomes a
 * clickable link. Static fields hold the one hovered, dragged and resizing cell across every
 * instance. The owner learns of each gesture only through the public Action callbacks it assigns.
 * Init must run before use, and Clear drops those callbacks and the drag and resize state.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Utils;
using static Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList.GridModel;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class ListAttributeCell : MonoBehaviour, 
        IPointerEnterHandler,
        IPointerExitHandler,
        IBeginDragHandler,
        IEndDragHandler,
        IPointerClickHandler
    {
        [SerializeField]
        private TMP_Text _label;
        
        [SerializeField]
        private Button _button;
        
        [SerializeField]
        private RectTransform _resizeController;
        
        [SerializeField]
        private Image _draggable;
        
        [SerializeField]
        private RectTransform _sortIndicator;
        
        public static readonly float MinWidth = 60f;
        private RectTransform _rectTr;
        /// <summary>
        /// Looks the RectTransform up on every access instead of caching it.
        /// </summary>
        public RectTransform RectTr => gameObject.GetComponent<RectTransform>();

        public Group.Column Column;
        public string Attribute => Column.Attribute;

        /// <summary>
        /// Shared by all cells, so hovering a new header replaces the previous hovered cell.
        /// </summary>
        internal static ListAttributeCell HoveredCell = null;
        private bool IsHovered => HoveredCell == this;

        internal static ListAttributeCell DraggedCell = null;
        public bool IsDragged => DraggedCell == this;

        internal static ListAttributeCell ResizingCell = null;
        public bool IsResizing => ResizingCell == this;

        private bool _isHeader;

        public Action<ListAttributeCell> OnBeginRearrange = null;
        public Action OnEndRearrange = null;
        public Action<Group.Column> OnSortRows = null;
        public Action<ListAttributeCell> OnBeginResize = null;
        public Action OnEndResize = null;

        private bool _baseInited = false;

        private void InitBase()
        {
            // Init runs every time a cell is reused, but handle wiring, left anchoring and initial
            // theming happen once per instance.
            if (_baseInited) return;

            var eventTrigger = _resizeController.EnsureComponent<EventTrigger>();
            eventTrigger.SetHoverEvents(
                () => InputHandler.SetCursor(InputHandler.MouseSprite.ScaleHorizontal),
                () => InputHandler.SetCursor(InputHandler.MouseSprite.Idle)
            );
            eventTrigger.SetDragEvents(GrabResize, DropResize);
            
            RectTr.SetAnchorAlignment(Alignment.Left);

            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            _baseInited = true;
        }

        public ListAttributeCell Init(Group.Column columnModel, string value, bool isHeader)
        {
            Column = columnModel;
            _label.text = value;
            _isHeader = isHeader;

            // Only header cells let the highlight image receive raycasts, so body cells get no
            // drag or hover events through it.
            _draggable.raycastTarget = _isHeader;
            
            InitBase();
            
            bool isLink = value?.Length >= 4 && value.Substring(0, 4) == "http";
            _button.enabled = isLink;
            if (isLink)
            {
                // Removes the old listeners first so a reused cell doesn't also open the URL it
                // showed before.
                _button.onClick.RemoveAllListeners();
                _button.OpenURLOnClick(value);
            }

            // Resets the shared hover and drag state for all cells, not just this one.
            HoveredCell = null;
            DraggedCell = null;
            UpdateDragIndicator();
            
            SetSortedIndicator(false, false);
            
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleText(TextType.Regular);
            
            _button.StyleLink(_label, style);

            _resizeController.GetComponent<Image>().color = _isHeader ? style.UiLight : style.UiMedium;
            // Starts fully transparent, and UpdateDragIndicator fades it in.
            _draggable.color = style.UiActivePrimary.Alpha(0);
        }

        private void GrabResize()
        {
            ResizingCell = this;
            OnBeginResize?.Invoke(this);
        }

        private void DropResize()
        {
            ResizingCell = null;
            OnEndResize?.Invoke();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!_isHeader) return;
            
            DraggedCell = this;
            OnBeginRearrange?.Invoke(this);
            
            UpdateDragIndicator();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_isHeader) return;
            
            DraggedCell = null;
            OnEndRearrange?.Invoke();
            
            UpdateDragIndicator();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_isHeader) return;
            
            HoveredCell = this;
            
            UpdateDragIndicator();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_isHeader) return;
            
            HoveredCell = null;
            
            UpdateDragIndicator();
        }

        private void UpdateDragIndicator()
        {
            // With no drag, a hovered header fades to 0.25. While another header is dragged, a
            // hovered header stays at 0 and only the dragged cell shows 0.25, even when the
            // pointer has left it.
            var showDragIndicator = IsHovered;

            // Unity's bool conversion treats both null and destroyed objects as false.
            if (DraggedCell)
                showDragIndicator = IsDragged;

            if (!_isHeader) 
                showDragIndicator = false;

            _draggable.DOFade(showDragIndicator ? .25f : 0, .2f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The cell only reports its column, and the owner decides the sort order.
            OnSortRows?.Invoke(Column);
        }

        private void SetSortedIndicator(bool active, bool growing)
        {
            _sortIndicator.gameObject.SetActive(active);

            // TMP margins run left, top, right, bottom, so the right margin grows from 10 to 15 to
            // make room for the visible indicator.
            _label.margin = new Vector4(10, 0, active ? 15 : 10, 0);
            
            // Turns the indicator's first child to +90 degrees for growing and -90 otherwise.
            _sortIndicator.GetChild(0).localEulerAngles = Vector3.forward * (growing ? 90 : -90);
        }

        public void Clear()
        {
            _label.text = string.Empty;
            OnBeginRearrange = null;
            OnEndRearrange = null;
            OnBeginResize = null;
            OnEndResize = null;
            OnSortRows = null;
            // Resets the shared resize and drag cells but leaves HoveredCell as it is.
            ResizingCell = null;
            DraggedCell = null;
        }
    }
}

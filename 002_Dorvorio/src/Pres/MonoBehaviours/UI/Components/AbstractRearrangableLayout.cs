/*
 * Keeps a pooled set of UI rows mirrored to a RearrangableList and lets the user reorder them with
 * move up/down buttons or by dragging. Init subscribes to the list's order and collection events,
 * and SyncList takes rows from the pool or returns them for added and removed items, then re-sorts
 * their transforms to list order. On an order change, SyncOrderTween turns off the layout group
 * and tweens each row along the layout axis to its computed slot, then turns the group back on
 * when the move finishes. While a row is grabbed, Update compares the pointer with row centers
 * each frame and moves the dragged item within the list.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Core.Utils;
  using Core.Utils.Collections;
  using DG.Tweening;
  using Input;
  using JetBrains.Annotations;
  using Pres.Utils;
  using UnityEngine;
  using UnityEngine.UI;
  using Debug = UnityEngine.Debug;

  public abstract class AbstractRearrangableLayout<TItem, TItemUi> : MonoBehaviour
    where TItemUi : MonoBehaviour, IRearrangableItem
  {
    [SerializeField]
    private TItemUi _prefab;

    [SerializeField]
    private HorizontalOrVerticalLayoutGroup _layout;

    [SerializeField]
    private RectTransform _layoutRectTr;

    /// <summary>
    /// Maps each list item to its row; because items are dictionary keys, adding the same item
    /// twice throws in SyncList.
    /// </summary>
    public readonly Dictionary<TItem, TItemUi> UiItems = new();

    /// <summary>
    /// Holds the tweens started by the latest SyncOrderTween, so TweenActive can pause drag
    /// reordering while rows are still moving.
    /// </summary>
    private readonly List<Tweener> _tweeners = new();
    private RectTransform _rectTr;
    private Pool<TItemUi> _itemPool;
    private RearrangableList<TItem> _list;
    private TItem _currentDragged;
    private TItemUi _currentDraggedUi;
    /// <summary>
    /// Duration in seconds of every row's move tween, so all tweens of one reorder finish together.
    /// </summary>
    private readonly float _moveTransition = 0.1f;
    /// <summary>
    /// Per-row center along the alignment axis, indexed like _list and resized by SyncList to the
    /// list count.
    /// </summary>
    private float[] _centers = Array.Empty<float>();

    public Action<TItem, TItemUi> OnItemAdded;
    public Action<TItem, TItemUi> OnItemRemoved;

    public Action OnTransformOrderChanged;
    public Action OnRearrangableListRefresh;

    public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
    public IEnumerable<TItem> LayoutItems => UiItems.Keys;
    public IEnumerable<TItemUi> LayoutUiItems => UiItems.Values;
    public AlignmentAxis Alignment { get; private set; }
    private bool HasContent => _list != null;
    private bool IsDraggingItem => _currentDraggedUi != null;

    /// <summary>
    /// One-time setup, guarded by the pool already existing: reads the axis, caches the layout
    /// rect, builds the pool and subscribes to pointer release so letting go anywhere ends a drag.
    /// </summary>
    private void InitBase()
    {
      if (_itemPool != null)
      {
        return;
      }

      // Any layout group that is not vertical is treated as horizontal.
      Alignment = _layout is VerticalLayoutGroup ? AlignmentAxis.Vertical : AlignmentAxis.Horizontal;
      _layoutRectTr = _layout.RectTr();

      // The first callback instantiates a row under the layout and passes it through BaseInitUi,
      // the second reparents it under the layout with unit scale, and the third calls the row's
      // OnReturnedToPool hook.
      _itemPool = new Pool<TItemUi>(
        () => BaseInitUi(Instantiate(_prefab, _layout.transform)),
        i =>
        {
          i.RectTr.SetParent(_layout.transform);
          i.RectTr.localScale = Vector3.one;
        },
        i => { i.OnReturnedToPool(); }
      );

      InputHandler.OnPointerUp += OnDropped;
    }

    private bool _isBuildingLayout;

    /// <summary>
    /// Rebinds to a list, or unbinds with null; handlers are detached from the previous list first
    /// so its events no longer move these rows. Returns this for chaining.
    /// </summary>
    public AbstractRearrangableLayout<TItem, TItemUi> Init(RearrangableList<TItem> list)
    {
      InitBase();

      if (_list != null)
      {
        _list.OnOrderChanged -= SyncOrderTween;
        _list.OnCollectionChanged -= SyncList;
      }

      _list = list;
      if (_list != null)
      {
        _list.OnOrderChanged += SyncOrderTween;
        _list.OnCollectionChanged += SyncList;
        InputHandler.Instance.CallNextFrame(RefreshReorderInteractivity, 1);
      }

      SyncList();
      return this;
    }

    /// <summary>
    /// Diffs the list against the current UiItems keys through SyncCollection: the first callback
    /// builds a row for each item to add and the second releases the row of each item to remove.
    /// </summary>
    private void SyncList()
    {
      _centers = new float[_list?.Count ?? 0];

      // The flag keeps SyncOrderImmediate from running while UiItems is only partly filled, where
      // its UiItems[item] lookups could miss.
      _isBuildingLayout = true;

      _list.SyncCollection(
        LayoutItems,
        item =>
        {
          var ui = _itemPool.Get();

          // Buttons are wired only when both exist; old listeners are removed first because pooled
          // rows keep listeners from a previous item.
          if (ui.MoveDownButton != null && ui.MoveUpButton != null)
          {
            ui.MoveUpButton.onClick.RemoveAllListeners();
            ui.MoveUpButton.onClick.AddListener(() => _list.MoveUp(item));

            ui.MoveDownButton.onClick.RemoveAllListeners();
            ui.MoveDownButton.onClick.AddListener(() => _list.MoveDown(item));
          }

          // Assigning rather than adding replaces the handlers a pooled row had for its previous
          // item.
          ui.DragHandler.OnDragStart = () => OnGrabbed(ui);
          ui.DragHandler.OnDragStop = OnDropped;
          InitUi(ui, item);
          UiItems.Add(item, ui);

          // Pivots go on the top edge (top-left for horizontal, top-center for vertical), matching
          // the slots SyncOrderTween measures from the layout's top or left padding and the
          // centers CalculateCenters derives.
          switch (Alignment)
          {
            case AlignmentAxis.Horizontal:
              ui.RectTr.pivot = Vector2.up;
              break;
            case AlignmentAxis.Vertical:
              ui.RectTr.pivot = new Vector2(0.5f, 1);
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }

          ui.gameObject.SetActive(true);
          OnItemAdded?.Invoke(item, ui);
        },
        item =>
        {
          // OnItemRemoved fires even when the item had no row, with ui left at its default.
          if (UiItems.TryGetValue(item, out var ui))
          {
            _itemPool.Return(ui);
            // A destroyed row compares equal to null in Unity, so only the mapping is dropped and
            // OnItemRemoved is not raised.
            if (ui == null)
            {
              UiItems.Remove(item);
              return;
            }

            ui.gameObject.SetActive(false);

            if (ui.MoveDownButton != null && ui.MoveUpButton != null)
            {
              ui.MoveUpButton.onClick.RemoveAllListeners();
              ui.MoveDownButton.onClick.RemoveAllListeners();
            }
          }

          UiItems.Remove(item);
          OnItemRemoved?.Invoke(item, ui);
        }
      );

      _isBuildingLayout = false;

      // With UiItems complete again, transforms are re-sorted and the move buttons refreshed.
      SyncOrderImmediate();

      RefreshReorderInteractivity();
    }

    /// <summary>
    /// Moving each row to the end in list order leaves the sibling order equal to the list order;
    /// for a list [B, A, C], B, then A, then C go last, giving B, A, C.
    /// </summary>
    private void SyncOrderImmediate()
    {
      if (!HasContent || _isBuildingLayout)
      {
        return;
      }

      foreach (var item in _list)
      {
        var ui = UiItems[item];
        ui.RectTr.SetAsLastSibling();
      }

      OnTransformOrderChanged?.Invoke();
      OnRearrangableListRefresh?.Invoke();
    }

    /// <summary>
    /// True while any tween from the latest SyncOrderTween is still playing.
    /// </summary>
    private bool TweenActive => _tweeners.FirstOrDefault(t => t.IsPlaying()) != null;

    /// <summary>
    /// Walks the list in order, starting at the layout padding; each row's slot is the previous
    /// slot plus that row's size and the spacing, subtracted for vertical since anchored Y grows
    /// upward. With top padding 10, heights 40 and spacing 5, the vertical slots are -10, -55 and
    /// -100. Rows already within 0.001 of their slot get no tween.
    /// </summary>
    private void SyncOrderTween()
    {
      _tweeners.Clear();
      float nextPosition = Alignment == AlignmentAxis.Vertical ? -_layout.padding.top : _layout.padding.left;

      for (var i = 0; i < _list.Count; i++)
      {
        var item = _list[i];
        var ui = UiItems[item];

        var targetPos = ui.RectTr.anchoredPosition.FromAxis(Alignment);
        var dif = Math.Abs(targetPos - nextPosition);
        if (dif < 0.001f)
        {
          AddNextPosition(ui);
          continue;
        }

        var tween = Transition();
        _tweeners.Add(tween);
        AddNextPosition(ui);

        continue;

        Tweener Transition()
        {
          switch (Alignment)
          {
            case AlignmentAxis.Horizontal:
              return ui.RectTr.DOAnchorPosX(nextPosition, _moveTransition);
            case AlignmentAxis.Vertical:
              return ui.RectTr.DOAnchorPosY(nextPosition, _moveTransition);
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }

      // No tween means every row already sits in its slot, so the layout is left alone and
      // OnOrderChanged is not raised.
      var last = _tweeners.FirstOrDefault();
      if (last == null)
      {
        return;
      }

      // The layout group is turned off so it does not snap rows back mid-tween, while an enabled
      // LayoutElement holding the current size keeps the container's size for its parent layout.
      var layoutElement = _layout.EnsureComponent<LayoutElement>();
      layoutElement.preferredWidth = _layout.RectTr().Width();
      layoutElement.preferredHeight = _layout.RectTr().Height();

      layoutElement.enabled = true;
      _layout.enabled = false;
      // The dragged row is drawn above the others while rows move.
      _currentDraggedUi?.RectTr.SetAsLastSibling();
      OnOrderChanged();
      // Only the first tween's completion is hooked, which is enough because every tween uses the
      // same duration.
      last.OnComplete(Callback);

      return;

      // After the move, transforms are re-sorted to list order, the layout group takes over again
      // and an immediate rebuild places rows this frame.
      void Callback()
      {
        SyncOrderImmediate();

        _layout.enabled = true;
        layoutElement.enabled = false;
        LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRectTr);
      }

      void AddNextPosition(TItemUi ui)
      {
        switch (Alignment)
        {
          case AlignmentAxis.Horizontal:
            nextPosition += ui.RectTr.sizeDelta.FromAxis(Alignment) + _layout.spacing;
            break;
          case AlignmentAxis.Vertical:
            nextPosition -= ui.RectTr.sizeDelta.FromAxis(Alignment) + _layout.spacing;
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    public RearrangableList<TItem> GetRearrangableList()
    {
      return _list;
    }

    /// <summary>
    /// Up is enabled for every row but the first and down for every row but the last, and both are
    /// off with a single item; the loop stops at the first row without an up button.
    /// </summary>
    private void RefreshReorderInteractivity()
    {
      if (_list == null)
      {
        return;
      }

      var hasMultiple = _list.Count > 1;
      for (var i = 0; i < _list.Count; i++)
      {
        var item = _list[i];
        var ui = UiItems[item];
        if (ui.MoveUpButton == null)
        {
          return;
        }

        var movableUp = hasMultiple && i > 0;
        var movableDown = hasMultiple && i < _list.Count - 1;
        ui.MoveUpButton.interactable = movableUp;
        ui.MoveDownButton.interactable = movableDown;
      }
    }

    private void OnOrderChanged()
    {
      if (_list == null)
      {
        return;
      }

      RefreshReorderInteractivity();
      OnTransformOrderChanged?.Invoke();
    }

    protected abstract TItemUi InitUi(TItemUi ui, TItem item);

    protected virtual TItemUi BaseInitUi(TItemUi ui)
    {
      return ui;
    }

    /// <summary>
    /// Any previous drag is ended first so only one row shows grabbed visuals; the item is found by
    /// searching UiItems for this row.
    /// </summary>
    private void OnGrabbed(TItemUi ui)
    {
      OnDropped();

      ui.SetIsGrabbedVisuals(true);

      _currentDraggedUi = ui;
      _currentDragged = UiItems.FirstOrDefault(i => i.Value == ui).Key;
    }

    private void OnDropped()
    {
      if (_currentDraggedUi == null)
      {
        return;
      }

      _currentDraggedUi.SetIsGrabbedVisuals(false);
      _currentDraggedUi = default;
    }

    [UsedImplicitly]
    private void Update()
    {
      // Skipping frames while tweens play keeps centers from being read off rows that are still
      // mid-animation.
      if (!IsDraggingItem || TweenActive)
      {
        return;
      }

      CalculateCenters();

      var currentIndex = _list.IndexOf(_currentDragged);
      var targetIndex = GetIndexTarget(currentIndex);

      if (currentIndex != targetIndex)
      {
        _list.MoveItem(currentIndex, targetIndex);
      }
    }

    /// <summary>
    /// Calculates x if left to right alignment, y if top to bottom alignment
    /// </summary>
    private void CalculateCenters()
    {
      // Relies on the top pivots set in SyncList: horizontal center is the left edge plus half the
      // width, vertical center is the top edge minus half the height.
      for (var i = 0; i < _list.Count; i++)
      {
        var ui = UiItems[_list[i]];
        var pos = ui.RectTr.position;

        switch (Alignment)
        {
          case AlignmentAxis.Horizontal:
            _centers[i] = pos.x + ui.RectTr.Width() / 2;
            break;
          case AlignmentAxis.Vertical:
            _centers[i] = pos.y - ui.RectTr.Height() / 2;
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Horizontally, a pointer left of the dragged center scans earlier rows from the first and
    /// returns the first whose center lies right of the pointer; otherwise later rows are scanned
    /// from the last. With centers 50, 150, 250, 350, dragging index 1 and the pointer at 280,
    /// index 3 fails and index 2 is returned. Vertical mirrors this because screen Y grows upward,
    /// and no crossing keeps the current index.
    /// </summary>
    private int GetIndexTarget(int currentIndex)
    {
      var listCount = _list.Count;
      var mousePos = Input.mousePosition.FromAxis(Alignment);
      var currentIndexCenter = _centers[currentIndex];

      return GetIndex();

      int GetIndex()
      {
        switch (Alignment)
        {
          case AlignmentAxis.Horizontal:
            if (mousePos < currentIndexCenter)
            {
              for (var i = 0; i < currentIndex; i++)
              {
                var center = _centers[i];
                if (mousePos < center)
                {
                  return i;
                }
              }
            }
            else
            {
              for (var i = listCount - 1; i > currentIndex; i--)
              {
                var center = _centers[i];
                if (mousePos > center)
                {
                  return i;
                }
              }
            }

            break;
          case AlignmentAxis.Vertical:
            if (mousePos > currentIndexCenter)
            {
              for (var i = 0; i < currentIndex; i++)
              {
                var center = _centers[i];
                if (mousePos > center)
                {
                  return i;
                }
              }
            }
            else
            {
              for (var i = listCount - 1; i > currentIndex; i--)
              {
                var center = _centers[i];
                if (mousePos < center)
                {
                  return i;
                }
              }
            }

            break;
        }

        return currentIndex;
      }
    }

    /// <summary>
    /// Ends any drag, then unbinds from the list through Init.
    /// </summary>
    public void Clear()
    {
      OnDropped();
      Init(null);
    }
  }
}

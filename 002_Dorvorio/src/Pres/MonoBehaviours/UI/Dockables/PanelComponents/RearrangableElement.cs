/*
 * Lets a row reorder itself among its parent's children, using sibling index as the order, either
 * with up/down buttons or by pressing and dragging a handle. Grab sets IsRearranging and the
 * shared CurrentDragged, so one element drags at a time; Update then moves this transform toward
 * the sibling slot under the pointer each frame until Drop. The hover and dragging watchables
 * drive the grab indicators, and theme changes recolor the buttons until the object is destroyed.
 * OnRearranged reports the requested step count of each move.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Core.Watchables;
  using DG.Tweening;
  using Input;
  using JetBrains.Annotations;
  using Startup;
  using Theme;
  using UI.Components;
  using Utils;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;
  using Object = UnityEngine.Object;

  public class RearrangableElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    [SerializeField]
    private Button _upButton;

    [SerializeField]
    private Button _downButton;

    public readonly BoolWatchable IsRearranging = new(false);
    public readonly BoolWatchable IsHovered = new(false);
    protected readonly List<Graphic> GrabPopIndicators = new();
    protected readonly List<FadeableElement> GrabIndicators = new();

    public Action<int> OnRearranged;
    protected RectTransform DragTarget;

    private RectTransform _rectTr;
    private Color _popGrabColor;
    private Action _onDestroying;

    /// <summary>
    /// Shared by every instance, so Grab refuses while any element is already being dragged.
    /// </summary>
    internal static RearrangableElement CurrentDragged;

    public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

    /// <summary>
    /// Counts all children of the parent, including inactive ones that GetSiblings skips.
    /// </summary>
    private int ElementsCount => transform.parent.childCount;

    protected bool AllowRearranging { get; set; } = true;

    /// <summary>
    /// The drag target defaults to this rect; pointer down and drag start call Grab, drag end calls
    /// Drop, and hovering sets a vertical-resize cursor.
    /// </summary>
    public void InitRearrangable(RectTransform dragTarget = null)
    {
      DragTarget = dragTarget ?? RectTr;
      var eventTrigger = DragTarget.EnsureComponent<EventTrigger>();

      eventTrigger.SetHoverEvents(
        () => InputHandler.SetCursor(InputHandler.MouseSprite.ScaleVertical),
        () => InputHandler.SetCursor(InputHandler.MouseSprite.Idle)
      );

      eventTrigger.SetTriggerEvent(EventTriggerType.PointerDown, Grab);
      eventTrigger.SetDragEvents(Grab, Drop);

      IsHovered.OnValueChanged += UpdateGrabAreasVisible;
      IsRearranging.OnValueChanged += UpdateGrabAreasVisible;
      IsRearranging.OnValueChanged += PopIndicators;

      // Centering the pivot vertically makes position.y the row's vertical center, which
      // GetIndexTarget compares with the pointer.
      RectTr.pivot = new Vector2(RectTr.pivot.x, 0.5f);

      _upButton?.onClick.AddListener(() => TryRearrange(-1));
      _downButton?.onClick.AddListener(() => TryRearrange(1));

      if (_upButton || _downButton)
      {
        UpdateRearrageButtons(false);
      }

      Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);

      ApplicationSettings.OnSetTheme += setThemeAction;
      // The theme handler is removed through _onDestroying in OnDestroy.
      _onDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
      SetTheme(ApplicationSettings.Theme.UiStyle);
    }

    private void SetTheme(IUiStyle style)
    {
      _popGrabColor = style.IconColor.Alpha(0.5f);
      _upButton?.SetSelectableColors(SelectableStyle.Icon);
      _downButton?.SetSelectableColors(SelectableStyle.Icon);
    }

    [UsedImplicitly]
    private void Update()
    {
      if (!IsRearranging || InputHandler.IsNonDrag)
      {
        return;
      }

      var indexTarget = GetIndexTarget();
      var currentId = transform.GetSiblingIndex();
      var diff = indexTarget - currentId;
      TryRearrange(diff);
    }

    private void TryRearrange(int steps)
    {
      if (steps == 0)
      {
        return;
      }

      var current = transform.GetSiblingIndex();
      // The target is clamped to the child range; at index 0 a step of -1 clamps to 0 and nothing
      // moves.
      var nextIndex = Mathf.Clamp(current + steps, 0, ElementsCount - 1);
      if (nextIndex == current)
      {
        return;
      }

      transform.SetSiblingIndex(nextIndex);
      OnRearranged?.Invoke(steps);
      UpdateRearrageButtons(true);
    }

    /// <summary>
    /// Up is disabled at the first index and down at the last; with updateSiblings, every active
    /// sibling, this one included, is refreshed once without further recursion.
    /// </summary>
    public void UpdateRearrageButtons(bool updateSiblings)
    {
      var current = transform.GetSiblingIndex();
      if (_upButton)
      {
        _upButton.interactable = current != 0;
      }

      if (_downButton)
      {
        _downButton.interactable = current != ElementsCount - 1;
      }

      if (updateSiblings)
      {
        var siblings = GetSiblings();
        foreach (var rearrangableElement in siblings)
        {
          rearrangableElement.UpdateRearrageButtons(false);
        }
      }
    }

    /// <summary>
    /// Centers come from active siblings' world Y. A pointer above the first center gives 0 and
    /// below the last gives the last index; between centers i and i+1 it gives i+1 when i is before
    /// the current index, else i. With centers 300, 200, 100 and current index 2, a pointer at 250
    /// lies between 300 and 200, and 0 &lt; 2, so 1 is returned.
    /// </summary>
    private int GetIndexTarget()
    {
      var currentIndex = transform.GetSiblingIndex();
      var posY = Input.mousePosition.y;
      var siblings = GetSiblings();
      var centers = new float[siblings.Length];
      for (var i = 0; i < siblings.Length; i++)
      {
        var sibling = siblings[i];
        var siblingRectTr = sibling.RectTr;
        centers[i] = siblingRectTr.position.y;
      }

      return GetIndex();

      int GetIndex()
      {
        if (posY >= centers.First())
        {
          return 0;
        }

        if (posY <= centers.Last())
        {
          return ElementsCount - 1;
        }

        // With two or fewer active siblings only the two end cases above apply.
        if (siblings.Length > 2)
        {
          for (var i = 0; i < centers.Length; i++)
          {
            var center = centers[i];
            if (posY < center && posY > centers[i + 1])
            {
              var two = i < currentIndex ? 1 : 0;
              return i + two;
            }
          }
        }

        return currentIndex;
      }
    }

    private RearrangableElement[] GetSiblings()
    {
      var siblings = new List<RearrangableElement>();
      foreach (Transform sibling in transform.parent)
      {
        if (sibling.gameObject.activeSelf)
        {
          siblings.Add(sibling.GetComponent<RearrangableElement>());
        }
      }

      return siblings.ToArray();
    }

    // Events

    private void Grab()
    {
      // Release of the pointer anywhere also calls Drop.
      if (!AllowRearranging || CurrentDragged)
      {
        return;
      }

      IsRearranging.Value = true;
      InputHandler.Instance.SubscribeNextPointerRelease(Drop);
      CurrentDragged = this;
    }

    private void Drop()
    {
      // CurrentDragged is cleared before IsRearranging changes so UpdateGrabAreasVisible is not
      // skipped and can hide the indicators.
      CurrentDragged = null;
      IsRearranging.Value = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      IsHovered.Value = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      IsHovered.Value = false;
    }

    private void UpdateGrabAreasVisible()
    {
      // While any element is being dragged, hover changes on rows leave their indicators as they
      // are.
      if (CurrentDragged)
      {
        return;
      }

      foreach (var indicator in GrabIndicators)
      {
        var visible = AllowRearranging && (IsRearranging || IsHovered);
        indicator.SetVisible(visible);
      }
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
      _onDestroying?.Invoke();
    }

    /// <summary>
    /// Bound to IsRearranging changes, so it runs on both grab and drop: each indicator flashes at
    /// half-alpha icon color and fades to zero over one second.
    /// </summary>
    private void PopIndicators()
    {
      foreach (var indicator in GrabPopIndicators)
      {
        indicator.color = _popGrabColor;
        indicator.DOFade(0, 1);
      }
    }
  }
}

// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of every event handler interface.</summary>
    public interface IEventSystemHandler { }

    /// <summary>Pointer entered the object.</summary>
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    /// <summary>Pointer left the object.</summary>
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    /// <summary>Pointer pressed on the object.</summary>
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

    /// <summary>Pointer released after a press on the object.</summary>
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    /// <summary>Press and release on the same object.</summary>
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>A drag may start.</summary>
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }

    /// <summary>A drag starts.</summary>
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    /// <summary>The pointer moves during a drag.</summary>
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    /// <summary>A drag ends.</summary>
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>Something was dropped on the object.</summary>
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    /// <summary>Scroll wheel over the object.</summary>
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    /// <summary>Called each frame on the selected object.</summary>
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }

    /// <summary>The object became selected.</summary>
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    /// <summary>The object stopped being selected.</summary>
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Navigation move.</summary>
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    /// <summary>Submit pressed.</summary>
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    /// <summary>Cancel pressed.</summary>
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
}

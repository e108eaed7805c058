/*
 * Forwards Unity EventSystem pointer enter and exit callbacks to two serialized UnityEvents.
 * Listeners wired in the Inspector and listeners added from code through PointerEnter and
 * PointerExit all fire together.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Custom event handler to indicate moves/rotates mouse pointer over or out of gameObject area.
    /// </summary>
    public class PointerMovementEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

        [SerializeField] 
        private UnityEvent _onPointerEnter = new UnityEvent();

        [SerializeField] 
        private UnityEvent _onPointerExit = new UnityEvent();
        
        /// <summary>
        /// Code subscribers are added to the same serialized UnityEvent, so removing one needs the
        /// same delegate instance that was added.
        /// </summary>
        public event UnityAction PointerEnter
        {
            add => OnPointerEnter.AddListener(value);
            remove => OnPointerEnter.RemoveListener(value);
        }
        
        public event UnityAction PointerExit
        {
            add => OnPointerExit.AddListener(value);
            remove => OnPointerExit.RemoveListener(value);
        }

        private UnityEvent OnPointerEnter => _onPointerEnter;
        private UnityEvent OnPointerExit => _onPointerExit;

        /// <summary>
        /// These are explicit interface implementations called by the EventSystem; the pointer data
        /// is not passed on to listeners.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnter.Invoke();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            OnPointerExit.Invoke();
        }
    }
}

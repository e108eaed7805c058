// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI components: the engine's messages as overridable methods.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>Awake message.</summary>
        protected virtual void Awake() { }

        /// <summary>OnEnable message.</summary>
        protected virtual void OnEnable() { }

        /// <summary>Start message.</summary>
        protected virtual void Start() { }

        /// <summary>OnDisable message.</summary>
        protected virtual void OnDisable() { }

        /// <summary>OnDestroy message.</summary>
        protected virtual void OnDestroy() { }

        /// <summary>OnValidate message (editor only; never called here).</summary>
        protected virtual void OnValidate() { }

        /// <summary>Reset message (editor only; never called here).</summary>
        protected virtual void Reset() { }

        /// <summary>Called when the RectTransform's size changes.</summary>
        protected virtual void OnRectTransformDimensionsChange() { }

        /// <summary>Called before the parent changes.</summary>
        protected virtual void OnBeforeTransformParentChanged() { }

        /// <summary>Called after the parent changed.</summary>
        protected virtual void OnTransformParentChanged() { }

        /// <summary>Called when a CanvasGroup above changes.</summary>
        protected virtual void OnCanvasGroupChanged() { }

        /// <summary>Called when the Canvas above changes.</summary>
        protected virtual void OnCanvasHierarchyChanged() { }

        /// <summary>Whether the component is enabled and its GameObject active.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        /// <summary>Whether the component has been destroyed.</summary>
        public bool IsDestroyed()
        {
            return this == null;
        }
    }
}

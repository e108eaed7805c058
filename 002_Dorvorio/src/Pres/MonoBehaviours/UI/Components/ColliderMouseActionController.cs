/*
 * Reports pointer hover over a 3D collider. A BoxCollider is added if missing so Unity sends
 * OnMouseEnter and OnMouseExit. OnHover then runs every frame while hovered, and OnHoverExit runs
 * once on leaving.
 */
using System;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class ColliderMouseActionController : MonoBehaviour
    {
        public bool IsHovered { get; private set; }

        public Action OnHover = default!;
        public Action OnHoverExit = default!;

        [UsedImplicitly]
        private void Start()
        {
            gameObject.EnsureComponent<BoxCollider>();
        }

        [UsedImplicitly]
        private void OnMouseEnter()
        {
            // No callback runs here; the first OnHover comes from the next Update.
            IsHovered = true;
        }

        [UsedImplicitly]
        private void OnMouseExit()
        {
            IsHovered = false;
            OnHoverExit?.Invoke();
        }

        [UsedImplicitly]
        private void Update()
        {
            if (IsHovered)
                OnHover?.Invoke();
        }
    }
}

/*
 * Drives a mesh overlay used while editing a polygon, fading its material in to a quarter alpha or
 * out to zero and switching the GameObject on or off around the fade. It implements IClickable
 * with empty handlers, and its OnDestroy forwards to the OnDestroying callback.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView {
    public class EditViewInteractionBlock : MonoBehaviour, IClickable {
        [SerializeField]
        private MeshRenderer _meshRenderer;

        private Tween _fadeTween;

        /// <summary>
        /// The object is switched on before fading in so the tween is visible, but it is switched
        /// off only in OnComplete after a fade-out. The running tween is killed first so that an
        /// unfinished fade-out cannot switch the object off after a later fade-in.
        /// </summary>
        public void SetActive(bool active) {
            if (active) {
                gameObject.SetActive(true);
            }

            _fadeTween?.Kill();
            _fadeTween = _meshRenderer.material
                .DOFade(active ? 0.25f : 0f, 0.2f)
                .OnComplete(() => {
                    if (!active) gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// This sets the full color with alpha 0.4; the next SetActive fade then tweens that alpha
        /// to 0.25 or 0.
        /// </summary>
        public void SetTheme(IUiStyle style) {
            _meshRenderer.material.color = style.IconColor.Alpha(0.4f);
        }

        public Action OnDestroying { get; set; }
        public void HoverEnter() { }
        public void HoverExit() { }
        public void Hover() { }
        public void LongPress() { }
        public void Click() { }
        public void DoubleClick() { }
        public void ZoomToCommand() { }

        [UsedImplicitly]
        private void OnDestroy() {
            OnDestroying?.Invoke();
        }
        
    }
}

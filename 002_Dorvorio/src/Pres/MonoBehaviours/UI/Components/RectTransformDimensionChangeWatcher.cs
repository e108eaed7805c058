/*
 * Relays Unity's OnRectTransformDimensionsChange message to the OnDimensionsChanged callback, so
 * other code can react when this object's rect changes size.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class RectTransformDimensionChangeWatcher : MonoBehaviour
    {
        private string _name;

        public Action OnDimensionsChanged;

        [UsedImplicitly]
        private void Awake() => _name = name;

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange() {
            OnDimensionsChanged?.Invoke();
        }
    }
}

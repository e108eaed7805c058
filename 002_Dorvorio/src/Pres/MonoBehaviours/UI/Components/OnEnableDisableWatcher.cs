/*
 * Exposes Unity's OnEnable and OnDisable messages as assignable delegates, so other code can react
 * when this component or its GameObject is toggled.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class OnEnableDisableWatcher : MonoBehaviour
    {
        public Action OnEnabled;
        public Action OnDisabled;

        [UsedImplicitly]
        private void OnEnable()
        {
            OnEnabled?.Invoke();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            OnDisabled?.Invoke();
        }
    }
}

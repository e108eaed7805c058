/*
 * Runs a UI object through a disable and a re-enable shortly after it is enabled, deferring each
 * step through InputHandler.CallNextFrame. The flag stops the re-enable, which fires OnEnable
 * again, from starting another cycle.
 */
using Dorvorio.Pres.Input;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class GraphicUpdateFixer : MonoBehaviour
    {
        private bool _forceUpdateInProgress;

        [UsedImplicitly]
        private void OnEnable()
        {
            if (_forceUpdateInProgress)
                return;

            _forceUpdateInProgress = true;

            InputHandler.Instance.CallNextFrame(() =>
            {
                gameObject.SetActive(false);

                InputHandler.Instance.CallNextFrame(() =>
                {
                    gameObject.SetActive(true);
                    _forceUpdateInProgress = false;
                }, 1);
            }, 1);
        }
    }
}

/*
 * Colours a target Graphic with one of two colours, according to the state of the Toggle on the
 * same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    /// <summary>
    /// Sets the color of a UI element based on the state of the Toggle it is required to be attached to.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class ToggleButtonColourChange : MonoBehaviour
    {
        [SerializeField]
        private Color _onColor = Color.white;

        [SerializeField]
        private Color _offColor = Color.grey;

        [SerializeField]
        private Graphic _targetGraphic = null;
        private Graphic TargetGraphic => _targetGraphic;

        Toggle _toggle;

        public void Awake()
        {
            _toggle = GetComponent<Toggle>();
        }

        public void OnEnable()
        {
            _toggle.onValueChanged.AddListener(OnToggleValueChanged);
            // The colour is set at once, because toggle changes made while this component was
            // disabled were not heard. Awake has already cached _toggle before OnEnable runs.
            TargetGraphic.color = _toggle.isOn ? OnColor : OffColor;
        }

        public void OnDisable()
        {
            _toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }

        private void OnToggleValueChanged(bool isOn)
        {
            TargetGraphic.color = isOn ? OnColor : OffColor;
        }
        private Color OnColor => _onColor;
        private Color OffColor => _offColor;
    }
}

/*
 * Sizes its own RectTransform to the width of the input field's current text and fits again on
 * each text change. Init runs lazily from Awake, OnEnable or Fit; a null _rectTr marks the
 * uninitialised state, so the change listener is added only once.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using JetBrains.Annotations;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts
{
    public class InputFieldTextFitter : MonoBehaviour
    {
        private RectTransform _rectTr;
        private TMP_InputField _input;
        
        [SerializeField, Tooltip("Can be null")] private TMP_Text _text;
        [SerializeField] private float _minWidth;
        [SerializeField] private float _maxWidth;

        [UsedImplicitly]
        private void Awake()
        {
            if (_rectTr != null)
            {
                return;
            }
            
            Init();
            Fit();
        }

        private void Init()
        {
            _rectTr = GetComponent<RectTransform>();
            _input = GetComponent<TMP_InputField>();
            // The serialized text component is used if one is assigned; otherwise the input's own
            // text component measures the text.
            _text = _text ?? _input.textComponent;

            _input.onValueChanged.AddListener(_ =>
            {
                Fit();
            });
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            if (_rectTr == null)
            {
                Init();
            }

            Fit();
        }

        private void Fit()
        {
            if (_rectTr == null)
            {
                Init();
            }
            
            float width = TextSizeMeasurer.MeasureWidth(_text, _input.text);

            // Bounds within 0.01 of each other mean no clamping, so with both at 0 the width
            // follows the text exactly. Otherwise, with bounds 50 and 200, a text measuring 260
            // gets 200 and one measuring 30 gets 50.
            if (Mathf.Abs(_minWidth - _maxWidth) < 0.01f)
            {
                _rectTr.SetDeltaWidth(width);
                return;
            }
            
            _rectTr.SetDeltaWidth(Mathf.Clamp(width, _minWidth, _maxWidth));
        }
    }
}

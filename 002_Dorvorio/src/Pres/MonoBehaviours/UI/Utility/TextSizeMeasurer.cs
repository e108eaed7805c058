/*
 * Measures how wide or tall strings would be when rendered with a given text's formatting, using
 * one TMP text in the scene as a shared scratch surface. Awake stores that text, its RectTransform
 * and ContentSizeFitter in static fields, so measuring works only after such an object has woken,
 * and a later instance replaces an earlier one. Each measurement copies formatting onto the
 * scratch text, sets the fitter to grow in width or in height, assigns the string, forces an
 * immediate layout rebuild and reads the resulting size. Because this state is shared, each call
 * overwrites the formatting and text left by the previous one.
 */
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public class TextSizeMeasurer : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _referenceText;
        
        private static TMP_Text _text;
        private static TMP_Text _standardTextReference;
        private static RectTransform _textRectTr;
        private static ContentSizeFitter _textContentSizeFitter;

        public static bool IsInitialized => _text != null;

        [UsedImplicitly]
        private void Awake()
        {
            // Expects both a TMP_Text and a ContentSizeFitter on this object.
            _text = GetComponent<TMP_Text>();
            _textRectTr = _text.rectTransform;
            _textContentSizeFitter = GetComponent<ContentSizeFitter>();
            _standardTextReference = _referenceText;
        }

        private static void AssignTextComponentProperties(TMP_Text copyTextComponent)
        {
            // A null source keeps whatever formatting the scratch text last had.
            if (copyTextComponent == null) return;
            AssignTextComponentProperties(copyTextComponent.GetProperties());
        }

        private static void AssignTextComponentProperties(TextProperties properties)
        {
            if (!IsInitialized) return;
            if (properties == null) return;
            _text.font = properties.Font;
            _text.fontSize = properties.FontSize;
            _text.fontWeight = properties.FontWeight;
            _text.fontStyle = properties.FontStyle;
            _text.characterSpacing = properties.CharacterSpacing;
            _text.wordSpacing = properties.WordSpacing;
            _text.lineSpacing = properties.LineSpacing;
            _text.lineSpacingAdjustment = properties.LineSpacingAdjustment;
            _text.paragraphSpacing = properties.ParagraphSpacing;
            _text.margin = properties.Margin;
        }

        private static void SetMeasureBase(bool width)
        {
            // Width mode lets the fitter size horizontally with height unconstrained, and height
            // mode does the reverse. Wrapping is on in both, so height measurement breaks lines at
            // the set width.
            _textContentSizeFitter.horizontalFit = width ? ContentSizeFitter.FitMode.MinSize : ContentSizeFitter.FitMode.Unconstrained;
            _textContentSizeFitter.verticalFit = width ? ContentSizeFitter.FitMode.Unconstrained : ContentSizeFitter.FitMode.MinSize;
            _text.enableWordWrapping = true;
        }

        /// <summary>
        /// Measure all of the given strings and return all of their measured widths
        /// </summary>
        public static float[] MeasureWidths(TMP_Text copyTextComponent, string[] text)
        {
            // Returns null before initialization instead of measuring.
            if (!IsInitialized) return null;
            AssignTextComponentProperties(copyTextComponent);
            SetMeasureBase(true);
            return MeasureWidths(text);
        }

        public static float MeasureWidth(TextProperties properties, string text)
        {
            // -1 signals that no measurer object has woken yet.
            if (!IsInitialized) return -1;
            AssignTextComponentProperties(properties);
            SetMeasureBase(true);
            return MeasureWidth(text);
        }

        public static float MeasureWidth(TextType textType, string text)
        {
            // Restyles the shared reference text and replaces its content, then measures it like
            // any other source text.
            _standardTextReference.StyleText(textType);
            _standardTextReference.text = text;

            return MeasureWidth(_standardTextReference);
        }

        public static float MeasureWidth(TMP_Text copyTextComponent)
        {
            // Measures the component's own current text with its own formatting.
            return MeasureWidth(copyTextComponent, copyTextComponent.text);
        }

        public static float MeasureWidth(TMP_Text copyTextComponent, string text)
        {
            AssignTextComponentProperties(copyTextComponent);
            SetMeasureBase(true);
            return MeasureWidth(text);
        }

        private static float[] MeasureWidths(string[] text)
        {
            var arr = new float[text.Length];

            for (var i = 0; i < text.Length; i++)
            {
                arr[i] = MeasureWidth(text[i]);
            }

            return arr;
        }

        private static float MeasureWidth(string text)
        {
            _text.text = text;

            // The forced rebuild makes the fitter resize now, so sizeDelta reflects the new text
            // in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_textRectTr);

            return _textRectTr.sizeDelta.x;
        }

        private static float MeasureHeight(string text)
        {
            _text.text = text;

            LayoutRebuilder.ForceRebuildLayoutImmediate(_textRectTr);

            return _textRectTr.sizeDelta.y;
        }

        public static float[] GetColumnWidths(TMP_Text copyTextComponent, string[][] rows)
        {
            // Returns null when rows.HasContent() is false.
            if(!rows.HasContent())
            {
                return null;
            }

            AssignTextComponentProperties(copyTextComponent);
            SetMeasureBase(true);

            var rowCount = rows.Length;
            // The column count comes from the first row, so every row needs at least that many
            // entries; extra entries in longer rows are not measured.
            var columnCount = rows[0].Length;
            var maxRowWidths = new float[columnCount];
            var columnElements = new string[rowCount];

            for (var c = 0; c < columnCount; c++)
            {
                for (var i = 0; i < rowCount; i++)
                {
                    columnElements[i] = rows[i][c];
                }

                // Each column's width is its widest cell; for rows {"a","bbb"} and {"cc","d"},
                // column 0 gets the larger width of "a" and "cc". The columnElements array is
                // reused for every column.
                maxRowWidths[c] = MeasureWidths(columnElements).Max();
            }

            return maxRowWidths;
        }

        public static float MeasureHeight(TMP_Text copyTextComponent, string text, float width)
        {
            AssignTextComponentProperties(copyTextComponent);
            SetMeasureBase(false);
            // The width is fixed first so the text wraps at it and only the height grows.
            _textRectTr.SetDeltaWidth(width);
            return MeasureHeight(text);
        }

        /// <summary>
        /// Height of the text wrapped at the component's own width, counting only its first
        /// maxCharacters characters.
        /// </summary>
        public static float MeasureHeight(TMP_Text copyTextComponent, string text, int maxCharacters)
        {
            // A null text, or one within the limit, is measured as is; the wrap width is the
            // source component's current rect width.
            if (text != null && text.Length > maxCharacters) text = text.Substring(0, maxCharacters);
            return MeasureHeight(copyTextComponent, text, copyTextComponent.rectTransform.rect.width);
        }
    }

}

/*
 * Draws one clickable welltop entry in a WelltopInput column, reused through a pool. BaseInit
 * wires the button to InvokeClicked and applies the theme; Init binds a welltop and sets label and
 * colour; Clear resets it on release. The label colour is a contrast colour of the welltop colour,
 * with an alpha chosen by SetUselessIndicator. Selection shows as bold text, and hovering lets the
 * label overflow instead of ending in an ellipsis.
 */
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using System;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Color = UnityEngine.Color;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.WelltopInput
{ 
   public class WelltopItemButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
   {
      private RectTransform _rectTr;
      /// <summary>
      /// Lazily cached; WelltopInput uses it to align, size and stack this button.
      /// </summary>
      public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

      public IWelltop Welltop { get; private set; }
      public string WelltopName { get; private set; }
      public Color WelltopColor { get; private set; }

      [SerializeField] private Button _button;
      [SerializeField] private TMPro.TMP_Text _label;
      [SerializeField] private Image _selectedIndicator;

      public Action OnClicked;

      private Color _welltopColor;
      /// <summary>
      /// 1 for welltops inside the depth filter, 0.5 for those outside it; applied whenever
      /// SetColor runs.
      /// </summary>
      private float _textAlpha = 1f;

      public WelltopItemButton BaseInit()
      {
         // Init calls BaseInit again, so the listener is removed before it is added to keep just one.
         // It invokes the OnClicked field, and Clear sets that to null on release.
         _button.onClick.RemoveListener(InvokeClicked);
         _button.onClick.AddListener(InvokeClicked);
         SetSelectedIndicator(false);
         SetTheme(ApplicationSettings.Theme.UiStyle);
         return this;
      }
      
      private void InvokeClicked()
      {
         OnClicked?.Invoke();
      }

      public WelltopItemButton Init(IWelltop item)
      {
         BaseInit();

         Welltop = item;
         gameObject.name = item.Name;
         WelltopName = item.Name;
         WelltopColor = item.Color;

         // Strips every "GP" and "FM" from the shown text only; WelltopName keeps the full name
         // that TrySetWelltop matches against.
         _label.text = WelltopName.Replace("GP", string.Empty).Replace("FM", string.Empty);
         _label.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
         _label.margin = new Vector4(5, 0, 0, 0);

         _selectedIndicator.rectTransform.localScale = new Vector3(1, 1, 1);

         SetColor(WelltopColor);

         // Ends in the non-hovered state, with the label ellipsised.
         SetHovered(true);
         SetHovered(false);

         _label.enabled = false;
         _label.enabled = true;

         return this;
      }
      
      public void SetTheme(IUiStyle style)
      {
         _label.StyleTextKeepSize();
         // Re-applies the stored welltop colour so a new theme or text alpha takes effect.
         SetColor(_welltopColor);

         _selectedIndicator.color = style.IconColor.Alpha(0.75f);
      }

      private void SetColor(Color welltopColor)
      {
         _welltopColor = welltopColor;

         _button.SetTintedSelectableColor(welltopColor);
         // The contrast colour keeps the label readable on the tinted button, with _textAlpha
         // applied on top.
         _label.color = welltopColor.GetTintedContrastColor().Alpha(_textAlpha);
      }

      public void OnPointerEnter(PointerEventData eventData)
      {
         SetHovered(true);
      }

      public void OnPointerExit(PointerEventData eventData)
      {
         SetHovered(false);
      }

      private void SetHovered(bool hovered)
      {
         _label.overflowMode = hovered ? TMPro.TextOverflowModes.Overflow : TMPro.TextOverflowModes.Ellipsis;
      }

      public void SetSelectedIndicator(bool selected)
      {
         // Bold text is the only selection cue set here.
         _label.fontWeight = selected ? TMPro.FontWeight.Bold : TMPro.FontWeight.Regular;
      }

      public void SetUselessIndicator(bool useless)
      {
         _textAlpha = useless ? 0.5f : 1f;
         // Re-applies the whole theme so SetColor picks up the new alpha.
         SetTheme(ApplicationSettings.Theme.UiStyle);
      }

      public void Clear()
      {
         SetSelectedIndicator(false);
         SetHovered(false);
         // Nulling the handler is what stops a released button's closure from calling back into
         // WelltopInput.
         OnClicked = null;
      }
   }
}

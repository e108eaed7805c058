/*
 * Shows one periodic-table cell as a button. Init binds it to a TraceElement, fills its texts, can
 * place it on a grid by anchors, and saves the resulting sizeDelta as the rest size. The element
 * colour goes through SetColor into _currentColor, and UpdateCurrentColor turns that into button
 * state colours and text contrast, so SetInteractive and SetTheme call it again. Hovering raises
 * OnHoverEnter or OnHoverExit and, for large cells, tweens the cell bigger and then shows its name
 * and number.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
		public class ElementInput : MonoBehaviour, IListItemSelectable, IPointerEnterHandler, IPointerExitHandler
		{
				[SerializeField] private Image _backgroundShape;
				[SerializeField] private Image _backgroundPattern;
				[SerializeField] private Image _bgbg;
				/// <summary>
				/// Gap in units between neighbouring grid cells; half of it is inset on each side.
				/// </summary>
				private readonly float _spacing = 2;
				[Space, SerializeField] private Button _button;
				[SerializeField] private TMP_Text _symbolText;
				[SerializeField] private TMP_Text _nameText;
				[SerializeField] private TMP_Text _numberText;
				[SerializeField] private SoftShadow _shadow;
				[SerializeField] private Image _selectionBorder;
				[Space, SerializeField] private Texture2D _inactiveTexture;
				private RectTransform _rectTr;
				/// <summary>
				/// Multiplies the rest sizeDelta; grid cells rest at (-2,-2), so hovering tweens
				/// them to (42,16), past their anchor box.
				/// </summary>
				private readonly Vector2 _hoverSizeMp = new Vector2(-21, -8);
				public Action OnHoverEnter, OnHoverExit;

				private TMP_Text[] TextElements => new[]
				{
						_symbolText,
						_nameText,
						_numberText
				};

				private Color _currentColor;

				public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
				public TraceElement TraceElement { get; private set; }
				public Action OnClicked { get; set; }
				private Color AppliedColor => _button.colors.normalColor;
				private bool _isLarge;
				private Tween _sizeTween;

				public ElementInput Init(TraceElement traceElement, bool drawGrid)
				{
						this.TraceElement = traceElement;
						name = traceElement.Name;

						_button.onClick.AddListener(() => OnClicked?.Invoke());

						SetColor(PeriodicTableSelectionInput.TableColorPalette.Element);

						_symbolText.text = traceElement.Symbol;
						_nameText.text = traceElement.Name;
						_numberText.text = traceElement.Number.ToString();

						if (drawGrid)
						{
								var t = 0.2f;
								// Cells with a group use their period and group. Other cells go to
								// rows below the table: Group -1 gives row NumPeriods + 1.2, and
								// the column is Number minus 54, or minus 86 for other groups.
								var period = traceElement.HasGroup ? traceElement.Period : PeriodicTable.NumPeriods - traceElement.Group + t;
								float group = traceElement.HasGroup ? traceElement.Group : traceElement.Number - (traceElement.Group == -1 ? 54 : 86);
								// Column n spans from (n-1)/NumGroups to n/NumGroups of the
								// parent's width, so group 1 starts at the left edge.
								var x0 = (group - 1f) / PeriodicTable.NumGroups;
								var x1 = (group) / PeriodicTable.NumGroups;
								// The height holds NumPeriods + 2.2 rows so the extra rows fit.
								// Reverse maps the row from top-down to bottom-up anchors, so y0
								// (from period) lies below y1 (from period - 1).
								var y0 = Reverse(period / (PeriodicTable.NumPeriods + 2 + t));
								var y1 = Reverse((period - 1) / (PeriodicTable.NumPeriods + 2 + t));
								RectTr.anchorMin = new Vector2(x0, y0);
								RectTr.anchorMax = new Vector2(x1, y1);
								// With spacing 2 the offsets are (1,1) and (-1,-1), which leaves a
								// 2-unit gap and a sizeDelta of (-2,-2).
								RectTr.offsetMin = Vector2.one * _spacing / 2;
								RectTr.offsetMax = Vector2.one * _spacing / -2;

								float Reverse(float value) => Mathf.Abs(value - 1);
						}

						// Rest size that hover shrinking tweens back to.
						_layoutSize = RectTr.sizeDelta;
						_shadow.enabled = false;
						ShowDetails(false);
						SetInteractive(true);

						return this;
				}

				public void SetTheme(IUiStyle style)
				{
						foreach (var text in TextElements) { text.StyleText(TextType.Regular); }

						_bgbg.color = style.UiDark;
						_selectionBorder.color = style.UiActivePrimary;

						// Rebuilds text and button colours for the current theme.
						UpdateCurrentColor();
				}

				public void SetInteractive(bool interactable)
				{
						_button.interactable = interactable;
						// Inactive cells show a pattern sprite, and active cells show none.
						_backgroundPattern.sprite = interactable ? null : _inactiveTexture.GetSprite();
						UpdateCurrentColor();
				}

				public void SetSelectedVisuals(bool isSelected)
				{
						_selectionBorder.gameObject.SetActive(isSelected);
				}

				public void OnPointerEnter(PointerEventData eventData)
				{
						OnHoverEnter?.Invoke();
						ShowEnlarged(true);
				}

				public void OnPointerExit(PointerEventData eventData)
				{
						OnHoverExit?.Invoke();
						ShowEnlarged(false);
				}

				public void SetLargeVisuals(bool large)
				{
						// This flag decides whether hovering enlarges the cell.
						_isLarge = large;
						_symbolText.fontSize = large ? 12 : 10;
				}

				Vector2 _layoutSize;

				private void ShowEnlarged(bool enlarged)
				{
						// The balance cell never resizes on hover.
						if (TraceElement.Equals(PeriodicTable.Balance))
						{
								return;
						}

						// Only enlarging needs large visuals; shrinking back to the rest size
						// always runs.
						if (enlarged && !_isLarge)
						{
								return;
						}

						// Killing the running tween stops enlarge and shrink from fighting. A
						// killed enlarge tween never fires its OnComplete, so a quick exit leaves
						// the details hidden.
						_sizeTween?.Kill();
						_sizeTween = RectTr.DOSizeDelta(enlarged ? new Vector2(_layoutSize.x * _hoverSizeMp.x, _layoutSize.y * _hoverSizeMp.y) : _layoutSize, enlarged ? 0.1f : 0.25f);
						_shadow.enabled = enlarged;

						if (enlarged)
						{
								// Moving the cell to last sibling draws it over its neighbours
								// while it is enlarged.
								RectTr.SetAsLastSibling();
								_sizeTween.OnComplete(() => ShowDetails(true));
								_bgbg.gameObject.SetActive(true);
						}
						else
						{
								ShowDetails(false);
						}
				}

				private void ShowDetails(bool showDetails)
				{
						_numberText.gameObject.SetActive(showDetails);
						_nameText.gameObject.SetActive(showDetails);
						_bgbg.gameObject.SetActive(showDetails);
				}

				public void SetColor(PeriodicTableSelectionInput.TableColorPalette palette)
				{
						var enabled = _button.interactable;
						_currentColor = TraceElement.Color;

						if (!enabled)
						{
								// Disabled cells show their element colour desaturated by 75%.
								_currentColor = _currentColor.Desaturated(.75f);
						}

						UpdateCurrentColor();
				}

				private void UpdateCurrentColor()
				{
						var style = ApplicationSettings.Theme.UiStyle;
						// Button states come from the current colour: 20% toward grey, 10% toward
						// the active primary (used for two states) and 20% toward the active
						// secondary.
						var tintedPrimary = Color.Lerp(_currentColor, style.UiActivePrimary, .1f);
						_button.SetSelectableColorsCustom(Color.Lerp(_currentColor, Color.grey, .2f),
								tintedPrimary,
								Color.Lerp(_currentColor, style.UiActiveSecondary, .2f),
								tintedPrimary,
								true);

						// Text contrast is taken from the button's normal colour, so this loop
						// must run after the button colours are set above.
						foreach (var tEl in TextElements)
						{
								tEl.color = AppliedColor.GetTintedContrastColor();
						}
				}
		}
}

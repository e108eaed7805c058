/*
 * Shows one prospect as a row with an include toggle, a name and type label, and a per-case table
 * of oil and gas volumes, discovery probability, reservoir values and nearest-infrastructure
 * values. BaseInit wires the toggle and the resources-in-acreage inputs, and it collects the texts
 * and borders that SetTheme styles. Init then binds a ProspectRowData, or switches the row to an
 * error state when the data reports an error. The bound data is shared: toggling the row writes
 * IsIncluded into it, and editing a case's resources-in-acreage input passes the parsed number to
 * it for that case.
 */
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    public class ProspectLinePrefab : MonoBehaviour
    {
        private RectTransform _rectTr;

        /// <summary>
        /// Looks the RectTransform up on first access and caches it.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private FadeableElement _fader;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _errorIcon;
        [SerializeField] private TMP_Text _prospectNameText;
        [SerializeField] private LabeledSymbol _prospectTypeText;
        [SerializeField] private Button _removeButton;
        [SerializeField] private RectTransform _tableOuter;

        [Space]
        [SerializeField, Header("Table fields")] private TMP_Text[] _hcCases;

        [Space]
        [SerializeField] private TMP_Text[] _oilLowValue;
        [SerializeField] private TMP_Text[] _oilBaseValue;
        [SerializeField] private TMP_Text[] _oilHighValue;

        [SerializeField] private TMP_Text[] _gasLowValue;
        [SerializeField] private TMP_Text[] _gasBaseValue;
        [SerializeField] private TMP_Text[] _gasHighValue;

        [Space]
        [SerializeField] private TMP_Text[] _discProbability;
        [SerializeField] private TMP_InputField[] _resInAcreageAppliedFor;


        [Space]
        [SerializeField] private TMP_Text[] _reservoirStratLevel;
        [SerializeField] private TMP_Text[] _reservoirDepth;

        [Space]
        [SerializeField] private TMP_Text[] _nearestInfraName;
        [SerializeField] private TMP_Text[] _nearestInfraKm;

        [SerializeField, Header("Case size containers")] private LayoutElement _hcContainer;
        [SerializeField] private LayoutElement _probResContainer;

        [SerializeField, Header("Stylables")] private Image[] _lightBgs;

        /// <summary>
        /// Filled by BaseInit from the children; SetTheme iterates them, so it needs BaseInit to
        /// have run first.
        /// </summary>
        private TMP_Text[] _text;
        private Image[] _borders;

        /// <summary> Holds the <see cref="ProspectRowData"/> that is bound to the prefab. </summary>
        public ProspectRowData Data { get; private set; }

        public ProspectLinePrefab BaseInit()
        {
            // Excluded rows fade to half alpha instead of disappearing.
            _fader.HiddenAlpha = 0.5f;
            _fader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            // The toggle listener is SetIsIncluded itself, which is why that method updates the
            // toggle without notification.
            _toggle.onValueChanged.AddListener(SetIsIncluded);

            _text = RectTr.GetComponentsInChildren<TMP_Text>();
            // Borders are picked by name: only child images whose object name contains "--" are
            // styled as borders.
            _borders = RectTr.GetComponentsInChildren<Image>().Where(r => r.gameObject.name.Contains("--")).ToArray();

            _errorIcon.rectTransform.SetTooltip(Tooltip.TooltipState.PointToRectTransform(
                "Failed loading prospect. \nPlease contact support", _errorIcon.rectTransform,
                Alignment.Top));

            // setup event listeners for text
            for (var i = 0; i < _resInAcreageAppliedFor.Length; i++)
            {
                // Copies the loop index so each listener keeps its own case; a lambda capturing i
                // directly would see the final value, equal to the array length, in every
                // listener.
                int caseIndex = i;
                _resInAcreageAppliedFor[i].onValueChanged.AddListener(text => OnResInAcreageChanged(caseIndex, text));
            }

            return this;
        }

        public void Init(ProspectRowData data, bool allowEditing)
        {
            // Null data leaves the row unchanged apart from the theme.
            if (data != null)
            {
                _toggle.interactable = !data.HasError;
                _icon.gameObject.SetActive(!data.HasError);
                _errorIcon.gameObject.SetActive(data.HasError);
                _tableOuter.gameObject.SetActive(!data.HasError);

                // On error the row keeps its previous Data (null on a fresh prefab) and shows only
                // the error message and icon. The toggle is made non-interactive, so user clicks
                // cannot reach SetIsIncluded.
                if (data.HasError)
                {
                    _prospectNameText.text = "Failed loading prospect. Please contact support";
                }
                else
                {
                    // Data must be assigned before ApplyData, because SetIsIncluded writes
                    // IsIncluded into it.
                    Data = data;
                    ApplyData(data);
                }
            }

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void ApplyData(ProspectRowData data)
        {
            // Values that fail IsValidValue are shown as "--".
            static string TryGetText(double value)
            {
                return value.IsValidValue() ? value.AutoFormatValue() : "--";
            }

            SetIsIncluded(data.IsIncluded);

            // set height based on size of table
            var numCases = data.NumCases;
            // Heights grow by 18 per case over fixed bases of 50 and 36. For example, three cases
            // give 54, so 104 for the volume block and 90 for the probability block.
            var lineHeight = 18;
            var casesHeights = numCases * lineHeight;
            var hcHeight = 50 + (casesHeights);
            _hcContainer.minHeight = hcHeight;
            _hcContainer.preferredHeight = hcHeight;

            var probResHeight = 36 + (casesHeights);
            _probResContainer.minHeight = probResHeight;
            _probResContainer.preferredHeight = probResHeight;

            _prospectNameText.text = data.Name;
            // The "NotSet" type hides the type label; any other type is shown with its color from
            // ColorManager.
            _prospectTypeText.gameObject.SetActive(data.Type != "NotSet");
            if (_prospectTypeText.gameObject.activeSelf)
            {
                _prospectTypeText.Init(new ColorLabelPair(data.Type, Singleton<ColorManager>.Instance.GetColor("ProspectType", data.Type).ToUnityColor()));
            }

            // Each loop runs over the UI field count, so the data arrays must hold at least that
            // many entries. Rows 0, 1 and 2 of UnriskedOil and UnriskedGas feed the low, base and
            // high fields.
            for (int i = 0; i < _hcCases.Length; i++)
            {
                _hcCases[i].text = GetPrettyHcType(data.HcCases[i]);
            }

            for (int i = 0; i < _oilLowValue.Length; i++)
            {
                _oilLowValue[i].text = TryGetText(data.UnriskedOil[0][i]);
            }
            for (int i = 0; i < _oilBaseValue.Length; i++)
            {
                _oilBaseValue[i].text = TryGetText(data.UnriskedOil[1][i]);
            }
            for (int i = 0; i < _oilHighValue.Length; i++)
            {
                _oilHighValue[i].text = TryGetText(data.UnriskedOil[2][i]);
            }

            for (int i = 0; i < _gasLowValue.Length; i++)
            {
                _gasLowValue[i].text = TryGetText(data.UnriskedGas[0][i]);
            }
            for (int i = 0; i < _gasBaseValue.Length; i++)
            {
                _gasBaseValue[i].text = TryGetText(data.UnriskedGas[1][i]);
            }
            for (int i = 0; i < _gasHighValue.Length; i++)
            {
                _gasHighValue[i].text = TryGetText(data.UnriskedGas[2][i]);
            }

            for (int i = 0; i < _discProbability.Length; i++)
            {
                _discProbability[i].text = TryGetText(data.DiscProbability[i]);
            }

            for (int i = 0; i < _resInAcreageAppliedFor.Length; i++)
            {
                // Every case input is reset to "100" without notification, so the reset does not
                // call ApplyResourcesInAcreage and the data keeps its own values.
                _resInAcreageAppliedFor[i].SetTextWithoutNotify("100");
            }

            for (int i = 0; i < _reservoirStratLevel.Length; i++)
            {
                _reservoirStratLevel[i].text = data.ReservoirStratLevel[i];
            }

            for (int i = 0; i < _reservoirDepth.Length; i++)
            {
                _reservoirDepth[i].text = TryGetText(data.ReservoirDepth[i]);
            }

            for (int i = 0; i < _nearestInfraName.Length; i++)
            {
                _nearestInfraName[i].text = data.NearestName[i];
            }

            for (int i = 0; i < _nearestInfraKm.Length; i++)
            {
                _nearestInfraKm[i].text = TryGetText(data.NearestKm[i]);
            }
        }


        public void SetTheme(IUiStyle style)
        {
            _icon.StyleIcon(style);
            _errorIcon.color = style.UiYellow;
            foreach (var resInAcreageInput in _resInAcreageAppliedFor)
            {
                resInAcreageInput.StyleInputField(style);
            }

            // Light backgrounds
            foreach (var lightBg in _lightBgs)
            {
                lightBg.color = style.UiLight;
            }

            // Null texts are skipped; every other text gets the style with its size kept and a
            // normal font style.
            foreach (var text in _text)
            {
                if (text == null)
                {
                    continue;
                }

                text.StyleTextKeepSize();
                text.fontStyle = FontStyles.Normal;

                // Plain texts become raycast targets, stay on one line, end with an ellipsis when
                // too long and get a HiddenTextViewer; rich texts keep their wrapping.
                if (!text.richText)
                {
                    text.raycastTarget = true;
                    text.enableWordWrapping = false;
                    text.overflowMode = TextOverflowModes.Ellipsis;
                    text.EnsureComponent<HiddenTextViewer>();
                }
            }

            ComponentStyling.StyleBorders(_borders, style, style.UiDark);
        }

        private void SetIsIncluded(bool isIncluded)
        {
            // Uses the no-notification setter, so updating the toggle here does not call back into
            // this method.
            _toggle.SetIsOnWithoutNotify(isIncluded);
            _fader.SetVisible(isIncluded);
            // Requires bound Data, since the include state is written through to the shared row
            // data.
            Data.IsIncluded = isIncluded;
        }

        /// <summary>
        /// "OilAndGas" and "Oil&amp;Gas" both display as "Oil&amp;Gas"; any other value, null
        /// included, shows "N/A".
        /// </summary>
        private static string GetPrettyHcType(string hcType)
        {
            switch (hcType)
            {
                case "Oil":
                    return "Oil";
                case "Gas":
                    return "Gas";
                case "Oil&Gas":
                    return "Oil&Gas";
                case "OilAndGas":
                    return "Oil&Gas";
                default:
                    return "N/A";
            }
        }

        // event handling for resources in acreage input
        
        private void OnResInAcreageChanged(int caseIndex, string text)
        {
            // Parses with the current culture, unlike the participant shares; unparseable text,
            // such as an empty field, is ignored and the data keeps its last value.
            if (float.TryParse(text, out var value))
            {
                Data.ApplyResourcesInAcreage(caseIndex, value);
            }
        }
    }
}

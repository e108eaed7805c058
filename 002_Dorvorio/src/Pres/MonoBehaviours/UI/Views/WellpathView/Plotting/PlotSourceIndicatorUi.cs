/*
 * Displays one PlotSource as its periodic-type icon and name, the source file name, and its log
 * type when it has one. The LayoutType field chooses between a VerticalLayoutGroup with a
 * preferred height of 50 and a flex layout with content fitters at a height of 25. SetSource
 * applies the current LayoutType again each time, so the field can be set before or after the
 * source.
 */
using Dorvorio.Models.WellLogs;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class PlotSourceIndicatorUi : MonoBehaviour
    {
        public LayoutType LayoutType = LayoutType.VerticalFitted;

        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        [SerializeField] private VerticalLayoutGroup _verticalLayout;
        [SerializeField] private FlexVerticalLayout _flexLayout;

        [Space, SerializeField] private PeriodicTypeIcon _periodicTypeIcon;
        [SerializeField] private TMP_Text _periodicTypeLabel;

        [SerializeField] private RectTransform _secondRow;
        [SerializeField] private TMP_Text _logTypeText;
        [SerializeField] private Image _logTypeTextBorder;
        [SerializeField] private TMP_Text _fileNameLabel;

        [Space, SerializeField] private ContentSizeFitter[] _flexFitters;


        public void SetSource(PlotSource source)
        {
            _periodicTypeLabel.text = source.ItemType.Name();
            _fileNameLabel.text = source.FileData.FileName;

            bool hasIcon = _periodicTypeIcon.SetIcon(source.ItemType);
            _periodicTypeIcon.gameObject.SetActive(hasIcon);
            // A left margin of 20 keeps the label clear of the icon when one is shown, and 0 when
            // it isn't; the right margin is always 2.
            _periodicTypeLabel.margin = new Vector4(hasIcon ? 20 : 0, 0, 2, 0);

            // The log type text is hidden for LogType.None, and its text is then left as it was.
            bool showLogType = source.FileData.Type != Dorvorio.Models.WellLogs.LogType.None;
            _logTypeText.gameObject.SetActive(showLogType);
            if (showLogType) _logTypeText.text = source.FileData.Type.Name();

            SetLayoutType(LayoutType);
            LayoutRebuilder.MarkLayoutForRebuild(RectTr);
        }

        public void SetTheme(IUiStyle style)
        {
            _periodicTypeIcon.SetTheme(style);

            _logTypeTextBorder.color = style.IconColor;

            new[] {_periodicTypeLabel, _logTypeText, _fileNameLabel}.StyleText();
        }

        public void SetLayoutType(LayoutType layoutType)
        {
            LayoutType = layoutType;
            // For the enum member with value 0 the type is only recorded, and the layout
            // components, fitters and height are left untouched.
            if (layoutType == 0) return;
            bool flex = layoutType == LayoutType.Flex;

            // Exactly one of the two layout systems is enabled, and the content fitters follow the
            // flex one.
            foreach (var fit in _flexFitters) fit.enabled = flex;
            if (_verticalLayout) _verticalLayout.enabled = !flex;
            if (_flexLayout) _flexLayout.enabled = flex;

            // The preferred height goes on a LayoutElement taken from EnsureComponent, so it takes
            // part in the parent's layout.
            var rt = RectTr.EnsureComponent<LayoutElement>();

            if (flex)
            {
                _flexLayout.SetChildrenAuto();
                rt.preferredHeight = 25;
            }
            else
            {
                rt.preferredHeight = 50;
            }

            LayoutRebuilder.MarkLayoutForRebuild(RectTr);
        }
    }
}

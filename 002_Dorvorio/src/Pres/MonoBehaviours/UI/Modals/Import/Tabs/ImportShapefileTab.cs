/*
 * Holds serialized references to the file import tab controls: the file button and validity
 * indicator, file statistics texts, coordinate system details, and UTM datum and zone inputs with
 * their toggle and fader. The fields are protected, so derived classes can use them directly; this
 * class declares no methods.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.ShapeImport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.Tabs
{
    public class ImportShapefileTab : MonoBehaviour
    {
        [SerializeField]
        protected CanvasGroup _importContentInputGroup;
        [SerializeField]
        protected Button _importFileButton;
        [SerializeField]
        protected Image _fileValidIndicator;
        [SerializeField]
        protected TMP_Text _filePathText;
        [SerializeField]
        protected TMP_Text _numberOfEntriesText;
        [SerializeField]
        protected TMP_Text _geometryTypeText;
        [SerializeField]
        protected TMP_Text _coordinateSystemWktText;
        [SerializeField]
        protected TMP_Text _isUtmCoordinatesText;
        [SerializeField]
        protected RectTransform _coordinateIndicator;
        [SerializeField]
        protected RectTransform _utmInputContent;
        [SerializeField]
        protected LabeledElement _datumInput;
        [SerializeField]
        protected LabeledElement _utmZoneInput;
        [SerializeField]
        protected TextMeshProUGUI _latLongSummaryText;
        /// <summary>
        /// This toggle sits beside the datum and zone inputs and their fader.
        /// </summary>
        [SerializeField]
        protected Toggle _applyUtmInputToggle;
        [SerializeField]
        protected FadeableElement _utmInputFader;
    }
}

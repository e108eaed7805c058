/*
 * Shows one row of an import table for a FeatureImportModel: a scaled outline of its geometry, an
 * editable name, an include toggle with a dimming cover, an error panel and upload status icons.
 * Init clears the row, builds normalized polygons, then binds the model through SubscribeModel,
 * which detaches the old model's change handlers, attaches new ones and applies the current
 * values. The model's Loader value is bound in turn through SubscribeLoader, so the loading,
 * success and failure indicators follow whichever loader is current. Changes from the view reach
 * the model only through name edits and the include toggle.
 */
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using PrimitiveUI;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class FeaturePreviewUi : TableViewRow<FeatureImportModel>
    {
        /// <summary>
        /// Reads _featureModel directly, so it is only usable after Init has bound a model.
        /// </summary>
        public System.Guid ObjectId => _featureModel.Feature.GetContentId();

        [SerializeField] private Toggle _includeToggle;
        [SerializeField] private PrimitiveCanvas _geoPreviewCanvas;
        [SerializeField] private RectTransform _geoPreviewContainer;
        [SerializeField] private TMP_InputField _nameInput;

        [SerializeField, Space(10)] private Image _excludeCover;
        [SerializeField] private FadeableElement _excludeCoverFader;

        [SerializeField, Space(10)] private RectTransform _errorContainer;
        [SerializeField] private Image _warningIcon, _profileWarningIcon;
        [SerializeField] private TMP_Text _errorHeader, _errorText;

        [SerializeField, Space(10)] private Image _underline;


        [SerializeField, Header("Uploading")] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private Image _successUploadIcon, _failedUploadIcon;
        [SerializeField] private TMP_Text _skippedText, _summaryText;

        /// <summary>
        /// Built in Init and drawn by SetTheme, and left null when the feature is invalid or has no
        /// geometry.
        /// </summary>
        private NormalizedGeometry[] _geometryPreview;
        private bool _isGeometryIncluded;


        private FeatureImportModel _featureModel;
        private FeatureImportLoader _subscribedImportLoader;

        /// <summary>
        /// Cached so RefreshPreviewState can reapply the same state after the include value
        /// changes.
        /// </summary>
        private PreviewState _previewState;

        [UsedImplicitly]
        private void Awake()
        {
            // The exclude cover fades to at most half opacity, so an excluded row stays readable
            // underneath.
            _excludeCoverFader.VisibleAlpha = .5f;
            // Name edits go to the model through SetName. The toggle goes through SyncInclude into
            // the model, whose change handler then calls SetIncludedVisuals.
            _nameInput.onEndEdit.AddListener(SetName);
            _includeToggle.onValueChanged.AddListener(SyncInclude);
        }

        public override void InitBase()
        {
            _failedUploadIcon.rectTransform.SetTooltip(TooltipState.PointToRectTransform("Upload failed", _failedUploadIcon.rectTransform));
        }


        public override void Init(FeatureImportModel data)
        {
            LatLonPolygon[] GetPolygons()
            {
                // The point count is reduced before conversion, so the preview draws fewer
                // vertices than the source geometry.
                return LatLonPolygon.FromGeometry(PointReduction.PointReduced(data.Feature.Geometry));
            }

            // Clear detaches any previous model first, so a reused row stops reacting to the
            // former model's events.
            Clear();

            _isGeometryIncluded = data.ContainsGeometry;
            // Reset so a row reused for an invalid feature does not draw the previous feature's
            // outline.
            _geometryPreview = null;

            if (data.Feature is not null && data.Feature.Properties.TryGetValue("Name", out _))
            {
                _geoPreviewContainer.gameObject.SetActive(_isGeometryIncluded);
            }

            if (data.IsValid && data.ContainsGeometry)
            {
                var polygons = GetPolygons();

                // All parts share one combined bounding box, so a multi-part feature keeps the
                // parts' relative positions and scale in the preview.
                Rect boundingbox = polygons.Select(p => p.GetBoundingBox()).Combine();

                _geometryPreview = polygons.Select(p => new NormalizedGeometry(p.Vertices, boundingbox, p.Holes)).ToArray();

                var aspectRatioFitter = _geoPreviewCanvas.EnsureComponent<AspectRatioFitter>();
                aspectRatioFitter.aspectRatio = _geometryPreview.First().AspectRatio;
                // The fitter follows the first polygon's ratio. Example: a ratio of 2 (wider than
                // tall) lets width drive height, and 0.5 lets height drive width, so the preview
                // fits its box either way.
                aspectRatioFitter.aspectMode = aspectRatioFitter.aspectRatio > 1 ? AspectRatioFitter.AspectMode.WidthControlsHeight : AspectRatioFitter.AspectMode.HeightControlsWidth;
            }


            // Binding comes after _geometryPreview is built, so the SetTheme call below has an
            // outline to draw.
            SubscribeModel(data);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void SubscribeModel(FeatureImportModel model)
        {
            // Detaching from the previous model before attaching the new one stops a rebound row
            // from handling events of two models.
            if (_featureModel != null)
            {
                _featureModel.Name.OnChanged -= SetName;
                _featureModel.Include.OnChanged -= SetIncludedVisuals;
                _featureModel.PreviewState.OnChanged -= SetPreviewState;
                _featureModel.Error.OnChanged -= SetError;
                _featureModel.Loader.OnChanged -= SubscribeLoader;
                _featureModel.ProfileNameExist.OnChanged -= SetWarningIndicator;
                _featureModel.FeatureLoaded.OnChanged -= SetSuccessfulUploadIndicator;
            }

            if (model is not null)
            {
                model.Name.OnChanged += SetName;
                model.Include.OnChanged += SetIncludedVisuals;
                model.PreviewState.OnChanged += SetPreviewState;
                model.Error.OnChanged += SetError;
                model.Loader.OnChanged += SubscribeLoader;
                model.ProfileNameExist.OnChanged += SetWarningIndicator;
                model.FeatureLoaded.OnChanged += SetSuccessfulUploadIndicator;
            }

            // Assigned before the calls below because they read _featureModel: SetName returns
            // early on null, and SetPreviewState reads Include.
            _featureModel = model;

            // Applies the model's current values to the view right away instead of waiting for a
            // change.
            SetName(model?.Name);
            SetIncludedVisuals();
            SetPreviewState(model?.PreviewState ?? PreviewState.None);
            SetError(model?.Error);

            // With a null model this passes a null loader, which clears all three upload
            // indicators.
            SubscribeLoader(model?.Loader.Value);
        }

        public void SubscribeLoader(FeatureImportLoader importLoader)
        {
            // Follows the same detach, attach, assign and apply order as SubscribeModel, for the
            // loader's three flags.
            if (_subscribedImportLoader != null)
            {
                _subscribedImportLoader.IsLoading.OnChanged -= SetLoadingIndicator;
                _subscribedImportLoader.FinishedSuccessfully.OnChanged -= SetSuccessfulUploadIndicator;
                _subscribedImportLoader.Failed.OnChanged -= SetFailedUploadIndicator;
            }

            if (importLoader != null)
            {
                importLoader.IsLoading.OnChanged += SetLoadingIndicator;
                importLoader.FinishedSuccessfully.OnChanged += SetSuccessfulUploadIndicator;
                importLoader.Failed.OnChanged += SetFailedUploadIndicator;
            }

            _subscribedImportLoader = importLoader;

            SetLoadingIndicator(importLoader?.IsLoading ?? false);
            SetSuccessfulUploadIndicator(importLoader?.FinishedSuccessfully ?? false);
            SetFailedUploadIndicator(importLoader?.Failed ?? false);
        }

        public override void SetTheme(IUiStyle style)
        {
            _excludeCover.color = style.UiMedium;

            _nameInput.textComponent.StyleText(TextType.Regular);

            // The placeholder child is found by its object name, so a child with a different name
            // is not styled here.
            foreach (Transform child in _nameInput.transform)
            {
                if (child.name == "Placeholder")
                {
                    child.GetComponent<TMP_Text>().StyleText(TextType.Regular);
                }
            }

            _nameInput.StyleUnderlinedInputField(style);

            // Drawing happens only here, so both Init and a theme change redraw the outline in the
            // current colors.
            DrawGeometryPreview(style);

            _underline.color = style.IconColor.Alpha(.5f);

            _warningIcon.color = style.IconColor;

            _errorHeader.StyleText(TextType.Regular);
            _errorHeader.color = style.UiYellow;

            _errorText.StyleText(TextType.Header1);

            _loadingBar.StyleProgressBarSubtile(style);

            _successUploadIcon.color = style.IconColor;
            _failedUploadIcon.color = style.IconColor;
            
            _skippedText.StyleText(TextType.Regular);
            _skippedText.SetAlpha(.75f);
        }

        private void DrawGeometryPreview(IUiStyle style)
        {
            // Rows without geometry return before the canvas is cleared.
            if (!_isGeometryIncluded) return;

            // Outer outlines take a colour halfway between the icon and medium UI colours, 1 unit
            // wide. Holes lean 0.8 toward the medium colour at 0.5 width, so they look fainter.
            var vertexStyle = new StrokeStyle(Color.Lerp(style.IconColor, style.UiMedium, .5f), 1f, StrokeScaleMode.Absolute);

            _geoPreviewCanvas.Clear();

            // A null preview (an invalid feature) draws nothing after the clear.
            foreach (var polygon in _geometryPreview ?? System.Array.Empty<NormalizedGeometry>())
            {
                _geoPreviewCanvas.DrawPolygon(polygon.Points, vertexStyle);

                var holeVertexStyle = new StrokeStyle(Color.Lerp(style.IconColor, style.UiMedium, .8f), .5f, StrokeScaleMode.Absolute);

                foreach (var hole in polygon.Holes)
                {
                    _geoPreviewCanvas.DrawPolygon(hole, holeVertexStyle);
                }
            }


            _geoPreviewCanvas.rectTransform.ResetOffset();
        }

        private void SetError(string error)
        {
            _errorText.text = error;

            // The error panel shows only for text with visible characters, so null, empty or
            // whitespace-only text hides it.
            _errorContainer.gameObject.SetActive(!error.IsNullOrWhitespace());
        }

        public void RefreshPreviewState()
        {
            SetPreviewState(_previewState);
        }

        public void SetPreviewState(PreviewState state)
        {
            _previewState = state;

            _includeToggle.gameObject.SetActive(state == PreviewState.Editable);

            bool includeToggleIsPresent = state == PreviewState.Editable;
            var includeModelValue = _featureModel?.Include.Value ?? false;
            // The name is editable only when the row counts as included, the model's Include is
            // true and the state is Editable. With no model, includeModelValue is false, so
            // nothing is editable even though IncludeFeature is true.
            var editable = IncludeFeature & includeModelValue & includeToggleIsPresent;

            // Relies on enum order: every state from TextOnly upward shows the name field, even
            // when it is read-only.
            _nameInput.gameObject.SetActive(state >= PreviewState.TextOnly);
            _nameInput.interactable = editable;

            _underline.gameObject.SetActive(editable);
        }

        /// <summary>
        /// A row with no bound model counts as included.
        /// </summary>
        public bool IncludeFeature => _featureModel == null || _featureModel.Include.Value;

        private void SetIncludedVisuals()
        {
            SetIncludedVisuals(IncludeFeature);
        }

        private void SetIncludedVisuals(bool include)
        {
            // An invalid feature is always shown as excluded, whatever the model's include flag
            // says.
            if (_featureModel is not null && !_featureModel.IsValid) include = false;

            _excludeCoverFader.SetVisible(!include);
            RefreshPreviewState();
            // Setting isOn raises onValueChanged when the value differs, so SyncInclude writes it
            // back into the model. For an invalid feature that stores false.
            _includeToggle.isOn = include;

            _skippedText.gameObject.SetActive(!include);

            RefreshInputFieldOffsetRight();
        }

        private void SyncInclude(bool include)
        {
            _featureModel?.Include.Set(include);
        }

        // Profile upload


        private void SetLoadingIndicator(bool isLoading)
        {
            _loadingBar.gameObject.SetActive(isLoading);
        }

        public void SetSuccessfulUploadIndicator(bool success)
        {
            _successUploadIcon.gameObject.SetActive(success);

            RefreshInputFieldOffsetRight();
        }

        public void SetFailedUploadIndicator(bool failed)
        {
            _failedUploadIcon.gameObject.SetActive(failed);

            RefreshInputFieldOffsetRight();
        }

        private void SetWarningIndicator(bool newNameExist)
        {
            //Two state check
            if (_featureModel.IsProfileNameEmpty) { _profileWarningIcon.rectTransform.SetTooltip(TooltipState.PointToRectTransform("Profile name cannot be empty", _profileWarningIcon.rectTransform)); }
            else { _profileWarningIcon.rectTransform.SetTooltip(TooltipState.PointToRectTransform("This profile name is already taken. Please try another name", _profileWarningIcon.rectTransform)); }

            if (_featureModel.IsProfileNameEmpty | newNameExist) { _profileWarningIcon.gameObject.SetActive(true); }
            else { _profileWarningIcon.gameObject.SetActive(false); }
        }

        private void RefreshInputFieldOffsetRight()
        {
        }

        /// <summary>
        /// Called both by the model's Name change and by the input's end-edit. Text is not
        /// overwritten while the field has focus, and the model is written only when the value
        /// differs, which stops the view and model from updating each other in a loop.
        /// </summary>
        private void SetName(string newName)
        {
            if (_featureModel == null) return;

            if (!_nameInput.IsSelected() && _nameInput.text != newName)
            {
                _nameInput.text = newName;
            }

            if (_featureModel.Name.Value != newName)
            {
                _featureModel.Name.Value = newName;
            }
        }

        public void Clear()
        {
            // Reset before SubscribeModel(null), which then applies None and clears all
            // indicators.
            _previewState = PreviewState.None;
            SubscribeModel(null);

            _nameInput.text = string.Empty;
        }

        /// <summary>
        /// Recomputes the success and warning icons from the bound model each time the row is
        /// enabled.
        /// </summary>
        private void OnEnable()
        {
            if (_featureModel is null) return;
            if (_featureModel.FeatureLoaded) SetSuccessfulUploadIndicator(_featureModel.FeatureLoaded.Value);

            SetWarningIndicator(_featureModel.ProfileNameExist.Value);
        }
    }
}

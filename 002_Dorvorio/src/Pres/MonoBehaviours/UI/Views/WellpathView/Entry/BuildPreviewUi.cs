/*
 * Shows a clickable preview of one saved well-view build: an optional name, an optional audit
 * line, and one pooled WellPreviewUi row per wellbore, each with counts of its log graphs, scatter
 * plots and pie charts. BaseInit must run before SetPreview, because it stores the pool that
 * SetPreview takes rows from and ClearWellPreviews returns them to. The build button calls
 * OnBuild. SetPreview ends by applying the current theme, so rows created for the new preview are
 * styled together with the labels and button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Entry {
    public class BuildPreviewUi : MonoBehaviour {
        [SerializeField]
        private Button _buildButton;
        
        [Space]
        [SerializeField]
        private TMP_Text _buildNameLabel;
        [SerializeField]
        private RectTransform _wellsLayout;
        [SerializeField]
        private TMP_Text _auditText;
        
        [SerializeField]
        private RectTransform _poolContainer;

        [Header("Prefabs")]
        [SerializeField]
        private WellPreviewUi _wellPreviewPrefab;
        [SerializeField]
        private PlotTypeIcon _plotTypeIconPrefab;

        private Pool<WellPreviewUi> _wellPreviewPool;

        private RectTransform _rectTr;
        private readonly List<WellPreviewUi> _activeWellPreviews = new List<WellPreviewUi>();
        /// <summary>
        /// Set by BaseInit so that repeated calls neither replace the pool nor attach a second
        /// click listener.
        /// </summary>
        private bool _baseInited;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        public Action OnBuild;

        public BuildPreviewUi BaseInit(Pool<WellPreviewUi> wellPreviewPool) {
            if (_baseInited) {
                return this;
            }

            _baseInited = true;

            _wellPreviewPool = wellPreviewPool;

            _buildButton.onClick.AddListener(() => {
                OnBuild?.Invoke();
            });

            return this;
        }

        /// <summary>
        /// Rows from the previous preview go back to the pool first, so calling this again replaces
        /// the list rather than adding to it.
        /// </summary>
        public void SetPreview(WellViewBuildModel wellView) {
            ClearWellPreviews();

            _buildNameLabel.gameObject.SetActive(!wellView.BuildName.IsNullOrWhitespace());
            _buildNameLabel.text = wellView.BuildName;

            var audit = wellView.Audit;
            // The audit line is shown only when there is a non-blank creator or a valid update
            // date. If only the date is valid, the joined text " date" is trimmed to just the
            // date. If only a creator is present, the trailing space is trimmed as well.
            bool showAudit = audit != null && (!audit.CreatedBy.IsNullOrWhitespace() || audit.DateUpdated.IsValid());
            _auditText.gameObject.SetActive(showAudit);
            if (showAudit) {
                string createdBy = audit.CreatedBy?.Trim() ?? string.Empty;
                string dateUpdated = audit.DateUpdated.IsValid() ? audit.DateUpdated.FormatDate() : string.Empty;
                string auditText = (createdBy + " " + dateUpdated).Trim();
                _auditText.text = auditText;
            }

            // Each wellbore gets one row. The three counts include only the log items whose
            // WellboreId equals that wellbore's ContentId, so items belonging to other wellbores
            // are ignored.
            foreach (var wellId in wellView.WellBuild.WellboreIdentifiers) {
                int graphs = wellView.WellBuild.Logs.LogGraphs.Count(p => p.WellboreId.Equals(wellId.ContentId));
                int scatterPlots = wellView.WellBuild.Logs.ScatterPlots.Count(p => p.WellboreId.Equals(wellId.ContentId));
                int pieCharts = wellView.WellBuild.Logs.PieCharts.Count(p => p.WellboreId.Equals(wellId.ContentId));
                var wellPreview = _wellPreviewPool.Get();
                _activeWellPreviews.Add(wellPreview);
                wellPreview.transform.SetParent(_wellsLayout);
                // Adding each row as the last sibling keeps the rows in the same order as
                // WellboreIdentifiers.
                wellPreview.transform.SetAsLastSibling();
                wellPreview.Init(wellId.NameRef, graphs, scatterPlots, pieCharts);
                wellPreview.gameObject.SetActive(true);
            }
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// The button's selectable colors are applied to the name label, the audit text and every
        /// graphic of the currently active rows. This means calling it before the rows exist leaves
        /// those rows out.
        /// </summary>
        public void SetTheme(IUiStyle style) {
            _buildButton.SetSelectableColors(SelectableStyle.ListItem, GetStyledGraphics().ToArray());
            
            _buildNameLabel.StyleText(TextType.Regular);
            _auditText.StyleText(TextType.Regular);
            _auditText.SetAlpha(0.75f);
            
            foreach (var wellPreview in _activeWellPreviews) {
                wellPreview.SetTheme(style);
            }
        }

        public void ClearWellPreviews() {
            _activeWellPreviews.ReturnToPoolAndClear(_wellPreviewPool);
        }

        /// <summary>
        /// The graphics are yielded lazily, so the set reflects _activeWellPreviews at the time it
        /// is enumerated.
        /// </summary>
        private IEnumerable<Graphic> GetStyledGraphics() {
            yield return _buildNameLabel;
            yield return _auditText;
            
            foreach (var wellPreview in _activeWellPreviews) {
                foreach (Graphic wellPreviewGraphic in wellPreview.GetGraphics()) {
                    yield return wellPreviewGraphic;
                }
            }
        }
    }
}

/*
 * Lets the user pick a log file, parses it through LogFileImport, and shows a text summary plus an
 * expandable table preview of the log's values. Init wires the expand button and the file button.
 * After a file is chosen, FileImport hides the old result, writes the summary, and fills and shows
 * the preview only for a valid import. SetLogTable turns each log curve into a column of formatted
 * strings. It then builds the table twice: first with automatic widths so the renderer can measure
 * them, then again with the measured widths plus padding. SetPreviewExpanded animates the arrow
 * icon and panel height together with the table fader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using SLS.Widgets.Table;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    using UI.Components;

    public class LogImportModal : ModalBase
    {
        [Header("Preview"), SerializeField]
        private RectTransform _previewRectTr;

        [SerializeField] private TMP_Text _previewLogType;
        [SerializeField] private Image _previewLogTypeBorder;
        [SerializeField] private TMP_Text _previewFilePath;
        
        [SerializeField] private UnityEngine.UI.Button _expandPreviewButton;
        [SerializeField] private Image _expandPreviewButtonIcon;
        
        [SerializeField] private Table _previewLogTable;
        [SerializeField] private FadeableElement _previewLogTableFader;
        
        [Header("Import file"), SerializeField]
        private RectTransform _importContent;

        [SerializeField] private UnityEngine.UI.Button _importTabButton;
        [Space(5), SerializeField] private UnityEngine.UI.Button _importFileButton;
        [SerializeField] private Image _importSuccessIcon;
        [SerializeField] private TMP_Text _importPathText;
        [SerializeField] private TMP_Text _importSummary;

        public override string ModalHeader => "Log Import";
        public override Vector2 ModalSize { get; } = new Vector2(560, 440);

        public override void Init()
        {
            _expandPreviewButton.onClick.AddListener(TogglePreviewExpanded);
            MakeDefaults.Set();

            _importFileButton.onClick.AddListener(FileImport);
        }

        public override void SetTheme(IUiStyle style)
        {
            #region Preview

            _previewRectTr.GetComponent<Image>().color = style.UiDark;
            _previewLogType.StyleTextKeepSize();
            _previewFilePath.StyleTextKeepSize();
            _previewLogTypeBorder.color = style.IconColor;
            _expandPreviewButton.SetSelectableColors(SelectableStyle.Icon);

            // The null-conditional calls let theming run even when no preview table is assigned.
            _previewLogTable?.StyleTable(style);
            _previewLogTable?.DirtyNow();

            #endregion

            #region Import file

            _importFileButton.StyleSelectable(style);
            _importSuccessIcon.color = style.IconColor;
            _importPathText.StyleTextKeepSize();

            #endregion
        }

        private void FileImport()
        {
            PlatformSpecificCodeSwitcher.ImportDataFile((canceled, path) =>
            {
                // A cancelled picker changes nothing, so any earlier import result stays on
                // screen.
                if (!canceled)
                {
                    Clear();
                    LogFileImport fileImport = new LogFileImport(path);

                    _importPathText.gameObject.SetActive(true);
                    _importPathText.text = path;
                    // The null-conditionals keep an invalid import displayable: Type and "Valid:
                    // False" still appear, and Wellbore and Units are left blank. Units shows only
                    // the value of the first units entry.
                    _importSummary.text =
                        $"Wellbore: {fileImport.LogModel?.WellboreName}\n" +
                        $"Type: {fileImport.LogType}\n" +
                        $"Valid: {fileImport.IsValid}\n" +
                        $"Units: {fileImport.LogModel?.Log?.Units?.FirstOrDefault().Value}";

                    // Clear has already hidden the preview, so a file that fails validation leaves
                    // it hidden.
                    if (fileImport.IsValid)
                    {
                        SetLogTable(fileImport.LogModel.Log);
                        _previewRectTr.gameObject.SetActive(true);
                        _previewLogType.text = fileImport.LogType.Name();
                        _previewFilePath.text = System.IO.Path.GetFileName(path);
                    }
                }
            });
        }

        private void SetLogTable(ILog log)
        {
            // There is one string array per curve. The row count comes from the first curve, so
            // Values must not be empty and each curve needs at least that many samples. For
            // example, three curves of 100 samples give columns[3][100].
            string[][] columns = new string[log.Values.Count][];

            var length = log.Values.First().Value.Length;

            var j = 0;
            foreach (var v in log.Values)
            {
                columns[j] = new string[length];
                for (int i = 0; i < length; i++)
                {
                    columns[j][i] = v.Value[i].AutoFormatValue();
                }

                ++j;
            }

            // The headers are the curve keys, taken in the same enumeration order as the columns
            // built above, so each header lines up with its data.
            SetLogTable(log.Values.Keys.ToArray(), columns);
        }

        private void SetLogTable(string[] headers, string[][] columns)
        {
            _previewLogTable.ResetTable();
            var columnWidths = new List<float>();
            var padding = 20f;

            // Must regenerate table headers because width is only set on table init
            var columnCount = headers.Length;
            // The row count is read from the first column, so columns must hold at least one
            // column.
            var rowCount = columns[0].Length;
            // Pass 0 builds the table with automatic widths and measures them. Pass 1 rebuilds it
            // using those measurements.
            for (int x = 0; x < 2; x++)
            {
                //Clear the tables
                _previewLogTable.ResetTable();

                //Add blank schemas according to the number of columns passed
                for (int i = 0; i < columnCount; i++)
                {
                    // A width of -1 leaves sizing to the table on the first pass. On the second
                    // pass a measured width of 60 becomes 80 once the 20-unit padding is added.
                    var col = _previewLogTable.AddTextColumn(headers[i],
                        columnWidth: x == 0 ? -1 : columnWidths[i] + padding);
                    col.horAlignment = Column.HorAlignment.LEFT;
                }

                //Standard init call required after schemas are initialized
                //Build the headers
                _previewLogTable.Initialize();

                //Populate relevant data for each row
                for (int i = 0; i < rowCount; i++)
                {
                    // Each row is keyed by its zero-based index as a string.
                    var nextDatum = Datum.Body($"{i}");
                    for (int j = 0; j < columnCount; j++)
                    {
                        // This transposes the column-major input into one row at a time: element j
                        // of row i is columns[j][i].
                        nextDatum.elements.Add(columns[j][i]);
                    }

                    _previewLogTable.data.Add(nextDatum);
                }

                if (x == 0) //Do this one time, then initialize/ set widths again in the next iteration
                {
                    //Must call to initialize the table renderer
                    _previewLogTable.StartRenderEngine();

                    //Get the column widths here
                    foreach (var col in _previewLogTable._columns)
                    {
                        // A column with no measured width records -1, which the second pass turns
                        // into 19 (-1 + 20).
                        if (col.rawWidth.HasValue)
                        {
                            columnWidths.Add(col.rawWidth.Value);
                        }
                        else
                        {
                            columnWidths.Add(-1);
                        }
                    }
                }
                else
                {
                    // The second pass adds nothing further, so the loop ends after rebuilding with
                    // the final widths.
                    break; //Break out of the loop after the width has been reset again
                }
            }

            foreach (var headerCell in _previewLogTable.headerRow.cells)
            {
                // The first grandchild of each header cell is treated as its sort icon. It gets a
                // centred pivot and keeps its aspect ratio.
                var sortIcon = headerCell.rt.transform.GetChild(0).GetChild(0).GetComponent<Image>();
                sortIcon.preserveAspect = true;
                sortIcon.rectTransform.pivot = Vector2.one * 0.5f;
            }

            // for some reason the images in headerRow don't reset to clear when the table is regenerated
            foreach (var image in GetComponentsInChildren<Image>())
            {
                // Only images whose colour is exactly red are changed to clear. Every other child
                // image keeps its colour.
                if (image.color == Color.red)
                {
                    image.color = Color.clear;
                }
            }

            // The scrollbars are styled from the current application theme, not from a style
            // passed in.
            _previewLogTable.StyleTableScrollRectHandles(ApplicationSettings.Theme.UiStyle);
        }

        private void TogglePreviewExpanded()
        {
            // The fader's current visibility is the only state used, so each click flips between
            // expanded and collapsed.
            SetPreviewExpanded(!_previewLogTableFader.IsVisible);
        }

        private void SetPreviewExpanded(bool expanded, bool tween = true)
        {
            // A zero duration makes both animations jump straight to their end values.
            var duration = tween ? 0.2f : 0;

            // When expanded, the arrow sits at 0 degrees and the panel is 280 units high. When
            // collapsed, the arrow turns 180 degrees and the panel shrinks to 20.
            _expandPreviewButtonIcon.rectTransform.DOLocalRotate(Vector3.forward * (expanded ? 0 : 180), duration);
            _previewRectTr.DOSizeDelta(Vector2.up * (expanded ? 280 : 20), duration);
            _previewLogTableFader.SetVisible(expanded);
        }

        private void Clear()
        {
            // This runs before each new import, so a previous file's path and preview never stay
            // visible next to the new summary.
            _importPathText.gameObject.SetActive(false);
            _previewRectTr.gameObject.SetActive(false);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Applications;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    /// <summary>
    /// The data window of an application area (an area applied for in a licensing round): its
    /// details and one row per participant company, loaded from the cloud when opened.
    /// </summary>
    public class ApplicationAreaDataModal : ModalBase
    {
        /// <summary>
        /// The forms check their inputs with the input validation elements (rule, example and
        /// saved value beside each field) rather than only on save.
        /// </summary>
        public static bool UseFormValidationSystem => true;

        [SerializeField] private TMP_Text _detailsText;
        [SerializeField] private TMP_Text _messageText;
        [SerializeField] private RectTransform _participantsContainer;
        [SerializeField] private ParticipantLinePrefab _participantPrefab;

        private readonly List<ParticipantLinePrefab> _participantRows = new List<ParticipantLinePrefab>();
        private readonly BoolWatchable _isLoadingData = new BoolWatchable();
        private string _header = "Application area";
        private MapObject _current;
        private bool _allowEditing;

        /// <inheritdoc />
        public override string ModalHeader => _header;

        /// <inheritdoc />
        public override Vector2 ModalSize => new Vector2(900, 600);

        /// <inheritdoc />
        public override void Init()
        {
        }

        /// <summary>
        /// The licensee names of the current licences, for the participant company choices;
        /// false when the licence data cannot be reached.
        /// </summary>
        public static void GetCurrentLicenseLicensees(Action<string[], bool> onLoaded)
        {
            if (DataManagerFactory.GetLicenceManager() is LicenceManager licences)
            {
                licences.GetLicenseesFromCloud(list => onLoaded?.Invoke(list?.ToArray() ?? Array.Empty<string>(), list != null));
            }
            else
            {
                onLoaded?.Invoke(Array.Empty<string>(), false);
            }
        }

        /// <summary>
        /// Opens the window on the given area and loads its data; editing is allowed when
        /// <paramref name="allowEditing"/> is true.
        /// </summary>
        public void OpenAndSetCurrent(MapObject area, bool allowEditing)
        {
            _current = area;
            _allowEditing = allowEditing;
            _header = area?.Name ?? "Application area";
            ModalsContainer.Open<ApplicationAreaDataModal>();
            SetHeader(_header);
            ClearRows();
            SetMessage("Loading...");

            if (area == null || DataManagerFactory.GetApplicationManager() is not ApplicationManager applications)
            {
                SetMessage("No application area data available");
                return;
            }

            _isLoadingData.Value = true;
            SetIsLoading(true);
            applications.GetApplicationAreaRawFromCloud(area.ContentId, (data, success) =>
            {
                // A late answer for an area no longer shown is dropped.
                if (_current != area)
                {
                    return;
                }
                _isLoadingData.Value = false;
                SetIsLoading(false);
                if (!success || data == null)
                {
                    SetMessage("Failed loading application area data");
                    return;
                }
                SetMessage(string.Empty);
                Show(data);
            });
        }

        private void Show(IApplicationArea data)
        {
            if (_detailsText != null)
            {
                var lines = new List<string>
                {
                    $"Application: {data.ApplicationId} (no. {data.ApplicationNo}), {data.ApplicationYear}",
                    $"Region: {data.Region}",
                    $"Blocks: {string.Join(", ", data.Blocks ?? Array.Empty<string>())}",
                    $"Stratigraphic: {data.Stratigraphic} {data.StratigraphicDelimitation}",
                    $"Delivered by: {data.ApplicationDeliveredBy}   Fee paid by: {data.FeePaidBy}",
                    $"Expected granted: {data.ExpectedDateGranted:d}   Valid to: {data.ExpectedDateValidTo:d}",
                };
                if (!string.IsNullOrWhiteSpace(data.Comments))
                {
                    lines.Add(data.Comments);
                }
                _detailsText.text = string.Join("\n", lines);
            }

            if (_participantPrefab == null || data.Participants == null)
            {
                return;
            }

            GetCurrentLicenseLicensees((companies, _) =>
            {
                var available = companies.Union(data.Participants.Select(p => p.CompanyName)).Distinct().ToArray();
                foreach (var participant in data.Participants)
                {
                    var row = Instantiate(_participantPrefab, _participantsContainer != null ? _participantsContainer : RectTr)
                        .BaseInit(_isLoadingData);
                    row.Init(participant,
                        participant.CompanyName == data.ApplicationDeliveredBy,
                        participant.CompanyName == data.FeePaidBy,
                        available,
                        _allowEditing);
                    row.SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
                    _participantRows.Add(row);
                }
            });
        }

        private void ClearRows()
        {
            foreach (var row in _participantRows)
            {
                if (row != null)
                {
                    Destroy(row.gameObject);
                }
            }
            _participantRows.Clear();
            if (_detailsText != null)
            {
                _detailsText.text = string.Empty;
            }
        }

        private void SetMessage(string message)
        {
            if (_messageText != null)
            {
                _messageText.text = message;
                _messageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
            }
        }

        /// <inheritdoc />
        public override void SetTheme(IUiStyle style)
        {
            if (_detailsText != null) _detailsText.StyleText(TextType.Regular);
            if (_messageText != null) _messageText.StyleText(TextType.Regular, style.UiSecondaryFontColor);
            foreach (var row in _participantRows)
            {
                row.SetTheme(style);
            }
        }
    }
}

/*
 * Button that loads one data source by id and reflects whether it is already loaded. Init stores
 * the id and how a loaded source should look. RefreshActiveState then hides or disables the
 * button, after each click and whenever the content manager reports a change to loaded data
 * sources. Hover tinting applies only while the source is not loaded.
 */
using System;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    public class LoadDataSourceButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _buttonLabel;
        [SerializeField] private Image _buttonBg;
        [SerializeField] private Image _icon;
        private Guid _dataSourceId;
        private Color _linkIdleColor;
        private Color _linkHoveredColor;
        private InactiveState _inactiveState;

        private bool _baseInited;
        /// <summary>
        /// Runs once per instance, so repeated Init calls add no duplicate event subscription or
        /// click listener.
        /// </summary>
        private void BaseInit()
        {
            if (_baseInited) return;
            _baseInited = true;
            Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated += RefreshActiveState;
            _button.onClick.AddListener(LoadDataSource);
        }

        private void OnDestroy()
        {
            // Nothing was subscribed if Init never ran.
            if (!_baseInited) return;
            Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated -= RefreshActiveState;
        }

        /// <summary>
        /// Can be called again to point the button at another source, and the theme is reapplied
        /// each time.
        /// </summary>
        public void Init(Guid dataSourceId, InactiveState inactiveState)
        {
            BaseInit();
            _dataSourceId = dataSourceId;
            _inactiveState = inactiveState;
            RefreshActiveState();
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _buttonLabel.StyleText(); // for font
            _buttonLabel.color = style.UiMainFontColor;
            _icon.color = style.IconColor;
            _linkIdleColor = style.UiMediumDark;
            _linkHoveredColor = Color.Lerp(_linkIdleColor, style.UiActivePrimary, 0.2f);
            _button.StyleButton(style, SelectableStyle.Standard);
        }

        /// <summary>
        /// Loaded means a data source with this id exists and its state is Loaded. No match counts
        /// as not loaded.
        /// </summary>
        private bool IsLoaded()
        {
            var hasDataSource = Singleton<DataManager>.Instance.DataSources.Any(x => x.ContentId == _dataSourceId);
            return hasDataSource && Singleton<DataManager>.Instance.DataSources.FirstOrDefault(x => x.ContentId == _dataSourceId).State == ContentLoadingState.Loaded;
        }

        private void LoadDataSource()
        {
            // State is refreshed right after the attempt, so the button reacts without waiting for
            // the update event. A failed load is only logged.
            var success = Singleton<DataManager>.Instance.TryLoadDataSourceFromId(_dataSourceId);
            RefreshActiveState();
            if(!success) UnityEngine.Debug.LogError($"Didn't load data source: {_dataSourceId}");
        }

        private void RefreshActiveState()
        {
            var loaded = IsLoaded();
            // NonActive hides a loaded button, while NonInteractable keeps it visible but
            // disabled. Any other value throws.
            switch (_inactiveState)
            {
                case InactiveState.NonActive:
                    _button.gameObject.SetActive(!loaded);
                    break;
                case InactiveState.NonInteractable:
                    _button.gameObject.SetActive(true);
                    _button.interactable = !loaded;
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A loaded source keeps its background color on hover.
            if (!IsLoaded()) _buttonBg.color = _linkHoveredColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!IsLoaded()) _buttonBg.color = _linkIdleColor;
        }
    }
}

/*
 * A drawer that creates and uploads a new profile set from a name and description. Init wires the
 * form once and asks the portfolio manager for the existing profile sets. The name listener is
 * attached only when that request answers. It then compares each typed name with that fetched list
 * to show an error and enable or disable the create button. Create builds a profile set, uploads
 * it and raises OnProfileSetUploaded when the upload answers, whether it succeeded or failed. The
 * scroll view height follows the drawer's open state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class NewProfileDrawer : DrawerRect
    {
        [SerializeField] private Image _drawerOutline;
        [SerializeField] private RectTransform _drawContentLayout;

        [Space]
        [SerializeField] private LabeledElement _labeledNameInput;
        [SerializeField] private LabeledElement _labeledDescriptionInput;
        [SerializeField] private LabeledElement _labeledDataTypeInput;

        [Space]
        [SerializeField] private Button _createButton;

        [SerializeField] private Sprite _plusSprite;

        [SerializeField] private RectTransform _scrollViewRectTransform;

        private LayersLayout.Settings _inputSettings;
        private bool _isMainLayer;
        private readonly Dictionary<NewSubLayerModel, LayerInputButton> _newSubLayers = new Dictionary<NewSubLayerModel, LayerInputButton>();
        private Pool<LayerInputButton> _inputPool;
        private IMetaDataSet _profileSet;
        /// <summary>
        /// Raised after every upload attempt, including failed ones.
        /// </summary>
        public event Action OnProfileSetUploaded;
        private IEditableDataSource _dataSource;
        private NewSubLayerModel _subLayerModel;
        private IPortfolioManager _prodMan;
        public TMP_Text _errorText;
        private bool _baseInitialized;

        public RectTransform _scrollViewParentRectTransform;

        public void Init()
        {
            if (_baseInitialized)
                return;

            var tabber = gameObject.EnsureComponent<SelectableTabber>();
            tabber.InitTabbing(new Selectable[]
                    {_labeledNameInput.InputFieldTmp, _labeledDescriptionInput.InputFieldTmp, _labeledDataTypeInput.DropdownTmp});
            // Submitting from the tab order creates a profile set only when the button is enabled,
            // so the name checks also apply to the keyboard path.
            tabber.OnSubmit = () => { if (_createButton.interactable) Create(); };

            OnOpenedManually += () =>
                                {
                                    if (tabber.AnySelected)
                                        return;

                                    _labeledNameInput.InputFieldTmp.Select();
                                };

            Init(_drawerName, _drawContentLayout, _plusSprite);

            // The profile set list is captured once, here. Sets created later are not in it. If
            // the request fails the list is empty, so any non-empty name passes the check.
            DataManagerFactory.GetPortfolioManager().GetAvailableProfileSets((sets, success) =>
            {
                ProfileSet[] profileSets = Array.Empty<ProfileSet>();
                if (success)
                    profileSets = sets;

                _labeledNameInput.InputFieldTmp.onValueChanged.AddListener(n => { 
                    
                    // An empty name keeps the error hidden and disables creation. The message is
                    // set but only shows up if the error text is later activated.
                    if (n.Equals(string.Empty)) //if user has not entered a name
                    { 
                        _errorText.gameObject.SetActive(false);
                        _errorText.text = "Name field is empty. Please enter a name";
                        _createButton.interactable = false;
                    }
                    else if (CheckIfProfileSetExists(n, profileSets)) //if name already exists
                    {
                        _errorText.gameObject.SetActive(true);
                        _errorText.text = "This name is already taken. Please try another";
                        _createButton.interactable = false;
                    }
                    else //if user has entered a valid name
                    {
                        _errorText.gameObject.SetActive(false);
                        _errorText.text = string.Empty;
                        _createButton.interactable = true;
                    }
                });
            });

            // The description listener does nothing, so the description never affects whether the
            // button is enabled.
            void DescriptionChanged(string d) { }
            _labeledDescriptionInput.InputFieldTmp.onValueChanged.AddListener(DescriptionChanged);
            _createButton.onClick.AddListener(() => { Create(); });

            _baseInitialized = true;
            // AdjustScrollViewHeight runs on every open state change.
            IsOpen.OnValueChanged += AdjustScrollViewHeight;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);
            ApplicationSettings.OnSetTheme += setThemeAction;
            OnDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
        }

        private void Create()
        {
            // Disabled at once so the button cannot start a second upload before this one answers.
            _createButton.interactable = false;

            var portfolioManager = DataManagerFactory.GetPortfolioManager() as PortfolioManager;
            _profileSet = portfolioManager.CreateNewProfileSet(_labeledNameInput.InputFieldTmp.text, _labeledDescriptionInput.InputFieldTmp.text);

            portfolioManager.UploadProfileSet(_profileSet, (guid, success, message) =>
            {
                if (success)
                {
                    // On success the drawer is toggled closed, and the parent layout is rebuilt
                    // right away so the change in size shows this frame.
                    ToggleOpenManually();

                    LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollViewParentRectTransform);
                    Debug.Log("Profile uploaded successfully");
                }
                else
                {
                    Debug.LogError("Profile upload failed");
                }

                OnProfileSetUploaded?.Invoke();
                _createButton.interactable = true;
                // Clearing the name raises the name listener with an empty string, which disables
                // the button again right after the line above enabled it.
                _labeledNameInput.InputFieldTmp.text = string.Empty;
                _labeledDescriptionInput.InputFieldTmp.text = string.Empty;
            });
        }

        /// <summary>
        /// Checks to see if the profile set name already exists
        /// </summary>
        private bool CheckIfProfileSetExists(string profileName, ProfileSet[] profileSets)
        {
            // The comparison is exact and case-sensitive. For example, "Alpha" does not match an
            // existing "alpha". The loop checks every set even after it finds a match.
            var nameExists = false;

            foreach (var profile in profileSets)
            {
                if (profile.Name == profileName)
                    nameExists = true;
            }

            return nameExists;
        }

        private void SetTheme(IUiStyle style)
        {
            base.SetTheme(style);
            _drawerOutline.color = style.UiMedium;
            _drawerOutline.transform.SetAsFirstSibling();

            _drawContentLayout.GetComponent<Image>().color = style.UiMedium;
            _labeledNameInput.SetTheme(style);
            _labeledDescriptionInput.SetTheme(style);
            _labeledDataTypeInput.SetTheme(style);
            _createButton.StyleSelectable(style);
            _errorText.StyleText(TextType.Regular);
            // The error text uses a fixed color that does not depend on the style.
            _errorText.color = new Color32(255, 226, 0, 255);
            foreach (var button in _newSubLayers.Values)
            {
                button.SetTheme(style);
            }
        }

        private void AdjustScrollViewHeight()
        {
            // The scroll view is given the shorter height while the drawer is open and the taller
            // height while it is closed. Its width is kept.
            _scrollViewRectTransform.sizeDelta = IsOpen
                ? new Vector2(_scrollViewRectTransform.sizeDelta.x, 137)
                : new Vector2(_scrollViewRectTransform.sizeDelta.x, 292);
        }

        public void ClearInput()
        {
            _labeledNameInput.InputFieldTmp.text = string.Empty;
            _labeledDescriptionInput.InputFieldTmp.text = string.Empty;
        }

        public void ClearHierarchyAndEvents()
        {
            // Returns pooled buttons only when _isMainLayer is true.
            if (_isMainLayer)
            {
                _newSubLayers.Values.ReturnToPool(_inputPool);
                _newSubLayers.Clear();
            }
        }
    }
}

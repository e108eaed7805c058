/*
 * Shows a company overview header and resets the map view. Init applies the current UI style,
 * writes the long names of the given companies into the name label and calls
 * OpenCompanyComparePanel. That call moves the camera to a fixed map view, removes any existing
 * compare panel and closes the active child info panels. Init then sets the close button label.
 * SetStyle has to run before that label is written, because SetStyle is where the label component
 * is looked up. ClearTabs does nothing until Init has completed once.
 */
using System.Collections.Generic;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.NPD.Companies;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.CompanyOverview
{
    public class CompanyOverviewPanel : MonoBehaviour
    {
        #region Annotations

        #region Operator and Name

        /// <summary>
        /// Init clears this label and then appends each CompanyLongName in list order with nothing
        /// between them, so companies "A" and "B" show as "AB".
        /// </summary>
        [SerializeField] private TextMeshProUGUI _nameTextObject;

        [SerializeField] private Image _nametagBgImage;

        #endregion

        [SerializeField] private Button _closeButton;
        /// <summary>
        /// Not serialized: SetStyle fills it from the close button's first child, so it stays null
        /// until SetStyle has run.
        /// </summary>
        private TextMeshProUGUI _closeBtnText;

        private ComparePanel _comparePanel;

        private List<Transform> _tabs = new List<Transform>();

        /// <summary>
        /// Set at the end of Init; while it is false, ClearTabs returns without destroying
        /// anything.
        /// </summary>
        private bool _isInitialized;

        #endregion

        #region Properties

        /// <summary>
        /// Both properties read the singleton on every access instead of caching it.
        /// </summary>
        private UiManager _uiManager => UiManager.Instance;
        private CameraManager _cameraManager => CameraManager.Instance;

        #endregion

        #region Methods

        #region Interactables

        public void Init(List<ICompany> companies)
        {
            // Must come before the close label is set below, since SetStyle is what assigns
            // _closeBtnText.
            SetStyle(ApplicationSettings.Theme.UiStyle);
            // Cleared first so a repeated Init does not append onto the names from the previous
            // call.
            _nameTextObject.text = "";
            foreach (var company in companies)
            {
                _nameTextObject.text += company.CompanyLongName;
            }

            OpenCompanyComparePanel(companies);
            
            _closeBtnText.text = "EXIT";

            _isInitialized = true;
        }

        

        private void SetStyle(IUiStyle style)
        {
            _nameTextObject.font = style.MediumUiFontTmp;
            _nameTextObject.color = style.UiMainFontColor;
            _nametagBgImage.sprite = style.UiElements.ButtonFill;
            _nametagBgImage.color = style.UiDark.Alpha(0.05f);

            _closeButton.SetSelectableColors(SelectableStyle.Icon);
            // Requires the close button's first child to carry a TextMeshProUGUI; GetChild(0)
            // throws if the button has no children.
            _closeBtnText = _closeButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            _closeBtnText.font = style.MediumUiFontTmp;
            _closeBtnText.color = style.UiMainFontColor;
        }

        #endregion

        public void OpenCompanyComparePanel(List<ICompany> companies)
        {
            // Moves the camera to the same fixed map navigation target on every call, whatever
            // companies are passed.
            _cameraManager.MoveTo(new NavigationProperties(ViewType.Map,
                new Vector3(-23.2342f,
                    0f,
                    1953.54f),
                    0.00f,
                    0.00f,
                    3.4f,
                    2018));

            // Close Comparepanel if it is open
            if (_comparePanel)
            {
                // The panel is undocked before its GameObject is destroyed; Unity performs the
                // destroy at the end of the frame.
                _comparePanel.UnDock();
                Destroy(_comparePanel.gameObject);
            }

            // Close all infopanels
            var infoPanels = GetComponentsInChildren<InfoPanel>();
            foreach (var infoPanel in infoPanels)
            {
                infoPanel.Close();
            }
        }


        public void ClearTabs()
        {
            if (!_isInitialized)
                return;

            // Destroys the GameObject of every stored tab.
            foreach (var tab in _tabs)
            {
                Destroy(tab.gameObject);
            }
        }

        #endregion
    }
}

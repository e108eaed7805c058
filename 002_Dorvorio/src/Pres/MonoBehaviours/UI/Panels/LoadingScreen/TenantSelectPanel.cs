/*
 * Shows a company-choice step on the loading screen for a user whose email is linked to several
 * tenants. Init activates the panel, wires the dropdown and buttons, fills the dropdown from the
 * session's eligible tenants and preselects the first. Each dropdown change sends the chosen index
 * to SessionManager. The set button then returns control to the loading canvas to show the login
 * screen.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    public class TenantSelectPanel : MonoBehaviour
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private CompanySelectionInput _multiTenantLayout;
        [SerializeField] private TMP_Dropdown _tenantSelectionDropdown;
        [SerializeField] private TextMeshProUGUI _setTenantText;
        [SerializeField] private Button _setTenantButton;
        private LoadingScreenCanvas _loadingCanvas;
    

      

        /// <summary>
        /// Must run before the set button is pressed, since it stores the canvas that SetTenant
        /// calls.
        /// </summary>
        public void Init(LoadingScreenCanvas canvas)
        {
            gameObject.SetActive(true);
            _loadingCanvas = canvas;
            _tenantSelectionDropdown.onValueChanged.AddListener(SelectTenantFromDropdown);
            _setTenantButton.onClick.AddListener(SetTenant);
            _backButton.onClick.AddListener(GoToEmailInput);
            ShowTenantInput(SessionManager.Instance.EligibleTenants);
            _setTenantText.text = SessionManager.Instance.CurrentUserEmail +
                                  " is associated with multiple companies. Please choose the company you would like to log in to.";
        }

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleDropdown(_tenantSelectionDropdown, style);
            ComponentStyling.StyleText(_setTenantText, TextType.Regular);
        }


        private void GoToEmailInput()
        {

        }

        private void ShowTenantInput(TenantIdNameModel[] tenants)
        {
            _tenantSelectionDropdown.gameObject.SetActive(true);
            FillTenantSelectionDropdown(tenants);
            // Records the first tenant in the session, so a choice exists even if the user never
            // changes the dropdown.
            SelectTenantFromDropdown(0);
        }

        private void FillTenantSelectionDropdown(TenantIdNameModel[] tenants)
        {
            _multiTenantLayout.SetLayout(tenants);
            List<string> tenantNames = new List<string>();
            // Names keep array order, so dropdown index i matches tenants[i], the index later
            // passed to SessionManager.
            foreach (var tenant in tenants)
            {
                tenantNames.Add(tenant.tenancyName);
            }

            ComponentStyling.SetOptions(_tenantSelectionDropdown, tenantNames);
        }

        private void SelectTenantFromDropdown(int value)
        {
            SessionManager.Instance.SetTenantNameFromDropdown(value);
        }

        private void SetTenant()
        {
            // Reads nothing from the dropdown; the tenant was already recorded through the index
            // handler.
            _loadingCanvas.ShowLogInScreen();
        }

       
    }
}

/*
 * Drives a staged sign-in form. The user enters an email, and the panel asks the session for that
 * email's tenants. It then takes a saved or single tenant, or lets the user pick one, and finally
 * shows the password and external sign-in controls. SetLoginState maps the current LoginState to
 * which controls are shown, editable or faded, and most handlers end by calling it. Tenant results
 * arrive through SessionManager events that the reset-password page also raises, so
 * _ownTenantLookup decides whether this panel reacts to a tenant list, and _shownTenant lets
 * ResetPageClosed put the session's tenant back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    /// <summary>
    /// Init fetches a SelectableTabber from this same GameObject with GetComponent and uses it
    /// without a null check, so one has to be attached.
    /// </summary>
    public class LogInPanelUi : MonoBehaviour
    {
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private RectTransform _layout;
        /// <summary>
        /// Init gives it a hidden alpha of 0.5, so when SetInputInteractable(false) runs during a
        /// request the form fades to half instead of vanishing.
        /// </summary>
        [SerializeField] private FadeableElement _allInputFader;
        [Space]
        [SerializeField] private TMP_Text _introText;
        [Space]
        [SerializeField] private FadeableElement _tenantPickerFader;
        [SerializeField] private TMP_Text _multiTenantHeader;
        [SerializeField] private CompanySelectionInput _multiTenantLayout;
        [SerializeField] private FadeableElement _selectedTenantFader;
        [SerializeField] private CompanyInput _selectedTenantVisuals;
        [SerializeField] private Button _changeTenantButton;
        [Space]
        [SerializeField] private TMP_InputField _emailInputField;
        [SerializeField] private Button _editEmailButton;
        [SerializeField] private Button _continueFromEmailButton;
        [Space]
        [SerializeField] private FadeableElement _passwordFader;
        [SerializeField] private TMP_InputField _passwordInputField;
        [SerializeField] private Toggle _pwInputFieldHiddenToggle;
        [SerializeField] private Image _pwInputFieldToggleBg;
        [Space]
        [SerializeField] private FadeableElement _passwordControlsFader;
        [SerializeField] private Button _forgotCredentialsButton;
        [SerializeField] private Toggle _rememberMeToggle;
        [SerializeField] private Button _signInButton;
        [Space]
        [SerializeField] private TMP_Text _errorText;
        [Space]
        [SerializeField] private FadeableElement _externalLoginFader;
        [SerializeField] private Button _externalAuthButton;
        
        [SerializeField, Header("Stylables")] private TMP_Text[] _text;
        
        private LoadingScreenCanvas _loadingCanvas;
        /// <summary>
        /// These three colours are filled by SetTheme and read by ThrowMessage; a message shown
        /// before SetTheme gets default colours.
        /// </summary>
        private Color _errorRegularColor;
        private Color _errorColor;
        private Color _successColor;
        /// <summary>
        /// Recomputed on every email edit; SetEmail does nothing while it is false.
        /// </summary>
        private bool _emailValid;
        /// <summary>
        /// Set only on the tenant-list path and cleared on Idle; it decides whether the
        /// change-tenant button shows and how the selected-tenant element takes raycasts.
        /// </summary>
        private bool _hasMultipleTenants;
        /// <summary>
        /// TryProceedingSignIn branches on this to decide what Enter or the sign-in button does.
        /// </summary>
        private LoginState _loginState;
        /// <summary>
        /// Set by this panel's own tenant look-up (SetEmail) and cleared when the reset page opens:
        /// the reset page's look-ups raise the same session event, and this panel leaves them alone.
        /// </summary>
        private bool _ownTenantLookup;
        /// <summary>
        /// The tenant this panel shows; the reset page's tenant choice goes to the session, and closing that page puts
        /// this one back (ResetPageClosed).
        /// </summary>
        private TenantIdNameModel _shownTenant;

        /// <summary>
        /// Looked up on every access, so it follows whichever EventSystem is current at that
        /// moment.
        /// </summary>
        private UnityEngine.EventSystems.EventSystem _system => UnityEngine.EventSystems.EventSystem.current;
        
        /// <summary>
        /// Members are in flow order and SetLoginState compares them with &gt;=, so reordering or
        /// inserting a member changes which controls each state shows.
        /// </summary>
        public enum LoginState
        {
            Idle,
            EmailValid,
            TenantValid,
            LoggedIn
        }

        public void Init(LoadingScreenCanvas canvas)
        {
            _loadingCanvas = canvas;

            _allInputFader.HiddenAlpha = 0.5f;
            
            _emailInputField.onValueChanged.AddListener(OnEmailChanged);
            _passwordInputField.onValueChanged.AddListener(OnPasswordChanged);
            
            
            // Editing the email goes back to Idle, which also empties the tenant picker and clears
            // _hasMultipleTenants.
            _editEmailButton.onClick.AddListener(() =>
            {
                SetLoginState(LoginState.Idle);
            });
            _continueFromEmailButton.onClick.AddListener(SetEmail);
            
            _changeTenantButton.onClick.AddListener(() => SetLoginState(LoginState.EmailValid));
            
            // Clicking the shown tenant clears the picker's selection and returns to EmailValid so
            // a different tenant can be chosen.
            _selectedTenantVisuals.OnClicked += () => {
                _multiTenantLayout.ClearSelection();
                SetLoginState(LoginState.EmailValid);
            };

            // Runs both validators once so the continue and sign-in buttons start with the right
            // interactable state for any text already in the fields.
            OnEmailChanged(_emailInputField.text);
            OnPasswordChanged(_passwordInputField.text);

            // GetTenantNameManually delivers an email's tenant list; OnSetTenantSuccessfully leads
            // DisplaySingleSessionTenant to read the session's first eligible tenant.
            SessionManager.Instance.GetTenantNameManually += DisplayMultipleTenants;
            SessionManager.Instance.OnSetTenantSuccessfully += DisplaySingleSessionTenant;
            SessionManager.Instance.GetTenantNameManually += (email, tenants) => { if (_ownTenantLookup) _multiTenantLayout.SetLayout(tenants); };

            FocusTmpInputField(_emailInputField);

            // Remember-me starts on; its value goes to StoreCredentials before both the password
            // and the external sign-in.
            _rememberMeToggle.isOn = true;
            _signInButton.onClick.AddListener(TryProceedingSignIn);

            _forgotCredentialsButton.onClick.AddListener(OpenForgotCredentialsPanel);

            _pwInputFieldHiddenToggle.onValueChanged.AddListener(ToggleVisiblePasswordInput);
            _pwInputFieldHiddenToggle.isOn = false;

            // The external button fades in when the auth manager raises OnHasAuthProvider; the
            // current flag is applied once now for the starting state.
            SessionManager.Instance.AdAuthManager.OnHasAuthProvider += () => RefreshTenantAdAuthEnabled(true);
            RefreshTenantAdAuthEnabled(SessionManager.Instance.AdAuthManager.TenantHasAdAuthEnabled);
            
            SessionManager.Instance.WebClient.OnLoginError += LoginError;
            SessionManager.Instance.OnFoundNoEligibleTenants += TenantError;
            
            var tabber = GetComponent<SelectableTabber>();
            tabber.InitTabbing(new Selectable[]
            {
                _emailInputField,
                _editEmailButton,
                _continueFromEmailButton,
                _passwordInputField,
                _forgotCredentialsButton,
                _rememberMeToggle,
                _signInButton
            });
            // Enter on the form goes through the same state switch as the sign-in button.
            tabber.OnSubmit = TryProceedingSignIn;
            
            // Applied without tweening so the panel opens already in the Idle layout instead of
            // animating into it.
            SetLoginState(LoginState.Idle, false);

            // With a stored email, the field is filled, which runs OnEmailChanged through
            // onValueChanged and sets _emailValid, and the tenant look-up starts at once.
            if (!string.IsNullOrEmpty(LocalApplicationSettings.LocalUserSettings.UserEmailAddress))
            {
                _emailInputField.text = LocalApplicationSettings.LocalUserSettings.UserEmailAddress;
                SetEmail();
            }
        }

        /// <summary>
        /// Caches the message colours used by ThrowMessage and styles each control; it also sets
        /// the email field to standard input and the password field to password input.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _introText.StyleText();
            _text.StyleText();

            _errorRegularColor = style.UiMainFontColor;
            _errorColor = style.UiRed;
            _successColor = style.UiGreen;

            _multiTenantLayout.SetTheme(style);
            _selectedTenantVisuals.SetTheme(style);
            _changeTenantButton.StyleButton(style, SelectableStyle.Medium);

            _emailInputField.inputType = TMP_InputField.InputType.Standard;
            
            _passwordInputField.inputType = TMP_InputField.InputType.Password;
            _pwInputFieldHiddenToggle.graphic.color = style.UiActivePrimary;
            _pwInputFieldToggleBg.sprite = style.UiIcons.Visible;
            _pwInputFieldToggleBg.color = style.IconColor.Alpha(0.5f);

            _emailInputField.StyleInputField(style);
            _passwordInputField.StyleInputField(style);
            
            _editEmailButton.StyleButton(style, SelectableStyle.Medium);
            _continueFromEmailButton.StyleButton(style, SelectableStyle.Standard);
            
            var forgotCredentialsLabel = _forgotCredentialsButton.GetComponentInChildren<TextMeshProUGUI>();
            forgotCredentialsLabel.color = style.UiBlue;
            forgotCredentialsLabel.fontSize = 8.0f;

            _signInButton.StyleButton(style, SelectableStyle.Active);
            
            var rememberMeLabel = _rememberMeToggle.GetComponentInChildren<TextMeshProUGUI>();
            rememberMeLabel.color = style.UiMainFontColor;
            rememberMeLabel.fontSize = 8.0f;
            _rememberMeToggle.graphic.color = style.UiActivePrimary;
            _rememberMeToggle.targetGraphic.color = style.IconColor;
            
            _externalAuthButton.StyleButton(style, SelectableStyle.Medium);
        }
        
        private void OnEmailChanged(string email)
        {
            _emailValid = !email.IsNullOrWhitespace() && email.Contains("@") && email.Contains(".");
            _continueFromEmailButton.interactable = _emailValid;
        }
        
        private void OnPasswordChanged(string password)
        {
            // Any non-blank password enables sign-in; the server decides whether it is right.
            _signInButton.interactable = !password.IsNullOrWhitespace();
        }

        /// <summary>
        /// Marks the coming tenant look-up as this panel's own, stores the email in the session and
        /// asks for its tenants; the answer comes back through the session events wired in Init.
        /// </summary>
        private void SetEmail()
        {
            if (!_emailValid)
                return;

            _ownTenantLookup = true;
            SessionManager.Instance.SetCurrentUserEmail(_emailInputField.text);
            SessionManager.Instance.GetUserTenantId(_emailInputField.text);
        }
        
        /// <summary>
        /// Takes the session's first eligible tenant; with none, SetTenant(null) leaves the panel
        /// in EmailValid.
        /// </summary>
        private void DisplaySingleSessionTenant()
        {
            _hasMultipleTenants = false;
            SetTenant(SessionManager.Instance.EligibleTenants.FirstOrDefault());
        }
        
        /// <summary>
        /// Ignores lists from look-ups this panel did not start. Otherwise it moves to EmailValid,
        /// fills the single-selection picker and routes each pick into SetTenant.
        /// </summary>
        private void DisplayMultipleTenants(string email, TenantIdNameModel[] tenants)
        {
            if (!_ownTenantLookup)
                return;

            _hasMultipleTenants = true;
            
            _selectedTenantFader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            SetLoginState(LoginState.EmailValid);
            
            // With exactly one tenant there is nothing to choose, so that tenant is selected and
            // applied at once further down.
            bool isSelectable = tenants.Length > 1;
            _multiTenantLayout.SetLayout(tenants);
            _multiTenantLayout.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            _multiTenantLayout.OnSelectionChanged = TenantSelectionChanged;
            
            int savedTenantId = LocalApplicationSettings.LocalUserSettings.UserTenant;
            // Matches the tenant id saved in local settings against the returned list by id.
            TenantIdNameModel savedTenantMatch = tenants.FirstOrDefault(t => t.id == savedTenantId);
            if (savedTenantMatch != null)
            {
                // The saved tenant is applied one frame later through the input handler, and then
                // focus moves to the password field.
                Input.InputHandler.Instance.CallNextFrame(() =>
                {
                    SetTenant(savedTenantMatch);
                    FocusTmpInputField(_passwordInputField);
                });
            }
            else
            {
                // Without a saved match, the shown tenant element is clickable only when there is
                // more than one tenant to choose from.
                _selectedTenantVisuals.SetInteractible(isSelectable);
            }
            
            // For a one-element list with a saved match, SetTenant runs now and again on the next
            // frame with the same tenant.
            if (!isSelectable)
            {
                _multiTenantLayout.SetSelected(tenants[0]);
                SetTenant(tenants[0]);
            }
        }
        
        /// <summary>
        /// The picker is single-selection, so only the first element counts; an empty selection
        /// passes null and returns to EmailValid.
        /// </summary>
        private void TenantSelectionChanged(IEnumerable<TenantIdNameModel> selection)
        {
            SetTenant(selection.FirstOrDefault());
        }

        /// <summary>
        /// Null keeps EmailValid. A tenant moves to TenantValid, is shown and kept in _shownTenant,
        /// and is sent to the session. The external sign-in button is hidden at once and comes back
        /// only through OnHasAuthProvider.
        /// </summary>
        private void SetTenant(TenantIdNameModel tenant)
        {
            _selectedTenantFader.RaycastSettings = _hasMultipleTenants
                ? FadeableElement.RaycastSetting.AlwaysOn
                // Can not be always off because it needs to have enough impact to make the InputSelectionHandler
                // change focus to the selected tenant field when navigating backwards in tenant selection
                : FadeableElement.RaycastSetting.OnlyRaycastIfRootElement;

            bool tenantSelected = tenant != null;
            SetLoginState(tenantSelected ? LoginState.TenantValid : LoginState.EmailValid);
            if (tenantSelected)
            {
                _selectedTenantVisuals.Init(tenant);
                _shownTenant = tenant;
                RefreshTenantAdAuthEnabled(false, false);
                SessionManager.Instance.SetTenant(tenant);
            }
        }
        
        /// <summary>
        /// Tweened overload, used by Init and the OnHasAuthProvider handler.
        /// </summary>
        private void RefreshTenantAdAuthEnabled(bool enabled) => RefreshTenantAdAuthEnabled(enabled, true);
        
        private void RefreshTenantAdAuthEnabled(bool enabled, bool tween)
        {
            if (tween)
                _externalLoginFader.SetVisible(enabled);
            else 
                _externalLoginFader.SetActiveImmediate(enabled);

            if (enabled)
            {
                // Listeners are replaced rather than added, so repeated enables leave exactly one
                // StartExternalAuth handler on the button.
                _externalAuthButton.onClick.RemoveAllListeners();
                _externalAuthButton.onClick.AddListener(StartExternalAuth);
            }
        }
        
        private void StartExternalAuth()
        {
            // Stores the remember-me choice before handing off to external sign-in, as the
            // password path does.
            SessionManager.Instance.StoreCredentials(_rememberMeToggle.isOn);
            SessionManager.Instance.AdAuthManager.LoginWithAzureAD();
        }
        
        private void SetLoginState(LoginState state, bool tween = true)
        {
            _loginState = state;

            // Returning to Idle drops the previous tenant list, so a new email starts with an
            // empty picker.
            if (state == LoginState.Idle)
            {
                _hasMultipleTenants = false;
                _multiTenantLayout.SetLayout(Array.Empty<TenantIdNameModel>());
            }
            
            _introText.gameObject.SetActive(state == LoginState.Idle);

            _emailInputField.gameObject.SetActive(true);
            // The email field stays visible in every state but can be edited only in Idle.
            _emailInputField.interactable = state == LoginState.Idle;

            _editEmailButton.gameObject.SetActive(state >= LoginState.EmailValid);
            _continueFromEmailButton.gameObject.SetActive(state == LoginState.Idle);

            _selectedTenantFader.gameObject.SetActive(state >= LoginState.TenantValid);
            _multiTenantHeader.gameObject.SetActive(state == LoginState.EmailValid);
            // The change-tenant button appears only after a tenant list was shown and a tenant is
            // chosen.
            _changeTenantButton.gameObject.SetActive(_hasMultipleTenants && state >= LoginState.TenantValid);
            
            // The non-tween branch snaps the faders and is used when Init sets the first state.
            if (tween)
            {
                _tenantPickerFader.SetVisible(state == LoginState.EmailValid);
                _passwordFader.SetVisible(state >= LoginState.TenantValid);
                _passwordControlsFader.SetVisible(state >= LoginState.TenantValid);
                _externalLoginFader.SetVisible(state >= LoginState.TenantValid);
            }
            else
            {
                _tenantPickerFader.SetActiveImmediate(state == LoginState.EmailValid);
                _passwordFader.SetActiveImmediate(state >= LoginState.TenantValid);
                _passwordControlsFader.SetActiveImmediate(state >= LoginState.TenantValid);
                _externalLoginFader.SetActiveImmediate(state >= LoginState.TenantValid);
            }
            
            _signInButton.gameObject.SetActive(state >= LoginState.TenantValid);

            // Rebuilds the layout in the same frame so the toggled children do not leave stale
            // spacing.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layout);
        }

        /// <summary>
        /// False fades all input to the 0.5 alpha set in Init; ThrowMessage sets it back to true.
        /// </summary>
        public void SetInputInteractable(bool interactable)
        {
            _allInputFader.SetVisible(interactable);
        }

        /// <summary>
        /// Takes focus only while the application window has focus; otherwise it clears the event
        /// system selection and deactivates the field.
        /// </summary>
        private void FocusTmpInputField(TMP_InputField inputField)
        {
            if (Application.isFocused)
            {
                inputField.Select();
                inputField.ActivateInputField();
            }
            else
            {
                _system.SetSelectedGameObject(null);
                inputField.DeactivateInputField(false);
            }
        }
        
        private void TryProceedingSignIn()
        {
            switch (_loginState)
            {
                case LoginState.Idle:
                    SetEmail();
                    break;
                
                case LoginState.EmailValid:
                    // The system should step over this state automatically.
                    break;
                
                case LoginState.TenantValid:
                    // Input stays faded while the login request runs; LoginError and TenantError
                    // restore it through ThrowMessage.
                    SetInputInteractable(false);
                    
                    SessionManager.Instance.StoreCredentials(_rememberMeToggle.isOn);
                    SessionManager.Instance.TryLogin(_passwordInputField.text);
                    break;
                
                case LoginState.LoggedIn:
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OpenForgotCredentialsPanel()
        {
            // Cleared before the reset page starts its own tenant look-ups, so
            // DisplayMultipleTenants and the layout handler ignore them.
            _ownTenantLookup = false;
            SetInputInteractable(false);
            
            // The reset page opens filled with the email the session currently holds.
            _loadingCanvas.SendPwRequestPanel.SetEmailInput(SessionManager.Instance.GetCurrentUserEmail());
            _loadingCanvas.SetLoginPage(LoadingScreenCanvas.LoginPage.ResetPassword, true);
        }
        
        /// <summary>
        /// The reset page is closed: the session's tenant goes back to the one this panel shows.
        /// </summary>
        public void ResetPageClosed()
        {
            // If no tenant was chosen before the reset page opened, the session is left as the
            // reset page set it.
            if (_shownTenant != null)
                SessionManager.Instance.SetTenant(_shownTenant);
        }

        /// <summary>
        /// Maps errors by suffix: text ending in "401" shows a wrong-credentials message and text
        /// ending in "500" shows an external-authentication failure. Any other text is shown as it
        /// is.
        /// </summary>
        private void LoginError(string databaseErrorMsg)
        {
            string GetErrorMessage()
            {
                if (databaseErrorMsg.EndsWith("401"))
                    return "Wrong email or password";
                
                if (databaseErrorMsg.EndsWith("500"))
                    return "Microsoft authentication failed";
                
                return databaseErrorMsg;
            }
            
            ThrowMessage(GetErrorMessage(), MessageType.Error);
        }
        
        private void TenantError()
        {
            ThrowMessage("Found no tenants for user. Contact support.", MessageType.Error);
        }
        
        private enum MessageType
        {
            Error,
            Success,
            Regular,
        }

        private void ThrowMessage(string message, MessageType type)
        {
            // Any value outside the three enum members throws.
            Color GetErrorColor() => type switch
            {
                MessageType.Error => _errorColor,
                MessageType.Success => _successColor,
                MessageType.Regular => _errorRegularColor,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
            
            // Re-enables input first, so every error or success message also ends the faded
            // waiting state.
            SetInputInteractable(true);

            _errorText.color = GetErrorColor();
            _errorText.text = message;
        }

        /// <summary>
        /// With the toggle on the password is shown as plain text; ForceLabelUpdate redraws the
        /// existing text in the new content type.
        /// </summary>
        private void ToggleVisiblePasswordInput(bool visible)
        {
            _passwordInputField.contentType = visible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
            _passwordInputField.ForceLabelUpdate();
        }
    }
}

/*
 * Collects the user's email address on the loading screen and asks the session manager which
 * tenant it belongs to. Init shows the panel, stores the canvas, focuses the field, wires the
 * button and end-edit listeners, and prefills any stored address. A click on the set-email button
 * subscribes to the session events, then stores the email and starts the tenant lookup. A success
 * event moves the canvas to the login screen, and a no-eligible-tenants event shows an error. Init
 * must run before any success event, because MoveToNextStep uses the stored canvas.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    public class EmailInputPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _headerText;
        [SerializeField] private TMP_InputField _emailInputField;
        
        [SerializeField] private Button _setEmailButton;
        
        [SerializeField] private TextMeshProUGUI _emailErrorText;

        /// <summary>
        /// Set only by Init; MoveToNextStep dereferences it, so it is null until Init has run.
        /// </summary>
        private LoadingScreenCanvas _loadingCanvas;
        
        /// <summary>
        /// Read from EventSystem.current on every access rather than cached.
        /// </summary>
        private EventSystem _system => EventSystem.current;
        
        public void Init(LoadingScreenCanvas canvas)
        {
            gameObject.SetActive(true);
            _loadingCanvas = canvas;
            // Focusing before the listeners are added lets the user type at once when the window
            // has focus.
            FocusTmpInputField(_emailInputField);
            _setEmailButton.onClick.AddListener(SetEmail);
            _emailInputField.onEndEdit.AddListener(CheckForEmpty);
            // Only a non-empty stored address overwrites the field; otherwise the field keeps its
            // current text.
            if (!string.IsNullOrEmpty(LocalApplicationSettings.LocalUserSettings.UserEmailAddress))
            {
                _emailInputField.text = LocalApplicationSettings.LocalUserSettings.UserEmailAddress;
            }
        }

        private void CheckForEmpty(string inputText)
        {
            // Only an exact empty string hides the error, so whitespace-only input leaves a
            // visible error in place.
            if (inputText.Equals(string.Empty))
            {
                _emailErrorText.gameObject.SetActive(false);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            _emailInputField.SetSelectableColorsCustom(style.UiMainFontColor.Alpha(0.45f),
                style.UiActivePrimary, style.UiActiveSecondary, true);
            _emailInputField.GetComponent<Image>().color = style.UiLight;
            _emailInputField.GetComponentInChildren<TextMeshProUGUI>().color = style.UiMainFontColor;
            // Takes the third child of the input field by index, so this depends on the child
            // order in the prefab.
            _emailInputField.transform.GetChild(2).GetComponent<TextMeshProUGUI>().alpha = 0.8f;
            _emailInputField.GetComponent<TMP_InputField>().textComponent.StyleText(TextType.Menu);
            _emailInputField.selectionColor = style.UiBlue.Alpha(0.8f);
            
            _emailErrorText.color = style.UiRed;
            _emailErrorText.StyleText(TextType.Regular);
            
            _headerText.StyleText(TextType.Header1);
        }

        private void FocusTmpInputField(TMP_InputField inputField)
        {
            // Without application focus, selection is cleared and the field is deactivated instead
            // of being activated.
            if (Application.isFocused)
            {
                inputField.Select();
                inputField.ActivateInputField();
            }
            else
            {
                _system.SetSelectedGameObject(null);
                inputField.DeactivateInputField();
            }
        }

        private void SetEmail()
        {
            // Hides any earlier error before a retry, so a stale message does not stay up during
            // the new lookup.
            _emailErrorText.gameObject.SetActive(false);
            // Handlers are removed before being added, so repeated clicks keep one subscription
            // per session event.
            SessionManager.Instance.OnFoundNoEligibleTenants -= SetErrorMessage;
            SessionManager.Instance.OnSetTenantSuccessfully -= MoveToNextStep;
            SessionManager.Instance.GetTenantNameManually -= OpenForLoginWithTenantInput;
            SessionManager.Instance.OnFoundNoEligibleTenants +=
                SetErrorMessage;
            SessionManager.Instance.OnSetTenantSuccessfully += MoveToNextStep;
            SessionManager.Instance.GetTenantNameManually += OpenForLoginWithTenantInput;
            // Subscriptions are made before these calls, so the handlers are attached even if the
            // lookup raises its events at once.
            SessionManager.Instance.SetCurrentUserEmail(_emailInputField.text);
            SessionManager.Instance.GetUserTenantId(_emailInputField.text);
        }

        private void OpenForLoginWithTenantInput(string email,TenantIdNameModel[] tenants)
        {
        }

        private void MoveToNextStep()
        {
            _loadingCanvas.ShowLogInScreen();
        }

        private void SetErrorMessage()
        {
            // The error object is activated first, then given its fixed message.
            _emailErrorText.gameObject.SetActive(true);
            _emailErrorText.text = "Found no tenants for user. Contact support.";
        }
    }
}

/*
 * Backs the reset-password page. As the user types an email it asks the session for that email's
 * tenants, then shows either one tenant name or a dropdown and passes the chosen index to the
 * session. The send button opens a browser page built from the session's current tenant code, or
 * repeats the look-up when the session has no tenant name yet. Closing the page resets it and
 * hands control back to the login panel, which gets its inputs and tenant back.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
	public class SendPasswordRequestUi : MonoBehaviour
	{
		[SerializeField] private Button _closePanelBtn = null!;
		[SerializeField] private TMP_Text _singleTenantText = null!;
		[SerializeField] private LabeledElement _multiTenantInput = null!;
		[SerializeField] private LabeledElement _emailInput = null!;
		[SerializeField] private Button _sendBtn = null!;
		[SerializeField] private TMP_Text _notes = null!;

		private LoadingScreenCanvas _loadingCanvas;
		/// <summary>
		/// Emails with a look-up in flight; the same text arriving again, for example on submit
		/// after typing, sends no second request.
		/// </summary>
		private readonly List<string> _pendingEmailTenantRequests = new();
		/// <summary>
		/// Tenant names in dropdown order, so a dropdown index maps straight to the session's
		/// tenant list.
		/// </summary>
		private readonly List<string> _tenantCache = new();

		public void Init(LoadingScreenCanvas canvas)
		{
			_loadingCanvas = canvas;
			ResetInput();

			_emailInput.InputFieldTmp.onValueChanged.AddListener(RefreshTenant);
			_emailInput.InputFieldTmp.onSubmit.AddListener(RefreshTenant);
			_multiTenantInput.DropdownTmp.onValueChanged.AddListener(SelectTenantFromDropdown);

			_closePanelBtn.onClick.AddListener(CloseAndResetPanel);

			_sendBtn.onClick.AddListener(OpenWebBasedAdminPanel);
			// This handler gets every tenant look-up result, including the login panel's;
			// TenantsLoaded drops any whose email differs from the current text.
			SessionManager.Instance.GetTenantNameManually += TenantsLoaded;
			
			var tabber = GetComponent<SelectableTabber>();
			tabber.InitTabbing(new Selectable[]
			{
				_emailInput.GetComponent<Selectable>(),
				_sendBtn
			});
			tabber.OnSubmit = OpenWebBasedAdminPanel;

			// Stays disabled until a look-up returns at least one tenant.
			_sendBtn.interactable = false;
		}

		public void SetTheme(IUiStyle style)
		{
			_singleTenantText.StyleText();
			_multiTenantInput.DropdownTmp.StyleDropdown(style);
			_closePanelBtn.StyleButton(style, SelectableStyle.Dark);
			
			_emailInput.SetTheme(style);

			_emailInput.InputFieldTmp.SetSelectableColorsCustom(
				style.UiMainFontColor.Alpha(.45f),
				style.UiActivePrimary,
				style.UiActiveSecondary);

			_sendBtn.StyleButton(style, SelectableStyle.Standard);
			
			_notes.StyleText();
		}

		public void SetEmailInput(string email)
		{
			_emailInput.InputFieldTmp.text = email;
			RefreshTenant(email);
		}

		private void RefreshTenant(string email)
		{
			// Without '@' no request is sent; the page shows the not-found note and hides both
			// tenant controls.
			if (!email.Contains("@"))
			{
				SetTenantDataState(true, false);
				return;
			}

			if (_pendingEmailTenantRequests.Contains(email))
				return;
			_pendingEmailTenantRequests.Add(email);

			_sendBtn.interactable = false;
			SessionManager.Instance.CheckForSingleOrMultipleTenants(email);
		}
		
		private void TenantsLoaded(string email, TenantIdNameModel[] tenants)
		{
			// Removed before the email check, so a stale answer still frees that email for a later
			// look-up. For example, the answer for "a@b" arriving after the user typed "a@bc" is
			// dropped.
			_pendingEmailTenantRequests.Remove(email);
			if(_emailInput.InputFieldTmp.text != email)
				return;
			
			bool tenantsValid = tenants.HasContent();
			_sendBtn.interactable = tenantsValid;
			_multiTenantInput.DropdownTmp.gameObject.SetActive(true);
			
			_tenantCache.Clear();
			foreach (var tenant in tenants)
			{
				_tenantCache.Add(tenant.tenancyName);
			}
			
			bool validList = tenants.HasContent();
			_multiTenantInput.DropdownTmp.SetOptions(_tenantCache);
			_multiTenantInput.DropdownTmp.value = 0;

			_singleTenantText.text = validList ? _tenantCache.GetFirst() : string.Empty;
			
			// With 3 tenants the dropdown shows and the single name is hidden; with 1, the name
			// shows as text. In both cases index 0 goes to the session.
			bool hasMultipleTenants = tenants.Length > 1;
			SetTenantDataState(!validList, hasMultipleTenants);
			if (validList)
				SelectTenantFromDropdown(0);
		}

		private void SetTenantDataState(bool noValidData, bool hasMultipleTenants)
		{
			_sendBtn.interactable = !noValidData;
			_notes.text = noValidData ? "Can't find user associated with this email" : string.Empty;
			// Only one tenant control is visible at a time, and neither is visible when no data
			// was found.
			_multiTenantInput.gameObject.SetActive(!noValidData & hasMultipleTenants);
			_singleTenantText.gameObject.SetActive(!noValidData && !hasMultipleTenants);
		}

		private void SelectTenantFromDropdown(int value)
		{
			SessionManager.Instance.SetTenantNameFromDropdown(value);
		}

		public void OpenWebBasedAdminPanel()
		{
			// A tenant name in the session means the look-up finished, so its tenant code can
			// build the reset page address.
			if (!string.IsNullOrEmpty(SessionManager.Instance.CurrentUserTenantName))
			{
				PlatformSpecificCodeSwitcher.OpenUrl($"https://{SessionManager.Instance.CurrentUserTenantCode}.admin.tenant-portal.example/account/forgot-password");
				_notes.text = "Opened reset-link in your browser";
			}
			else
			{
				RefreshTenant(_emailInput.InputFieldTmp.text);
			}
		}

		private void HideTenantInput()
		{
			_multiTenantInput.gameObject.SetActive(false);
		}

		/// <summary>
		/// The login panel gets its inputs and tenant back before the page switches to the login
		/// view.
		/// </summary>
		private void CloseAndResetPanel()
		{
			ResetInput();

			_loadingCanvas.LogInPanel.SetInputInteractable(true);
			_loadingCanvas.LogInPanel.ResetPageClosed();
			_loadingCanvas.SetLoginPage(LoadingScreenCanvas.LoginPage.Login, true);
			_notes.text = string.Empty;
		}

		[UsedImplicitly]
		private void OnEnable()
		{
			// Clears any earlier note each time the page becomes active.
			_notes.text = string.Empty;
		}

		private void ResetInput() => HideTenantInput();
	}
}

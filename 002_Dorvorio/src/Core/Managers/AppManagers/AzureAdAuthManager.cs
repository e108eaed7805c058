using Dorvorio.Models.API.Auth;
using Microsoft.Identity.Client;
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Dorvorio.IO.API;
using Dorvorio.Core.Utils;

namespace Dorvorio.Core.Managers.AppManagers
{
	/// <summary>
	/// Holds one sign-in flow per tenant. GetAuthProviders must run and raise OnHasAuthProvider
	/// before any login or token call, because those use the client application it builds.
	/// </summary>
	public class AzureADAuthManager
	{
		private readonly IDorvorioApiClient _apiClient;
		private GetExternalAuthProvidersResponseModel.AuthProvider[] _authProviders;
		private IPublicClientApplication _publicClientApplication;
		
		// These properties store configuration for the current authentication process.
		private string _clientId = "";
		private string _authority = "";
		private string[] _scopes = { "user.read", "openid" }; // Extend as needed.
		private string _redirectUri = "http://localhost:2020";
		private string _authProvider = "";
		private string _idToken = "";
		private string _providerKey = "";

		public Action OnHasAuthProvider;
		private int _pendingTenantId;
		private string _pendingTenantName;
		
		// To determine if the tenant supports Azure AD login.
		public bool TenantHasAdAuthEnabled { get; private set; }

		public AzureADAuthManager()
		{
			_apiClient = SessionManager.Instance.WebClient;
		}

		// Initiates authentication provider retrieval.
		public void GetAuthProviders()
		{
			// Clearing first means a tenant without providers leaves no client application from
			// the previous tenant.
			_authProviders = Array.Empty<GetExternalAuthProvidersResponseModel.AuthProvider>();
			_publicClientApplication = null;
			
			_pendingTenantName = SessionManager.Instance.CurrentUserTenantName;
			_pendingTenantId = SessionManager.Instance.CurrentUserTenantId;

			var requestTenantId = _pendingTenantId;
			_apiClient.GetExternalAuthenticationProviders(requestTenantId, c =>
			{
				// The tenant id is captured per request. A late reply is therefore checked
				// against the latest pending tenant and ignored if they differ.
				OnGotAuthProvidersCallback(requestTenantId, c);
			});
		}

		// Handles the retrieval of external authentication providers.
		private void OnGotAuthProvidersCallback(int tenantId, GetExternalAuthProvidersResponseModel.AuthProvider[] providers)
		{
			// If the response doesn't match the current tenant, ignore it.
			if (tenantId != _pendingTenantId)
				return;
			
			if (providers != null && providers.Length > 0)
			{
				_authProviders = providers;
				_authProvider = _authProviders[0].Name;
				_clientId = _authProviders[0].ClientId;
				// The "v2.0" segment is removed from the provider's authority before it is passed
				// to MSAL. Every occurrence is replaced, not only a trailing one.
				_authority = _authProviders[0].AdditionalParams.Authority.Replace("v2.0", "");

				_publicClientApplication = PublicClientApplicationBuilder
					.Create(_clientId)
					.WithAuthority(_authority, true)
					.WithRedirectUri(_redirectUri)
					.Build();
				
				// Use the token cache helper for caching.
				TokenCacheHelper.EnableSerialization(_publicClientApplication.UserTokenCache);
				
				TenantHasAdAuthEnabled = true;
				OnHasAuthProvider?.Invoke();
			}
			else
			{
				TenantHasAdAuthEnabled = false;
			}
		}

		// Initiates the login process using Azure AD.
		public async void LoginWithAzureAD()
		{
			// With no cached account, FirstOrDefault passes null. Silent acquisition then raises
			// MsalUiRequiredException, which falls through to the browser flow.
			var accounts = await _publicClientApplication.GetAccountsAsync();
			AuthenticationResult result = null;
			try
			{
				// Attempt a silent login.
				result = await _publicClientApplication
					.AcquireTokenSilent(_scopes, accounts.FirstOrDefault())
					.ExecuteAsync();
			}
			catch (MsalUiRequiredException ex)
			{
				Debug.Log("MsalUiRequiredException: " + ex.Message);
				// If silent login fails, try interactive login.
				try
				{
					result = await _publicClientApplication
						.AcquireTokenInteractive(_scopes)
						.WithUseEmbeddedWebView(false)  // Ensure external browser is used.
						.ExecuteAsync();
				}
				catch (MsalException msalEx)
				{
					// Log and handle errors from interactive login.
					Debug.LogError("Authentication error: " + msalEx.Message);
				}
			}
			catch (Exception ex)
			{
				// A failure other than "UI required" ends the attempt here. An interactive failure
				// leaves result null, so nothing is sent to the backend.
				Debug.LogError($"External authentication failed:{Environment.NewLine}{ex}");
				return;
			}

			if (result != null)
			{
				Debug.Log("Id Token received.");
				_idToken = result.IdToken;
				// The "sub" claim becomes the provider key. First throws if the token carries no
				// such claim.
				var providerKey = result.ClaimsPrincipal.Claims.ToList().Where(x => x.Type == "sub").First().Value;
				_providerKey = providerKey;
				ExternalAuth();
			}
		}
		
		// This method signs in with the provider acquired token and
		// gets a token for the current user from the GEO-X service
		private void ExternalAuth()
		{
			var authService = _authProvider;
			var providerKey = _providerKey;
			var idToken = _idToken;
			var identityServer = "";
			var adAuthenticate = true;

			// These handlers are added on every call and never removed. Repeated logins invoke
			// them once per earlier attempt.
			_apiClient.OnLoginSuccess += LoginMessage;
			_apiClient.OnLoginError += ClearCache;
			_apiClient.SetTenantId(SessionManager.Instance.CurrentUserTenantId.ToString(), SessionManager.Instance.CurrentUserTenantName);
			_apiClient.ExternalAuthenticate(authService, providerKey, idToken, 
				identityServer, adAuthenticate);
		}

		// Clear the token cache
		private async void ClearCache(string obj)
		{
			// Accounts are listed again after each removal, so the loop stops only when the cache
			// reports none left.
			var accounts = (await _publicClientApplication.GetAccountsAsync()).ToList();
			while (accounts.Any())
			{
				await _publicClientApplication.RemoveAsync(accounts.First());
				accounts = (await _publicClientApplication.GetAccountsAsync()).ToList();
			}
		}

		public async void GetTokenForGeox(Action<string> onGotToken)
		{
			var newScopes = new List<string>();
			newScopes.Add($"api://{_clientId}/access_as_users");
			
			var accounts = await _publicClientApplication.GetAccountsAsync();
			try
			{
				var result = await _publicClientApplication
					.AcquireTokenSilent(newScopes, accounts.FirstOrDefault())
					.ExecuteAsync();
				if (result != null)
				{
					Debug.Log($"Result: {result}");
					onGotToken?.Invoke(result.AccessToken);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"External authentication failed:{Environment.NewLine}{ex}");
				// On failure the callback still fires, with an empty string, so callers must treat
				// "" as no token.
				onGotToken?.Invoke("");
				
			}

		}

		private void LoginMessage()
		{
			Debug.Log("Login successful.");
		}

		private string GetEmailFromAzureToken(string azureToken)
		{
			try
			{
				string[] tokenParts = azureToken.Split('.');
				if (tokenParts.Length >= 2)
				{
					// The payload is the second part.
					string payload = tokenParts[1];

					// Convert the payload from Base64Url to Base64 and add any necessary padding.
					string base64 = payload.Replace('-', '+').Replace('_', '/');
					// A Base64Url payload of length 10 gets "==" to reach 12. Length mod 4 equal
					// to 1 cannot be valid and is left to throw.
					switch (base64.Length % 4)
					{
						case 2: base64 += "=="; break;
						case 3: base64 += "="; break;
					}
					
					byte[] bytes = Convert.FromBase64String(base64);
					string jsonPayload = System.Text.Encoding.UTF8.GetString(bytes);
					AzureTokenPayload tokenPayload = JsonUtility.FromJson<AzureTokenPayload>(jsonPayload);
					if (tokenPayload != null)
					{
						// Returns unique_name, not an email claim. The result is null when the
						// field is absent.
						return tokenPayload.unique_name;
					}
					else
					{
						Debug.LogWarning("The 'email' field is not present in the JWT token payload.");
					}
				}
				else
				{
					Debug.LogWarning("The JWT token does not have the expected structure.");
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error decoding the JWT token: " + ex.Message);
			}

			return null;
		}

		[Serializable]
		public class AzureTokenPayload
		{
			public string unique_name;
		}
	}
}

/*
 * Keeps the signed-in user's email, tenant, profile, company logos and user list. The tenant
 * lookups resolve an email either to one tenant, which is stored, or to its active tenants, which
 * are passed to GetTenantNameManually so the UI can pick one through SetTenantNameFromDropdown or
 * SetTenant. Once a tenant name and a positive id are set, TryLogin calls WebClient.Login. The
 * client's login-success event starts the loads for user info, users and logos, and arriving user
 * info then requests the profile image. SetCurrentUserEmail must run before TryLogin, because
 * TryLogin reads _userEmail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using BestHTTP.Caching;
using Dorvorio.IO.API;
using Dorvorio.Models.API.Auth;
using Dorvorio.Models.API.Users;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Mapbox.Json;
using UnityEngine;
using static Dorvorio.Core.Utils.HttpExtensions;

namespace Dorvorio.Core.Managers.AppManagers
{
	public class SessionManager : AbstractManager
	{
		/// <summary>
		/// Holds callbacks from GetUserInfo calls made before any user info exists; SetUserInfo
		/// invokes them.
		/// </summary>
		private Action<DorvorioUserInfo> _onUserInfoLoaded;

		public IDorvorioApiClient WebClient;
		public AzureADAuthManager AdAuthManager;
		
		private static SessionManager _instance;

		private Sprite _companyLogoLight;
		private Sprite _companyLogoDark;
		private string _userEmail;
		private string _tenantName;
		private string _tenantCode;
		private int _tenantIdNumber;

		public event Action<string, TenantIdNameModel[]> GetTenantNameManually;
		public event Action OnFoundNoEligibleTenants;
		public event Action OnSetTenantSuccessfully;
		public event Action OnSignInFinished;
		public event Action<Texture2D> OnCurrentUserProfilePictureUpdated;
		public event Action<List<DorvorioUserInfo>> OnUsersUpdated;

		public static SessionManager Instance => GetInstance(ref _instance);

		public DorvorioUserInfo CurrentUserInfo { get; private set; }
		public List<DorvorioUserInfo> Users { get; private set; }
		public string CurrentUserEmail => _userEmail;
		public string CurrentUserTenantName => _tenantName;
		public string CurrentUserTenantCode => _tenantCode;
		public int CurrentUserTenantId => _tenantIdNumber;
		/// <summary>
		/// Theme index 0 selects the dark logo and any other index selects the light one. Either
		/// sprite stays null until its download in GetCompanyLogos succeeds.
		/// </summary>
		public Sprite CompanyLogo => ApplicationSettings.Theme.Index != 0 ? _companyLogoLight : _companyLogoDark;
		public TenantIdNameModel[] EligibleTenants { get; private set; }
		/// <summary>
		/// Needs EligibleTenants to have been assigned by one of the tenant lookups first.
		/// </summary>
		public bool HasMultipleTenants => EligibleTenants.Length > 1;

		protected override void Init()
		{
			// An empty tenant name means no tenant has been chosen, and TryLogin checks for
			// exactly that.
			_tenantName = string.Empty;
			_tenantCode = string.Empty;
			Users = new List<DorvorioUserInfo>();

			WebClient = new DorvorioApiClient(GetLoginUrl());
			WebClient.OnLoginSuccess += SuccessfulWebRequestSignIn;
			WebClient.OnGotUserInfo += SetUserInfo;
			WebClient.OnUserImageDownloaded += SetCurrentUserProfileImage;

			AdAuthManager = new AzureADAuthManager();
			
			// Cache maintenance runs only on platforms other than WebGL.
			if (Application.platform != RuntimePlatform.WebGLPlayer)
			{
				RefreshCache();
			}
		}

		private string GetLoginUrl()
		{
			// Development builds use the dev URL, Beta builds use the beta URL, and every other
			// build type uses production.
			if (SceneInitBase.CurrentBuildType is SceneInitBase.BuildType.Development)
				return DorvorioConstants.DevBaseUrl;

			return SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Beta ? DorvorioConstants.BetaBaseUrl : DorvorioConstants.ProdBaseUrl;
		}

		public void GetUserInfo(Action<DorvorioUserInfo> onLoaded)
		{
			if (CurrentUserInfo != null)
			{
				onLoaded(CurrentUserInfo);
				return;
			}

			// The delegate is multicast, so several callers can wait here at once.
			_onUserInfoLoaded += onLoaded;
		}

		private void RefreshCache()
		{
			// Drops cached entries older than three days and caps the cache at 50 × 1024 × 1024 =
			// 52,428,800 bytes.
			HTTPCacheService.BeginMaintainence(new HTTPCacheMaintananceParams(TimeSpan.FromDays(3), 50UL * 1024 * 1024));
		}

		private void OnDestroy()
		{
			WebClient.OnLoginSuccess -= SuccessfulWebRequestSignIn;
			WebClient.OnGotUserInfo -= SetUserInfo;
			WebClient.OnUserImageDownloaded -= SetCurrentUserProfileImage;
		}

		/// <summary>
		/// With no tenant set, this starts an asynchronous lookup. A single tenant is stored and
		/// the method calls itself again to log in. Several tenants raise GetTenantNameManually
		/// without logging in, so TryLogin must be called again after a tenant is chosen. A failed
		/// response does nothing.
		/// </summary>
		public void TryLogin(string password)
		{
			if (_tenantName.Equals(string.Empty))
			{
				WebClient.GetUserTenantId(_userEmail, (_, response) =>
				{
					if (response.IsSuccess)
					{
						var userTenantResult = JsonConvert.DeserializeObject<GetUserTenantResponseModel>(response.DataAsText);
						if (userTenantResult.result is { Length: > 0 })
						{
							if (userTenantResult.result.Length > 1)
							{
								// The length check above also counts inactive tenants, so this
								// array can hold one tenant or none.
								EligibleTenants = userTenantResult.result.Where(x => x.isActive).ToArray();
								GetTenantNameManually?.Invoke(_userEmail, EligibleTenants);
							}
							else
							{
								_tenantIdNumber = userTenantResult.result.First().id;
								_tenantName = userTenantResult.result.First().tenancyName;
								_tenantCode = userTenantResult.result.First().tenancyCode;
								AdAuthManager.GetAuthProviders();
								// This call skips the lookup because _tenantName is now set, and
								// it reaches Login if the id is positive.
								TryLogin(password);
							}
						}
						else
						{
							OnFoundNoEligibleTenants?.Invoke();
						}
					}
				});
			}

			// If the lookup above was started, the tenant is still empty here unless its callback
			// has already run. In that case the login happens through the recursive call instead.
			if (!_tenantName.Equals(string.Empty) && _tenantIdNumber > 0)
			{
				WebClient.Login(_userEmail, password, _tenantName, _tenantIdNumber.ToString());
			}
		}

		public void GetUserTenantId(string userName)
		{
			// Cleared first, so after a failed or empty lookup HasMultipleTenants is false.
			EligibleTenants = Array.Empty<TenantIdNameModel>();
			WebClient.GetUserTenantId(userName, (_, response) =>
			{
				if (response.IsSuccess)
				{
					var userTenantResult = JsonConvert.DeserializeObject<GetUserTenantResponseModel>(response.DataAsText);
					if (userTenantResult.result is { Length: > 0 })
					{
						if (userTenantResult.result.Length > 1)
						{
							EligibleTenants = userTenantResult.result.Where(x => x.isActive)
								.ToArray();
							GetTenantNameManually?.Invoke(userName, EligibleTenants);
						}
						else
						{
							var model = userTenantResult.result.First();
							_tenantIdNumber = model.id;
							_tenantName = model.tenancyName;
							_tenantCode = model.tenancyCode;
							// Storing the single tenant as the list keeps HasMultipleTenants false
							// and makes dropdown index 0 map to it.
							EligibleTenants = new[] { model };
							
							AdAuthManager.GetAuthProviders();
							OnSetTenantSuccessfully?.Invoke();
						}
					}
					else
					{
						OnFoundNoEligibleTenants?.Invoke();
					}
				}
			});
		}

		public string GetCurrentUserEmail()
		{
			return CurrentUserEmail;
		}
		
		public void SetCurrentUserEmail(string email)
		{
			_userEmail = email;
		}

		public void SetTenantNameFromDropdown(int number)
		{
			// number indexes the filtered active list, not the server's full result.
			SetTenant(EligibleTenants[number]);
		}

		public void SetTenant(TenantIdNameModel tenant)
		{
			_tenantName = tenant.tenancyName;
			_tenantIdNumber = tenant.id;
			_tenantCode = tenant.tenancyCode;
			AdAuthManager.GetAuthProviders();
		}

		public void StoreCredentials(bool store)
		{
			// When store is false, the saved email becomes empty and the saved tenant becomes -1.
			LocalApplicationSettings.LocalUserSettings.UserEmailAddress = store ? _userEmail : string.Empty;
			LocalApplicationSettings.LocalUserSettings.UserTenant = store ? _tenantIdNumber : -1;
		}

		private void SuccessfulWebRequestSignIn()
		{
			// These calls only start requests. Their results arrive later through events and
			// callbacks, after OnSignInFinished has fired.
			WebClient.GetUserInfo();
			GetUsers();
			GetCompanyLogos();
			OnSignInFinished?.Invoke();
		}

		public void CheckForSingleOrMultipleTenants(string email)
		{
			WebClient.GetUserTenantId(email, (_, response) =>
			{
				if (response.IsNonNullAndSuccess())
				{
					var userTenantResult = JsonConvert.DeserializeObject<GetUserTenantResponseModel>(response.DataAsText);
					// Unlike the other lookups, a null or empty result is treated as an empty list
					// here, and the listener is always raised, even for a single tenant.
					var tenants = userTenantResult.result ?? Array.Empty<TenantIdNameModel>();
					// Unlike the other lookups, a single result still reaches the listener, and a
					// single inactive tenant yields an empty list.
					EligibleTenants = tenants.Where(x => x.isActive).ToArray();
					
					if (tenants.Length == 1)
					{
						// Only the id and name are stored here; _tenantCode and the auth providers
						// stay as they were.
						_tenantIdNumber = tenants.First().id;
						_tenantName = tenants.First().tenancyName;
					}
					
					GetTenantNameManually?.Invoke(email, EligibleTenants);
				}
			});
		}

		private void SetUserInfo(CurrentUserInfo info)
		{
			CurrentUserInfo = new DorvorioUserInfo(info);
			CurrentUserInfo.SetCompanyName(_tenantName);
			// The image request is chained after the user info because SetCurrentUserProfileImage
			// writes into CurrentUserInfo.
			WebClient.GetUserProfileImage();
			_onUserInfoLoaded?.Invoke(CurrentUserInfo);
		}

		private void GetCompanyLogos()
		{
			// Both URLs use the tenant id held when sign-in completes.
			string logoUrlLight = WebClient.GetTenantLogoUrl(_tenantIdNumber, DorvorioApiClient.LogoTheme.Light);
			string logoUrlDark = WebClient.GetTenantLogoUrl(_tenantIdNumber, DorvorioApiClient.LogoTheme.Dark);
			
			WebClient.GetContentFromUrl(logoUrlLight, (_, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var tex = res.DataAsTexture2D;
					_companyLogoLight = tex.GetSprite();
				}
			});
			
			WebClient.GetContentFromUrl(logoUrlDark, (_, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var tex = res.DataAsTexture2D;
					_companyLogoDark = tex.GetSprite();
				}
			});
		}

		private void SetCurrentUserProfileImage(byte[] image)
		{
			CurrentUserInfo.SetProfileImage(image);
			OnCurrentUserProfilePictureUpdated?.Invoke(CurrentUserInfo.ProfileImage);
		}

		public void GetUsers()
		{
			WebClient.GetUsers((_, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var result = JsonConvert.DeserializeObject<GetUsersResponseModel>(res.DataAsText);
					var loadedUsers = new List<DorvorioUserInfo>();

					// Merges into the existing list instead of replacing it. Known ids are
					// replaced only when the entries differ, and unknown ids are appended.
					foreach (var user in result.result.items)
					{
						var userInfo = new DorvorioUserInfo(user);
						
						loadedUsers.Add(userInfo);
						
						if (Users.Any(x => x.UserId == userInfo.UserId))
						{
							var existingUser = Users.First(x => x.UserId == userInfo.UserId);
							int index = Users.IndexOf(existingUser);

							if (!existingUser.Equals(userInfo))
							{
								Users[index] = userInfo;
							}
						}
						else
						{
							Users.Add(userInfo);
						}
					}

					// Example: if Users holds A, B and C and the server returns B and D, then B is
					// kept or replaced, D is appended, and A and C are removed, leaving B, D.
					var currentUsersIds = loadedUsers.Select(x => x.UserId).ToList();
					var usersToRemove = Users.Where(x => !currentUsersIds.Contains(x.UserId)).ToList();

					foreach (var user in usersToRemove)
					{
						Users.Remove(user);
					}

					// Listeners receive the same list instance that Users exposes.
					OnUsersUpdated?.Invoke(Users);
				}
				else
				{
					Debug.LogError("GetUsers failed. " + res.FormatMessage(), null);
				}
			});
		}
	}
}

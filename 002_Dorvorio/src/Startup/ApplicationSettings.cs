/*
 * Keeps app-wide settings in static members: user and data settings built by Init, the active
 * theme, and the map setups fetched from the server. ActivateTheme stores a theme, notifies
 * listeners, saves its index in user preferences and restyles every loaded IStyleable component.
 * CallOnThemeInitialized defers work until a theme exists. RefreshCloudMapSetups swaps in a new
 * array only on a successful response and then raises OnMapSetupCollectionChanged.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Pres.Theme;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal;
using Newtonsoft.Json;
using UnityEngine;
using UserPreferences = Dorvorio.Models.ApplicationSettings.UserPreferences.UserPreferences;

namespace Dorvorio.Startup
{
    public class ApplicationSettings
    {
        public static Action OnMapSetupCollectionChanged;

        public static Action<ITheme> OnSetTheme;
        public static ITheme Theme { get; private set; }
        private static bool _themeInitialized = false;
        private static Action<ITheme> OnThemeInitialized;

        /// <summary>
        /// Null until Init has created the user settings; after that, one instance is created on
        /// first read and reused.
        /// </summary>
        public static UserPreferences UserPreferences => _userSettings != null ? _userPreferences ?? (_userPreferences = new UserPreferences()) : null;
        private static UserPreferences _userPreferences;
        public static IUserSettings UserSettings => _userSettings;
        private static IUserSettings _userSettings;
        public static IDataSettings DataSettings => _dataSettings;
        private static IDataSettings _dataSettings;

        public static IEnumerable<MapSetup> MapSetups => _cloudMapSetups; 
        /// <summary>
        /// Starts as an empty array so MapSetups can be enumerated before any refresh succeeds.
        /// </summary>
        private static MapSetup[] _cloudMapSetups = Array.Empty<MapSetup>();

        public static void RefreshCloudMapSetups()
        {
            SessionManager.Instance.WebClient.GetAllCosmosItemsOfType(ContentTypeConstants.MapSetup, OnGotMapSetups);
            
            void OnGotMapSetups(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
            {
                if (res.IsSuccess)
                {
                    var drdto = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                    // The items arrive wrapped: the outer model's result is turned back into text
                    // and parsed again as an array of DTOs.
                    var data = JsonConvert.DeserializeObject<MapSetupDto[]>(drdto.result.ToString());
                    _cloudMapSetups = new MapSetup[data.Length];
                    for (int i = 0; i < data.Length; i++)
                    {
                        var mapSetupDto = data[i];
                        _cloudMapSetups[i] = mapSetupDto.ToObject();
                    }

                    OnMapSetupCollectionChanged?.Invoke();
                }
            }
        }


        public static void Init()
        {
            _userSettings = new UserSettings();
            _dataSettings = new DataSettings();
        }

        public static void ActivateTheme(ITheme theme)
        {
            Theme = theme;
            OnSetTheme?.Invoke(theme);
            if (UserPreferences != null)
            {
                UserPreferences.Theme = theme.Index;
            }

            foreach (var monoBehaviour in GameObject.FindObjectsOfType<MonoBehaviour>())
            {
                monoBehaviour.GetComponent<IStyleable>()?.SetTheme(theme.UiStyle);
            }

            // Only the first non-null theme raises OnThemeInitialized; the flag keeps later
            // activations from raising it again.
            if (!_themeInitialized && theme != null)
            {
                OnThemeInitialized?.Invoke(theme);
                _themeInitialized = true;
            }
        }

        public static void CallOnThemeInitialized(Action<ITheme> call)
        {
            // A callback registered before a theme is active waits for the first ActivateTheme;
            // one registered afterwards runs at once with the current theme.
            if (Theme == null)
            {
                OnThemeInitialized += call;
            }
            else 
            {
                call.Invoke(Theme);
            }
        }
    }
}

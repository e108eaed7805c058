/*
 * Shows one asset inside the ownership modal: a header with the asset's name and icon, plus one
 * row per ownership set. Each row is an instantiated OwnershipCreationPrefab, kept in a dictionary
 * keyed by its OwnershipSet. Init must run first, because it stores the asset's identity, its type
 * strings, the company names and the two callbacks that the other methods rely on. Rows are added
 * by CreateOwnershipSetUI and are found or removed by ownership set ContentId, and each add or
 * remove invokes the rebuild callback. CreateAssetOwnership builds an AssetOwnership from the
 * stored asset data and uploads it through the portfolio manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Ownership;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    public class AssetOwnershipContent : MonoBehaviour
    {
        public TextMeshProUGUI AssetName;
        public Image AssetIcon;

        /// <summary>
        /// These are filled by Init rather than the Inspector. AssetDataType is converted with
        /// GetDataType only when an ownership is built.
        /// </summary>
        [HideInInspector] public string AssetDataType;
        [HideInInspector] public string AssetContentType;
        [HideInInspector] public Guid AssetId;

        public Transform TransformContentOwnership;
        public Button ButtonAddOwnership;
        public Button RemoveAssetButton;
        
        [SerializeField] private OwnershipCreationPrefab ownershipCreationPrefabPrefab;
        [SerializeField] private Image _backgroundImage;

        /// <summary>
        /// This is kept only to be handed back through GetCompanyNames.
        /// </summary>
        private string[] _companyNames;

        /// <summary>
        /// Invoked with AssetId just before this object destroys itself in DeleteAsset.
        /// </summary>
        private System.Action<Guid> _onDeleteAsset;
        /// <summary>
        /// Passed to every row and invoked after each row add or remove so the layout can refresh.
        /// It may be null, which is why every call uses ?.Invoke.
        /// </summary>
        private Action _rebuildUI;
        
        /// <summary>
        /// CreateOwnershipSetUI checks for an existing row with the dictionary's own key lookup,
        /// while delete and GetOwnershipRow match rows by ContentId.
        /// </summary>
        private Dictionary<OwnershipSet, OwnershipCreationPrefab> _currentOwnerships = new Dictionary<OwnershipSet, OwnershipCreationPrefab>();

        public void Init(Guid assetId, string assetName, Sprite assetIcon, string assetType, string dataType,
            string[] companyNames, Action<Guid> onDeleteAsset, Action rebuildUI)
        {
            AssetId = assetId;
            AssetName.text = assetName;
            AssetContentType = assetType;
            AssetDataType = dataType;
            _companyNames = companyNames;
            _onDeleteAsset = onDeleteAsset;
            _rebuildUI = rebuildUI;
            
            AssetIcon.sprite = assetIcon;

            RemoveAssetButton.onClick.AddListener(DeleteAsset);
            // Unsubscribed in OnDestroy, so the static event stops calling this component once it
            // is gone.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
            // Styles the component right away with the current theme, because the event only fires
            // on later changes.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        public string[] GetCompanyNames()
        {
            return _companyNames;
        }

        public void CreateOwnershipSetUI(OwnershipSet ownershipSet, PermissionOwnershipSet permissions)
        {
            // A set that is already present is ignored, so no duplicate row is created and no
            // rebuild runs.
            if (_currentOwnerships.ContainsKey(ownershipSet))
            {
                // AssetOwnershipsUI already contains ownership
                return;
            }

            OwnershipCreationPrefab creator = Instantiate(ownershipCreationPrefabPrefab, TransformContentOwnership);
            // Each new row gets a fresh Guid and starts with an empty licensee list.
            creator.Init(this, ownershipSet, permissions, Guid.NewGuid(), new List<GenericLicensee>(), _rebuildUI);

            _currentOwnerships.Add(ownershipSet, creator);
            _rebuildUI?.Invoke();
        }

        public void DeleteOwnershipSetUI(OwnershipSet ownershipSetToDelete)
        {
            // Matching by ContentId lets a different OwnershipSet instance with the same ContentId
            // still find its row. FirstOrDefault returns a default pair with a null Key when
            // nothing matches.
            KeyValuePair<OwnershipSet, OwnershipCreationPrefab> ownershipSetToRemove = _currentOwnerships.FirstOrDefault(kvp => kvp.Key.ContentId == ownershipSetToDelete.ContentId);

            // A null Key means no match, so nothing is destroyed and no rebuild happens.
            if (ownershipSetToRemove.Key != null)
            {
                _currentOwnerships.Remove(ownershipSetToRemove.Key);
                Destroy(ownershipSetToRemove.Value.gameObject);
                _rebuildUI?.Invoke();
            }
        }

        public void CreateAssetOwnership(Guid ownershipContentId, DataProvider newOwnershipProvider, OwnershipSet ownershipSet, List<GenericLicensee> licensees)
        {
            // The audit entry records the current user's tenant id and the local time.
            AuditInfo auditInfo = new AuditInfo(AppManagers.SessionManager.Instance.CurrentUserTenantId.ToString(), DateTime.Now);
            AssetOwnership ownership = new AssetOwnership(AssetContentType,AssetId, AssetDataType.GetDataType(), AssetName.text, newOwnershipProvider, ownershipSet.ContentId, licensees, auditInfo, ownershipContentId);
            ownership.AssignParentSet(ownershipSet);
            // The callback only logs: the returned id on success, or the error text on failure.
            // Nothing in this component changes with the result.
            DataManagerFactory.GetPortfolioManager().UploadAssetOwnership(ownership, (guid, createdSuccessfully, arg3) =>
            {
                if (createdSuccessfully)
                {
                    Debug.Log($"Successfully created new AssetOwnership with ContentId: {guid}");
                } else
                {
                    Debug.LogError($"Failed to create AssetOwnership for asset '{AssetName.text}'. Error: {arg3}");
                }
            });
        }

        public OwnershipCreationPrefab GetOwnershipRow(Guid ownershipSetContentId)
        {
            // Linear scan by ContentId. It returns null and logs a warning when no row matches.
            foreach (var kvp in _currentOwnerships)
            {
                if (kvp.Key.ContentId == ownershipSetContentId)
                {
                    return kvp.Value;
                }
            }
            
            Debug.LogWarning($"Ownership set contentId '{ownershipSetContentId}' not found for asset '{AssetName.text}'.");
            return null;
        }
        
        private void DeleteAsset()
        {
            // The owner is told first, with the asset id, and then the whole object is destroyed,
            // which also runs OnDestroy.
            _onDeleteAsset?.Invoke(AssetId);
            Destroy(gameObject);
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        private void SetTheme(IUiStyle style)
        {
            AssetName.StyleText(TextType.Header2);
            ButtonAddOwnership.StyleButton(style, SelectableStyle.Standard, true);
            RemoveAssetButton.StyleButton(style, SelectableStyle.Icon, true);

            AssetIcon.color = style.IconColor;
            _backgroundImage.color = style.UiDropShadowColor;
        }

        private void OnDestroy()
        {
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }
    }
}

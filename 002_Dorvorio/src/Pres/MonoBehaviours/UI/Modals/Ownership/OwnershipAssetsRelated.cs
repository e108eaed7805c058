using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    /// <summary>
    /// One group in the ownership editor's affected-assets panel: the owning asset's name over a
    /// row (icon and name) for each asset it owns.
    /// </summary>
    public class OwnershipAssetsRelated : MonoBehaviour
    {
        [SerializeField] private TMP_Text _header;
        [SerializeField] private RectTransform _content;

        public void Init(Guid parentAssetId, List<IMapObjectIdentifier> ownedAssets, IconTextItem rowPrefab)
        {
            var parent = ContentManager.Instance.FindMapObject(parentAssetId);
            _header.text = parent != null ? parent.NameRef : parentAssetId.ToString();

            foreach (Transform child in _content)
            {
                Destroy(child.gameObject);
            }

            foreach (var asset in ownedAssets)
            {
                Instantiate(rowPrefab, _content).Init(asset.Sprite, asset.NameRef);
            }
        }
    }
}

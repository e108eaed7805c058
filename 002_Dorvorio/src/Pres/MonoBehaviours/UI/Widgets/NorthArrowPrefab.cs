/*
 * Holds the scene objects of the 3D north-arrow graphic and colours them from a UI style. Init
 * must run before SetTheme: it caches the arrow model's first two materials, and SetTheme writes
 * colours to them. It also recolours the shared materials of the four letter meshes. Those shared
 * materials are assets, so the letter colours reach every renderer that uses them.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
  public class NorthArrowPrefab : MonoBehaviour
    {
        [SerializeField] public Camera RenderCam;
        [SerializeField] public SpriteRenderer FadeSprite;
        [SerializeField] public SpriteRenderer BgSprite;
        [SerializeField] public MeshRenderer ArrowModel;
        [SerializeField] public SpriteRenderer SoftRing;
        [SerializeField] public MeshRenderer North;
        [SerializeField] public MeshRenderer South;
        [SerializeField] public MeshRenderer East;
        [SerializeField] public MeshRenderer West;
        [SerializeField] public SpriteRenderer TaggedLine;
        [SerializeField] public SpriteRenderer Needle;

        private Material _arrowUpMaterial;
        private Material _arrowDownMaterial;

        private NorthArrowCamera _rotationComponent;

        public void Init(IUiStyle style)
        {
            SetReferences();
            SetTheme(style);
        }

        private void SetReferences()
        {
            _rotationComponent = GetComponentInChildren<NorthArrowCamera>();
            
            // Reading Renderer.materials gives this renderer its own material instances, so the
            // arrow colours stay local to ArrowModel. The model needs at least two materials, or
            // indexing [1] throws.
            Material[] materials = ArrowModel.materials;
            _arrowUpMaterial = materials[0];
            _arrowDownMaterial = materials[1];
        }

        public void SetTheme(IUiStyle style)
        {
            _arrowUpMaterial.color = style.IconColor;
            _arrowDownMaterial.color = style.UiActivePrimary;
            // sharedMaterial edits the material asset itself rather than a per-renderer copy.
            North.sharedMaterial.color = style.UiActivePrimary;
            South.sharedMaterial.color = style.IconColor;
            East.sharedMaterial.color = style.IconColor;
            West.sharedMaterial.color = style.IconColor;
        }
    }
}

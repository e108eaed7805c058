/*
 * Swaps the eight material slots of the attached SkinnedMeshRenderer between a detailed set and a
 * stylized set, flipping isDetailed after each swap.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map
{
    public class WorldMapPrefab : MonoBehaviour
    {
        public Material[] detailMaterials;
        public Material[] stylizedMaterials;
        public bool isDetailed;

        /// <summary>
        /// isDetailed picks the set this call applies and then flips: true applies the detail
        /// materials and leaves the flag false. Both arrays and the renderer need at least eight
        /// entries.
        /// </summary>
        public void SwitchMapType()
        {
            if (isDetailed)
            {
                // Renderer.materials returns a copy, so the array is edited and then assigned back
                // to take effect.
                var mats = GetComponent<SkinnedMeshRenderer>().materials;
                mats[0] = detailMaterials[0];
                mats[1] = detailMaterials[1];
                mats[2] = detailMaterials[2];
                mats[3] = detailMaterials[3];
                mats[4] = detailMaterials[4];
                mats[5] = detailMaterials[5];
                mats[6] = detailMaterials[6];
                mats[7] = detailMaterials[7];

                GetComponent<SkinnedMeshRenderer>().materials = mats;
            }
            else
            {
                var mats = GetComponent<SkinnedMeshRenderer>().materials;
                mats[0] = stylizedMaterials[0];
                mats[1] = stylizedMaterials[1];
                mats[2] = stylizedMaterials[2];
                mats[3] = stylizedMaterials[3];
                mats[4] = stylizedMaterials[4];
                mats[5] = stylizedMaterials[5];
                mats[6] = stylizedMaterials[6];
                mats[7] = stylizedMaterials[7];

                GetComponent<SkinnedMeshRenderer>().materials = mats;
            }

            isDetailed = !isDetailed;
        }
    }
}

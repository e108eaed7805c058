/*
 * Groups inspector-assigned textures: three loading icon textures and one texture for dotted line
 * rendering in the world.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class ImageContainer : MonoBehaviour
    {
        [Header("Mapbox:")] 
        public Texture2D LoadingIconOne;
        public Texture2D LoadingIconTwo;

        public Texture2D LoadingIconClean;

        [Header("World sprites:")] 
        public Texture2D DottedLineRendererTex;
    }
}

/*
 * Point visualizer that draws an icon through its mesh material: setting Icon cuts the sprite out
 * of its sheet into a texture and assigns it to the material's "_icon" property.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
  public class PointObject : MapObjectVisualizerPart
  {
    private const string _textureKey = "_icon";

    public Sprite Icon
    {
      set =>
        Renderer.material.SetTexture(_textureKey, GameObjectExtensions.GenerateSubTextureFromSpriteSheet(value));
    }
  }
}

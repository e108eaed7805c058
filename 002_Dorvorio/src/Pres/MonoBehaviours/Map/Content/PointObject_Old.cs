/*
 * Sprite-based point marker that creates a "Sprite" child on first use, with a "Shadow" child
 * under it. The shadow is tinted half-transparent black and offset slightly. Init places the
 * marker on the XZ plane and applies one sprite to both renderers.
 */
using System;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  [RequireComponent(typeof(BoxCollider))]
  public class PointObject_Old : MonoBehaviour, IVisualizerObject
  {
    public Vector3 CenterPoint { get; private set; }
    private SpriteRenderer _spriteRenderer;
    private GameObject _spriteChild;
    private SpriteRenderer _shadowRenderer;
    /// <summary>
    /// The offset is local to the sprite child, because the shadow is parented under it.
    /// </summary>
    private static Vector3 ShadowOffset => new Vector3(0.05f, -0.03f, 0.01f);

    private SpriteRenderer SpriteRenderer
    {
      get
      {
        if (_spriteRenderer == null)
        {
          _spriteChild = transform.AddChildObject("Sprite");
          _spriteChild.transform.localPosition = Vector3.zero;
          _spriteRenderer = _spriteChild.AddComponent<SpriteRenderer>();
        }

        return _spriteRenderer;
      }
    }

    private SpriteRenderer ShadowRenderer
    {
      get
      {
        if (_shadowRenderer == null)
        {
          // Creating the shadow goes through SpriteRenderer, so this also creates the sprite child
          // when it does not exist yet.
          _shadowRenderer = SpriteRenderer.AddChildObject("Shadow").AddComponent<SpriteRenderer>();
          _shadowRenderer.color = new Color(0, 0, 0, 0.5f);
          _shadowRenderer.transform.localPosition = ShadowOffset;
        }

        return _shadowRenderer;
      }
    }

    private Sprite Sprite
    {
      get => SpriteRenderer.sprite;
      set
      {
        SpriteRenderer.sprite = value;
        ShadowRenderer.sprite = value;
      }
    }

    public void Init(Vector2 worldPosV2, Sprite sprite, Color spriteColor)
    {
      CenterPoint = worldPosV2;
      // The 2D y becomes the z axis at height 0; for example, (3, 7) gives local position (3, 0,
      // 7).
      transform.localPosition = new Vector3(CenterPoint.x, 0, CenterPoint.y);
      Sprite = sprite;
      SpriteRenderer.color = spriteColor;
    }

    public void SetSelected(bool selected)
    {
      throw new NotImplementedException();
    }
  }
}

using UnityEngine;

public class SpriteScaler : MonoBehaviour
{
  public float targetWidthInUnits = 1.8f; // Target width in world units
  public float targetHeightInUnits = 1.8f; // Target height in world units

  /// <summary>
  /// Scales uniformly so the sprite fits inside the target box without distortion.
  /// </summary>
  void Start()
  {
    // Get the sprite renderer component
    var spriteRenderer = GetComponent<SpriteRenderer>();
    if (spriteRenderer == null)
    {
      Debug.LogError("SpriteRenderer not found on the object!");
      return;
    }

    // Get the current sprite
    var sprite = spriteRenderer.sprite;

    // Calculate sprite dimensions in units
    var currentWidthInUnits = sprite.rect.width / sprite.pixelsPerUnit;
    var currentHeightInUnits = sprite.rect.height / sprite.pixelsPerUnit;

    // Calculate the scale needed to fit within the target size
    var scaleX = targetWidthInUnits / currentWidthInUnits;
    // Example: a 360 px sprite at 100 ppu is 3.6 units wide, so scale is 1.8 / 3.6 = 0.5.
    var scaleY = targetHeightInUnits / currentHeightInUnits;

    // Use the smaller scale to ensure it fits within the target size
    var scale = Mathf.Min(scaleX, scaleY);

    // Apply the scale to the transform
    transform.localScale = new Vector3(scale, scale, scale);
  }
}

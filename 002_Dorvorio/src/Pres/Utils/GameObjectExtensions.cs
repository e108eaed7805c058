using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers for game objects and their components.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The object's component of the type, added first if the object has none.
        /// </summary>
        public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The component of the type on the component's object, added first if there is none.
        /// </summary>
        public static T EnsureComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.EnsureComponent<T>();
        }

        /// <summary>
        /// Creates an empty object with the name as the last child of the component's object, at
        /// the parent's origin and on its layer.
        /// </summary>
        public static GameObject AddChildObject(this Component parent, string name)
        {
            var child = new GameObject(name);
            child.layer = parent.gameObject.layer;
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Creates an empty object with the name as the last child of the object, at its origin
        /// and on its layer.
        /// </summary>
        public static GameObject AddChildObject(this GameObject parent, string name)
        {
            return parent.transform.AddChildObject(name);
        }

        /// <summary>
        /// Destroys the object's component of the type if it has one; true when one was found.
        /// </summary>
        public static bool TryRemoveComponent<T>(this GameObject gameObject) where T : Component
        {
            if (gameObject == null) return false;
            var component = gameObject.GetComponent<T>();
            if (component == null) return false;
            Object.Destroy(component);
            return true;
        }

        /// <summary>
        /// Destroys the component of the type on the component's object, if there is one; true when
        /// one was found.
        /// </summary>
        public static bool TryRemoveComponent<T>(this Component component) where T : Component
        {
            return component != null && component.gameObject.TryRemoveComponent<T>();
        }

        /// <summary>
        /// The reciprocal, 1 / value (0.5 gives 2).
        /// </summary>
        public static float Inverse(this float value)
        {
            return 1f / value;
        }

        /// <summary>
        /// Copies the sprite's area of its (sprite sheet) texture into a texture of its own; null
        /// for a null sprite.
        /// </summary>
        public static Texture2D GenerateSubTextureFromSpriteSheet(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return null;
            var rect = sprite.textureRect;
            int x = Mathf.RoundToInt(rect.x), y = Mathf.RoundToInt(rect.y);
            int width = Mathf.RoundToInt(rect.width), height = Mathf.RoundToInt(rect.height);
            var texture = new Texture2D(width, height);
            texture.SetPixels(sprite.texture.GetPixels(x, y, width, height));
            texture.Apply();
            return texture;
        }
    }
}

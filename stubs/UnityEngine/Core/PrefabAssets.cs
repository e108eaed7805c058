// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Prefabs made in code (Unity loads them from asset files): a prefab root is active but not in the scene, so its
    /// scripts get no messages and the Find calls do not see it; Object.Instantiate copies it into the scene.
    /// </summary>
    public static class PrefabAssets
    {
        /// <summary>A new prefab root with the given components (a RectTransform one when asked).</summary>
        public static GameObject Create(string name, params Type[] components)
        {
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            GameObject go = new GameObject(name, rect);
            go.m_IsAsset = true;
            go.m_ActiveInHierarchy = false;
            if (components != null)
            {
                foreach (Type t in components)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) go.AddComponent(t);
            }
            return go;
        }

        /// <summary>Whether the object is (part of) a prefab asset.</summary>
        public static bool IsAsset(GameObject go) => go != null && go.IsAssetPart;
    }
}

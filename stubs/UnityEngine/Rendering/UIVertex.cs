// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
namespace UnityEngine
{
    /// <summary>A vertex of a UI mesh.</summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        /// <summary>A white vertex at the origin facing -z.</summary>
        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector4.zero,
            uv1 = Vector4.zero,
            uv2 = Vector4.zero,
            uv3 = Vector4.zero
        };
    }

    /// <summary>Where text sits in its rectangle.</summary>
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    /// <summary>Horizontal overflow of text.</summary>
    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    /// <summary>Vertical overflow of text.</summary>
    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }
}

using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers
{
    /// <summary>
    /// Keeps the dots of a tiled (dotted) line evenly spaced: the texture repeats once per line
    /// width along the line's length.
    /// </summary>
    public class UniformDottedLine : MonoBehaviour
    {
        private LineRenderer _line;

        private LineRenderer Line => _line ??= GetComponent<LineRenderer>();

        private void LateUpdate() => Refresh();

        /// <summary>Sets the texture tiling for the line's current length and width.</summary>
        public void Refresh()
        {
            if (Line == null || Line.positionCount < 2)
            {
                return;
            }
            float length = 0f;
            for (int i = 1; i < Line.positionCount; i++)
            {
                length += Vector3.Distance(Line.GetPosition(i - 1), Line.GetPosition(i));
            }
            if (Line.loop)
            {
                length += Vector3.Distance(Line.GetPosition(Line.positionCount - 1), Line.GetPosition(0));
            }
            float width = Mathf.Max(1e-6f, Line.widthMultiplier * Line.startWidth);
            var material = Line.material;
            if (material != null)
            {
                material.mainTextureScale = new Vector2(length / width, 1f);
            }
        }
    }
}

/*
 * Mesh effect that draws a soft shadow under a UI graphic by stacking several faded, offset copies
 * of its vertices. ModifyMesh reads the triangle stream and runs one pass per step. Each pass
 * turns the current originals into a shadow layer and appends fresh unchanged copies, so the
 * output holds every shadow layer first and the untouched geometry last, drawn on top. The
 * property setters mark the graphic's vertices dirty so the mesh is rebuilt with the new settings.
 */
using System.Collections.Generic;
using UnityEngine_Core_Utility = Dorvorio.Unity_UI.UnityEngine_Core_Utility;
using UnityEngine;
using UnityEngine.UI;
using UIVertex = UnityEngine.UIVertex;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    [AddComponentMenu("UI/Effects/SoftShadow", 32)]
    public class SoftShadow : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0.0f, 0.0f, 0f, 0.1f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(0f, 0f);

        [SerializeField]
        private Vector2 m_EffectPosition = new Vector2(2f, -2f);

        [SerializeField]
        private int m_EffectSteps = 4;

        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        public Color effectColor
        {
            get => m_EffectColor;
            set
            {
                m_EffectColor = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set
            {
                if (m_EffectDistance == value)
                    return;

                m_EffectDistance = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectPosition
        {
            get => m_EffectPosition;
            set
            {
                if (m_EffectPosition == value)
                    return;

                m_EffectPosition = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public int effectSteps
        {
            get => m_EffectSteps;
            set
            {
                if (m_EffectSteps == value)
                    return;

                // Steps are clamped to -10..10 before storing; zero or negative steps make
                // ModifyMesh add no shadow layers. The early return compares against the unclamped
                // value.
                m_EffectSteps = Mathf.Max(Mathf.Min(10, value), -10);
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, Vector2 effectDistance, Vector2 effectPosition, int effectSteps, int currentStep)
        {
            // Capacity is grown once to fit all appended copies, so the Add calls below do not
            // reallocate inside the loop.
            var neededCapacity = verts.Count + end - start;
            if (verts.Capacity < neededCapacity)
                verts.Capacity = neededCapacity;

            for (var i = start; i < end; ++i)
            {
                // The unchanged vertex is appended to the end, and the slot it came from is
                // rewritten as the shadow vertex.
                var vt = verts[i];
                verts.Add(vt);

                Vector2 v = vt.position;
                v.x *= 1 + effectDistance.x / RectTr.rect.width * (currentStep / effectSteps);
                v.y *= 1 + effectDistance.y / RectTr.rect.height * (currentStep / effectSteps);

                // The offset shrinks with each step: with the default (2, -2), step 1 moves by (2,
                // -2), step 2 by (1, -1) and step 4 by (0.5, -0.5).
                v += effectPosition / currentStep;

                vt.position = v;
                // Each layer gets the color's alpha divided by the step count, rounded down to a
                // whole number; alpha 100 over 4 steps gives 25 per layer.
                var newColor = new Color32(color.r, color.g, color.b, (byte) (color.a / effectSteps));
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, Vector2 effectDistance, Vector2 effectPosition, int effectSteps, int currentStep)
        {
            ApplyShadowZeroAlloc(verts, color, start, end, effectDistance, effectPosition, effectSteps, currentStep);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            // An inactive effect leaves the mesh unchanged.
            if (!IsActive())
                return;

            // The vertex list is borrowed from a pool and released once the mesh has been rebuilt
            // from it.
            var output = UnityEngine_Core_Utility.ListPool<UIVertex>.Get();
            vh.GetUIVertexStream(output);

            var count = output.Count;
            for (var i = 1; i <= effectSteps; ++i)
            {
                // Each pass processes only the original vertices, which the previous pass moved
                // to the end of the list, so one copy is added per step.
                ApplyShadow(output, effectColor, output.Count - count, output.Count, effectDistance, effectPosition, effectSteps, i);
            }

            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
            UnityEngine_Core_Utility.ListPool<UIVertex>.Release(output);
        }
    }
}

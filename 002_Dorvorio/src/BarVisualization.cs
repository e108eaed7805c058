/*
 * Holds scene references for one bar: text label, renderer and material.
 */
using TMPro;
using UnityEngine;

namespace Dorvorio
{
    public class BarVisualization : MonoBehaviour
    {
        public TextMeshPro Label;
        public MeshRenderer Bar;
        public Material Material;
    }
}

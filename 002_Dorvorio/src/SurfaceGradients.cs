/*
 * Component exposing an inspector-assigned array of gradients, with no behavior.
 */
using Dorvorio.Surfaces;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio
{
    public class SurfaceGradients : MonoBehaviour
    {
        public Gradient[] gradient;
        
    }
}

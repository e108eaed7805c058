/*
 * Mesh visualizer component with a CenterPoint for IVisualizerObject; SetSelected throws
 * NotImplementedException.
 */
using System;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  public class MeshModelObject : MonoBehaviour, IVisualizerObject
  {
    public Vector3 CenterPoint { get; private set; }

    public void SetSelected(bool selected)
    {
      throw new NotImplementedException();
    }
  }
}

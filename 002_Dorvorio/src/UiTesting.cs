/*
 * Component whose Start method is empty, so attaching it has no effect.
 */
using Dorvorio.IO.LAS;
using Sirenix.OdinInspector;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Sentry;
using static Dorvorio.Debug;
using Sentry.Unity;
using TMPro;


public class UiTesting : MonoBehaviour
{
  public void Start()
  {

  }
}

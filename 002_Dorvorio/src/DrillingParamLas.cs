/*
 * At start, if the log file exists at that asset path, loads the same file as a text resource,
 * parses it with a LasReader built with NaN, and logs the well.
 */
using System.IO;
using Dorvorio.IO.LAS;
using UnityEngine;

public class DrillingParamLas : MonoBehaviour
{
  private string filePath = "Assets/_internalAssets/Resources/drilling-parameter-logs_10_4-1.txt";

  private void Start()
  {
    if (File.Exists(filePath))
    {
      var drillingParamString = Resources.Load("drilling-parameter-logs_10_4-1") as TextAsset;
      var las = new LasReader(double.NaN);
      las.ParseLasFromTextStream(drillingParamString.text);

      Debug.Log(las.Well);
    }
  }

  private void Update()
  { }
}

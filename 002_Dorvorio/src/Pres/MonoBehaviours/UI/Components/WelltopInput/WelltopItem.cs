/*
 * Pairs a welltop name with a Unity colour, both fixed by the constructor; Color is fully
 * qualified because System.Drawing, which has its own Color, is also imported.
 */
using System.Collections.Generic;
using System.Drawing;
using Dorvorio.Core.Utils;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.WellboreData;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.WelltopInput
{
   public class WelltopItem
   {
      public string Name { get; }
      public UnityEngine.Color Color { get; }

      public WelltopItem(string name, UnityEngine.Color color)
      {
         Name = name;
         Color = color;
      }

      public static List<WelltopItem> GetList(IEnumerable<Wellbore> wellbores, bool sharedOnly)
      {
         return null;
      }
   }
}

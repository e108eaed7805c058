/*
 * Point map object for a facility whose FacilityKind, parsed once from the feature's Kind
 * property, picks its sprite through ImageFactory on each read.
 */
using Dorvorio.IO.utils;
using Dorvorio.Pres.Factories;
using Dorvorio.Shared.Models.NOD;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;
using UnityEngine;
using GeoJSON.Net.Feature;
using Dorvorio.Shared.Models.NOD.Facilities;

namespace Dorvorio.Pres.MapObjects
{
  public class Facility : GeoJson.Models.AbstractPointMapObject
  {
    public override DataType DataType { get; } = DataType.Facility;
    public FacilityKind FacilityKind { get; }
    
    public override Sprite Sprite => ImageFactory.GetSpriteByFacilityKind(FacilityKind);

    public Facility(Feature facility, SubLayer layer) : base(facility, layer)
    {
      FacilityKind = ParseFacilityType(facility.TryGetPropertyWithName("Kind"));
    }
    
    /// <summary>
    /// Removes spaces, then parses ignoring case, so "sub Sea" would match a member named SubSea;
    /// an unknown kind makes Enum.Parse throw, and a null kind throws at Replace.
    /// </summary>
    public static FacilityKind ParseFacilityType(string fclKind)
    {
      var provKeyWithoutWhitespace = fclKind.Replace(" ", "");
      return (FacilityKind)System.Enum.Parse(typeof(FacilityKind), provKeyWithoutWhitespace, true);
    }

    protected override void CheckDependencies()
    {

    }
  }
}

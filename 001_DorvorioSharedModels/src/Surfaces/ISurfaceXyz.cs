/*
 * Contract for a point surface stored as parallel X, Y and Z arrays, of which only Z can be
 * replaced. It also holds named per-point attribute arrays, comments, the domain, Z units, datum
 * and UTM zone.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Shared.Models.Surfaces;
using System;

public interface ISurfaceXyz : IPointObject
{
    String Id { get; }
    String Name { get; set; }

    String Description { get; set; }

    Double[] X { get; }
    Double[] Y { get; }

    Double[] Z { get; set; }

    bool HasNegativeZ { get; }

    Domain Domain { get; set; }
    String ZUnits { get; set; }

    String GeodeticDatum { get; }
    int UtmZone { get; }

    String[] AttributeNames { get; }
    void AddAttribute(string attributeName, double[] attributeValues);
    bool RemoveAttribute(string attributeName);
    double[] GetAttribute(string attributeName);

    String[] Comments { get; }
    void AddComment(string comment);
    void ClearComments();
}

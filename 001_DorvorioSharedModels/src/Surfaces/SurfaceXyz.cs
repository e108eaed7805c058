/*
 * Holds a scattered-point surface as parallel X, Y and Z arrays, plus optional per-point attribute
 * arrays and free-text comments. Every constructor call ends in the full constructor. It rejects
 * arrays of unequal length and passes the first point, or NaN when empty, to the PointObject base.
 * After construction the Z setter and AddAttribute keep the rule that every array is as long as X.
 * Name, Description, Domain and ZUnits can be changed later; the id, datum, zone and the X and Y
 * arrays cannot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Shared.Models.GeoJson.Models;
using GeoJSON.Net.Geometry; 

namespace Dorvorio.Shared.Models.Surfaces
{
    /// <summary>
    /// Represents a Surface containing scattered data (X, Y, Z), where each (X, Y, Z) may add one or more
    /// attributes.
    /// </summary>
    [Serializable]
    public class SurfaceXyz : PointObject, ISurfaceXyz
    {

        /// <summary>
        /// One empty array shared by all instances, used by the parameterless constructor and as
        /// the starting value of _z.
        /// </summary>
        private static readonly double[] NoData = new double[0];

        private string _name;
        private string _description;
        /// <summary>
        /// Holds the empty array until the constructor assigns the real data through the Z setter.
        /// </summary>
        private double[] _z = NoData;

        private readonly Dictionary<string, double[]> _attributes;
        private readonly IList<string> _comments;

        /// <summary>
        /// The parameterless constructor passes empty arrays; the main constructor then gives the
        /// base point NaN coordinates.
        /// </summary>
        public SurfaceXyz() : this("Unknown", "Unknown", NoData, NoData, NoData, "Unknown", Domain.Unknown, "Uknown", -1) { }

        /// <summary>
        /// Gives each surface a new GUID string as its id.
        /// </summary>
        public SurfaceXyz(string name, string description, double[] x, double[] y, double[] z, string zUnits,
            Domain domain, string geodeticDatum, int utmZone) : this(Guid.NewGuid().ToString(),
            name, description, x, y, z, zUnits, domain, geodeticDatum, utmZone)
        {
        }

        public SurfaceXyz(string id, string name, string description, double[] x, double[] y, double[] z, string zUnits,
            Domain domain, string geodeticDatum, int utmZone) : base(x.Length > 0 ? x[0] : double.NaN, y.Length > 0 ? y[0] : double.NaN)
        {
            // Checked before anything is assigned. For x, y and z lengths of 3, 3 and 2 the
            // message reports "3, 3 and 2 points".
            if(x.Length != y.Length || y.Length != z.Length) throw new ArgumentException(string.Format("Error: X, Y and Z must have same number of points (now {0}, {1} and {2} points, respectively).",
                                                         x.Length, y.Length, z.Length));
            Id = id;
            _name = name;
            _description = description;
            X = x;
            Y = y;
            // Goes through the Z setter after X is set, so its length check passes and
            // HasNegativeZ is taken from z[0].
            Z = z;
            ZUnits = zUnits;
            Domain = domain;
            GeodeticDatum = geodeticDatum;
            UtmZone = utmZone;

            // Each instance starts with its own empty attribute and comment collections.
            _attributes = new Dictionary<string, double[]>();
            _comments = new List<string>();
        }
        
        public string Id { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                // The constructor writes _name directly, so only later assignments are checked for
                // null or empty.
                if(string.IsNullOrEmpty(value)) throw new ArgumentException("Name cannot be null or empty.");
                _name = value;
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if(string.IsNullOrEmpty(value)) throw new ArgumentException("Description cannot be null or empty.");
                _description = value;
            }
        }

        /// <summary>
        /// Get-only, but the getter returns the stored array, so its elements can still be changed.
        /// </summary>
        public double[] X { get; }

        public double[] Y { get; }

        public double[] Z
        {
            get { return _z; }
            set
            {
                // A new Z must have exactly as many values as X; a different count throws and
                // keeps the old values.
                if(value.Length != X.Length)
                    throw new ArgumentException(
                        string.Format("Z data must be assigned the same number of points as X & Y data ({0} points). ", X.Length) +
                        string.Format("Number of new values: {0}", value.Length));
                _z = value;
                // Only the first value decides: [-10, 5] gives true. An empty array leaves the
                // previous value, which starts as false.
                if(Z.Length != 0) HasNegativeZ = _z[0] < 0.0;
            }
        }

        public bool HasNegativeZ { get; private set; }

        /// <summary>
        /// Properties
        /// </summary>
        public Domain Domain { get; set; }
        public string ZUnits { get; set; }
        public string GeodeticDatum { get; }
        public int UtmZone { get; }

        public string[] AttributeNames
        {
            // Returns a new array of the current keys, in dictionary enumeration order.
            get { return _attributes.Keys.ToArray(); }
        }

        public void AddAttribute(string attributeName, double[] attributeValues)
        {
            if (attributeValues == null) throw new ArgumentNullException("attributeValues");
            if(attributeValues.Length != X.Length)
                throw new ArgumentException(
                    string.Format("Attribute data must be assigned the same number of points as X, Y & Z data ({0} points). ", X.Length) +
                    string.Format("Number of new values: {0}", attributeValues.Length));
            // The indexer replaces an attribute of the same name instead of throwing; a null name
            // throws from the dictionary.
            _attributes[attributeName] = attributeValues;
        }

        public bool RemoveAttribute(string attributeName)
        {
            // Returns false when no attribute has that name.
            return _attributes.Remove(attributeName);
        }

        public double[] GetAttribute(string attributeName)
        {
            double[] value;
            // Returns null when the name is unknown.
            _attributes.TryGetValue(attributeName, out value);
            return value;
        }

        /// <summary>
        /// Comments
        /// </summary>
        public string[] Comments
        {
            // Returns a copy, so callers cannot change the stored list through it.
            get { return _comments.ToArray(); }
        }

        public void AddComment(string comment)
        {
            _comments.Add(comment);
        }

        public void ClearComments()
        {
            _comments.Clear();
        }


        public override string ToString()
        {
            // For example "Top (Meter domain)".
            return _name + " (" + Domain + " domain)";
        }
    }


}

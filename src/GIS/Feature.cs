using System.Collections.Generic;

namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A geometry with its attribute values.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Constructs a feature with no attribute values.
        /// </summary>
        public Feature(IGeometry geometry)
        {
            Geometry = geometry;
            // Keys are attribute names, and Add throws on a duplicate. The tests read a name left
            // out here back as DBNull.Value.
            AttributeValues = new Dictionary<string, object>();
        }

        /// <summary>
        /// The geometry of the feature.
        /// </summary>
        public IGeometry Geometry { get; }

        /// <summary>
        /// The attribute values of the feature, by attribute name.
        /// </summary>
        public Dictionary<string, object> AttributeValues { get; }
    }
}

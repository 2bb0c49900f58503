// Stand-in for NetTopologySuite 1.x (not served here): the members that are called.
using System.Collections.Generic;
using GeoAPI.Geometries;

namespace GisSharpBlog.NetTopologySuite.Features
{
    /// <summary>
    /// The attribute values of a feature, by name.
    /// </summary>
    public class AttributesTable
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Adds an attribute value.
        /// </summary>
        public void AddAttribute(string attributeName, object attributeValue)
        {
            Values.Add(attributeName, attributeValue);
        }
    }

    /// <summary>
    /// A geometry with its attribute values.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Constructs a feature.
        /// </summary>
        public Feature(IGeometry geometry, AttributesTable attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        /// <summary>
        /// This is internal and read-only in this stub, unlike NetTopologySuite, where it is public
        /// and settable.
        /// </summary>
        internal IGeometry Geometry { get; }

        internal AttributesTable Attributes { get; }
    }
}

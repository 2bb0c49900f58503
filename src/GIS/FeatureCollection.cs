using System.Collections.Generic;

namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A named collection of features sharing the same attributes.
    /// </summary>
    public class FeatureCollection<TId>
    {
        /// <summary>
        /// Constructs an empty feature collection.
        /// </summary>
        public FeatureCollection(TId id, string name, IDictionary<string, object> metadata)
        {
            Id = id;
            Name = name;
            // Features and Attributes are never replaced, so callers fill them in place.
            Features = new List<Feature>();
            Attributes = new List<Attribute>();
            // The entries are copied, so later changes to the caller's dictionary do not reach
            // this collection. Null gives an empty dictionary.
            Metadata = metadata == null ? new Dictionary<string, object>() : new Dictionary<string, object>(metadata);
        }

        /// <summary>
        /// The identifier of the collection.
        /// </summary>
        public TId Id { get; }

        /// <summary>
        /// The name of the collection.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The features of the collection.
        /// </summary>
        public List<Feature> Features { get; }

        /// <summary>
        /// The attributes of the collection's features.
        /// </summary>
        public List<Attribute> Attributes { get; }

        /// <summary>
        /// The metadata of the collection, such as "Projection".
        /// </summary>
        public Dictionary<string, object> Metadata { get; }
    }
}

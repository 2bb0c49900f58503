using System.Collections.Generic;

namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A repository of feature collections.
    /// </summary>
    public abstract class BaseGisRepository<TId>
    {
        /// <summary>
        /// Returns whether a feature collection with the identifier exists.
        /// </summary>
        public abstract bool Contains(TId id);

        /// <summary>
        /// Gets the feature collection with the identifier.
        /// </summary>
        public abstract Maybe<FeatureCollection<TId>> Get(TId id);

        /// <summary>
        /// Gets all feature collections.
        /// </summary>
        public abstract IEnumerable<FeatureCollection<TId>> GetAll();

        /// <summary>
        /// Gets the feature collection, with or without its associations.
        /// </summary>
        public abstract Maybe<FeatureCollection<TId>> Get(TId id, bool associations);

        /// <summary>
        /// Gets the feature collection, with the features that match the filter.
        /// </summary>
        public abstract Maybe<FeatureCollection<TId>> Get(TId id, IEnumerable<QueryCondition> filter, bool associations);

        /// <summary>
        /// Returns whether the feature collection has the attribute.
        /// </summary>
        public abstract bool ContainsAttribute(TId id, string name);
    }
}

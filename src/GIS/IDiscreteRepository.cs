using System.Collections.Generic;

namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A repository of entities read one by one.
    /// </summary>
    public interface IDiscreteRepository<T, TId>
    {
        /// <summary>
        /// Returns whether an entity with the identifier exists.
        /// </summary>
        bool Contains(TId id);

        /// <summary>
        /// Gets the entity with the identifier.
        /// </summary>
        Maybe<T> Get(TId id);

        /// <summary>
        /// Gets all entities.
        /// </summary>
        IEnumerable<T> GetAll();
    }
}

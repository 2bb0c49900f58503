namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A repository whose entities can be added, updated and removed.
    /// </summary>
    public interface IUpdatableRepository<T, TId>
    {
        /// <summary>
        /// Adds an entity.
        /// </summary>
        void Add(T entity);

        /// <summary>
        /// Replaces an entity.
        /// </summary>
        void Update(T entity);

        /// <summary>
        /// Removes the entity with the identifier.
        /// </summary>
        void Remove(TId id);
    }
}

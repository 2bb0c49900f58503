namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A value that may be absent.
    /// </summary>
    public struct Maybe<T>
    {
        internal Maybe(T value)
        {
            Value = value;
            // For a non-nullable value type this is always true, so zero still counts as present.
            HasValue = value != null;
        }

        /// <summary>
        /// Whether a value is present.
        /// </summary>
        public bool HasValue { get; }

        /// <summary>
        /// The value, when present.
        /// </summary>
        public T Value { get; }
    }
}

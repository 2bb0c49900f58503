namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// Makes maybes.
    /// </summary>
    public static class Maybe
    {
        /// <summary>
        /// Returns a maybe without value.
        /// </summary>
        public static Maybe<T> Empty<T>()
        {
            // This is the default struct, so HasValue is false and Value is default(T).
            return new Maybe<T>();
        }

        /// <summary>
        /// Returns a maybe of the value, empty when null.
        /// </summary>
        public static Maybe<T> ToMaybe<T>(this T value)
        {
            // The constructor's null check makes a null value give an empty maybe.
            return new Maybe<T>(value);
        }
    }
}

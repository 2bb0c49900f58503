namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// How a query condition compares a value.
    /// </summary>
    public enum QueryOperator
    {
        /// <summary>
        /// The value equals the condition's value.
        /// </summary>
        IsEqual,

        /// <summary>
        /// The value differs from the condition's value.
        /// </summary>
        IsNotEqual
    }
}

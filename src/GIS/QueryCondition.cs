namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A condition on an attribute value.
    /// </summary>
    public class QueryCondition
    {
        /// <summary>
        /// Constructs a query condition.
        /// </summary>
        public QueryCondition(string item, QueryOperator queryOperator, object value)
        {
            // The tests show the repository accepting only IsEqual, and a filter with several
            // conditions keeps a feature when any one of them holds.
            Item = item;
            QueryOperator = queryOperator;
            Value = value;
        }

        /// <summary>
        /// The name of the attribute.
        /// </summary>
        public string Item { get; }

        /// <summary>
        /// The comparison.
        /// </summary>
        public QueryOperator QueryOperator { get; }

        /// <summary>
        /// The value compared with.
        /// </summary>
        public object Value { get; }
    }
}

using System;

namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// An attribute (column) of a feature collection.
    /// </summary>
    public class Attribute
    {
        /// <summary>
        /// Constructs an attribute.
        /// </summary>
        public Attribute(string name, Type dataType, int length)
        {
            Name = name;
            DataType = dataType;
            // Length is stored as given, but the tests read columns back with widths of their own,
            // such as 254 for strings.
            Length = length;
        }

        /// <summary>
        /// The name of the attribute.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The type of the attribute's values.
        /// </summary>
        public Type DataType { get; }

        /// <summary>
        /// The length of the attribute's values.
        /// </summary>
        public int Length { get; }
    }
}

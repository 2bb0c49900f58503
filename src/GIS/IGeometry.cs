namespace LANNOLOR.Services.GIS
{
    /// <summary>
    /// A geometry.
    /// </summary>
    public interface IGeometry
    {
        /// <summary>
        /// Returns the well-known binary of the geometry.
        /// </summary>
        byte[] AsBinary();
    }
}

// Stand-in for GeoAPI (not served here): the member that is called.
namespace GeoAPI.Geometries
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

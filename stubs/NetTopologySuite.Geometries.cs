// Stand-in for NetTopologySuite 1.x (not served here): the members that are called, on NetTopologySuite 2.
using GeoAPI.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    /// <summary>
    /// Creates geometries.
    /// </summary>
    public class GeometryFactory : global::NetTopologySuite.Geometries.GeometryFactory
    {
    }

    /// <summary>
    /// A geometry.
    /// </summary>
    public class Geometry : IGeometry
    {
        internal Geometry(global::NetTopologySuite.Geometries.Geometry inner)
        {
            Inner = inner;
        }

        internal global::NetTopologySuite.Geometries.Geometry Inner { get; }

        /// <summary>
        /// Returns the well-known binary of the geometry.
        /// </summary>
        public byte[] AsBinary()
        {
            return Inner.AsBinary();
        }
    }
}

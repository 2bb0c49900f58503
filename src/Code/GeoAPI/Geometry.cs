using GisSharpBlog.NetTopologySuite.IO;
using LANNOLOR.Services.GIS;

namespace LANNOLOR.Services.Provider.GeoAPI
{
    /// <summary>
    /// Converts geometries between the GIS model and GeoAPI.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// Returns a geometry holding the well-known binary.
        /// </summary>
        public static IGeometry FromWkb(byte[] wkb)
        {
            // The array is kept as given, without parsing or copying, so later changes to it show
            // through AsBinary.
            return new WkbGeometry(wkb);
        }

        /// <summary>
        /// Returns the geometry as a GeoAPI geometry.
        /// </summary>
        public static global::GeoAPI.Geometries.IGeometry ToGeoAPIGeometry(IGeometry geometry)
        {
            // Parses on every call, so malformed binary fails here and not in FromWkb.
            return new WKBReader().Read(geometry.AsBinary());
        }

        private class WkbGeometry : IGeometry
        {
            private readonly byte[] _wkb;

            public WkbGeometry(byte[] wkb)
            {
                _wkb = wkb;
            }

            public byte[] AsBinary()
            {
                return _wkb;
            }
        }
    }
}

// Stand-in for NetTopologySuite 1.x (not served here): the members that are called, on NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Features;
using GisSharpBlog.NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace GisSharpBlog.NetTopologySuite.IO
{
    /// <summary>
    /// Reads well-known binary.
    /// </summary>
    public class WKBReader
    {
        /// <summary>
        /// Reads the well-known binary.
        /// </summary>
        public IGeometry Read(byte[] data)
        {
            return new Geometry(new global::NetTopologySuite.IO.WKBReader().Read(data));
        }
    }

    /// <summary>
    /// The columns of a dBase file.
    /// </summary>
    public class DbaseFileHeader
    {
        /// <summary>
        /// The number of records.
        /// </summary>
        public int NumRecords { get; set; }

        /// <summary>
        /// The columns.
        /// </summary>
        public List<DbaseFieldDescriptor> Fields { get; } = new List<DbaseFieldDescriptor>();

        /// <summary>
        /// The number of columns.
        /// </summary>
        public int NumFields
        {
            get { return Fields.Count; }
        }

        /// <summary>
        /// Adds a column of type C, L, D or N.
        /// </summary>
        public void AddColumn(string fieldName, char fieldType, int fieldLength, int decimalCount)
        {
            DbfField field = fieldType == 'C' ? new DbfCharacterField(fieldName, fieldLength)
                : fieldType == 'L' ? new DbfLogicalField(fieldName, fieldLength)
                : fieldType == 'D' ? new DbfDateField(fieldName, fieldLength)
                : decimalCount > 0 ? new DoubleField(fieldName, fieldLength, decimalCount)
                : new DbfNumericInt64Field(fieldName, fieldLength);
            Fields.Add(new DbaseFieldDescriptor(field));
        }

        private class DoubleField : DbfNumericDoubleField
        {
            public DoubleField(string name, int length, int decimals) : base(name, length, decimals)
            {
            }

            protected override string NumberToString(double number)
            {
                string text = number.ToString("F" + NumericScale, CultureInfo.InvariantCulture);
                return text.Length <= Length ? text : number.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// A column of a dBase file.
    /// </summary>
    public class DbaseFieldDescriptor
    {
        internal DbaseFieldDescriptor(DbfField field)
        {
            Field = field;
        }

        internal DbfField Field { get; }

        /// <summary>
        /// The name of the column.
        /// </summary>
        public string Name
        {
            get { return Field.Name; }
        }

        /// <summary>
        /// The length of the column in characters.
        /// </summary>
        public int Length
        {
            get { return Field.Length; }
        }

        /// <summary>
        /// The type of the column's values.
        /// </summary>
        public Type Type
        {
            get
            {
                return Field.FieldType == DbfType.Character ? typeof(string)
                    : Field.FieldType == DbfType.Logical ? typeof(bool)
                    : Field.FieldType == DbfType.Date ? typeof(DateTime)
                    : Field.NumericScale > 0 ? typeof(double)
                    : Field.Length <= 11 ? typeof(int) : typeof(long);
            }
        }
    }

    /// <summary>
    /// Reads a shapefile record by record.
    /// </summary>
    public class ShapefileDataReader : IDisposable
    {
        private readonly ShapefileReader _reader;

        /// <summary>
        /// Opens the .shp file and the .dbf file beside it.
        /// </summary>
        public ShapefileDataReader(string filename, GeometryFactory geometryFactory)
        {
            _reader = Shapefile.OpenRead(filename, new ShapefileReaderOptions { Factory = geometryFactory });
            foreach (DbfField field in _reader.Fields)
                DbaseHeader.Fields.Add(new DbaseFieldDescriptor(field));
        }

        /// <summary>
        /// The columns of the .dbf file.
        /// </summary>
        public DbaseFileHeader DbaseHeader { get; } = new DbaseFileHeader();

        /// <summary>
        /// The geometry of the current record.
        /// </summary>
        public IGeometry Geometry
        {
            get { return new Geometry(_reader.Geometry); }
        }

        /// <summary>
        /// Moves to the next record, if any.
        /// </summary>
        public bool Read()
        {
            return _reader.Read();
        }

        /// <summary>
        /// Returns the value of column i, DBNull.Value when blank.
        /// </summary>
        public object GetValue(int i)
        {
            DbaseFieldDescriptor field = DbaseHeader.Fields[i];
            object value = field.Field.Value;
            return value == null ? DBNull.Value : Convert.ChangeType(value, field.Type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Closes the files.
        /// </summary>
        public void Dispose()
        {
            _reader.Dispose();
        }
    }

    /// <summary>
    /// Writes features to a .shp, .shx and .dbf file.
    /// </summary>
    public class ShapefileDataWriter
    {
        private readonly string _fileName;

        /// <summary>
        /// Constructs a writer to the path without extension.
        /// </summary>
        public ShapefileDataWriter(string fileName, GeometryFactory geometryFactory)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// The columns of the .dbf file.
        /// </summary>
        public DbaseFileHeader Header { get; set; }

        /// <summary>
        /// Writes the features over any existing files.
        /// </summary>
        public void Write(IList<Feature> featureCollection)
        {
            DbfField[] fields = Header.Fields.Select(descriptor => descriptor.Field).ToArray();
            ShapeType shapeType = featureCollection.Count > 0
                ? Shapefile.GetShapeType(((Geometry)featureCollection[0].Geometry).Inner)
                : ShapeType.Point;
            using (ShapefileWriter writer = Shapefile.OpenWrite(_fileName + ".shp", new ShapefileWriterOptions(shapeType, fields)))
            {
                foreach (Feature feature in featureCollection)
                {
                    writer.Geometry = ((Geometry)feature.Geometry).Inner;
                    foreach (DbfField field in fields)
                    {
                        object value;
                        feature.Attributes.Values.TryGetValue(field.Name, out value);
                        field.Value = value;
                    }
                    writer.Write();
                }
            }
        }
    }
}

/*
 * Reads and writes ESRI shapefiles as feature collections, rooted at a path that is either a
 * single shapefile or a folder searched recursively for .shp files. Every lookup resolves the
 * target file the same way: if the root is an existing file it is used for any id, otherwise the
 * id is combined with the root as a relative path. Reads go through _BuildFeatureCollection, which
 * copies geometry, dBase columns, row values and any .prj projection text into a
 * FeatureCollection. Writes convert features to NetTopologySuite features, build a dBase header
 * from the collection's attribute types, and write the .shp set plus an optional .prj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Services.GIS;
using GisSharpBlog.NetTopologySuite.Features;
using GisSharpBlog.NetTopologySuite.Geometries;
using GisSharpBlog.NetTopologySuite.IO;
using Attribute = LANNOLOR.Services.GIS.Attribute;
using Feature = LANNOLOR.Services.GIS.Feature;

namespace LANNOLOR.Services.Provider.ShapeFile
{
    /// <summary>
    /// A feature repository.
    /// </summary>
    public class FeatureRepository : BaseGisRepository<string>,
        IUpdatableRepository<FeatureCollection<string>, string>,
        IDiscreteRepository<FeatureCollection<string>, string>
    {
        /// <summary>
        /// Widths and decimal counts for dBase columns created by _GetHeader; each type maps to one
        /// length/decimals pair, for example a double becomes a numeric column 18 characters wide
        /// with 8 decimals.
        /// </summary>
        private const int DoubleLength = 18;
        private const int DoubleDecimals = 8;
        private const int IntLength = 11;
        private const int LongLength = 18;
        private const int IntDecimals = 0;
        private const int StringLength = 254;
        private const int StringDecimals = 0;
        private const int BoolLength = 1;
        private const int BoolDecimals = 0;
        private const int DateLength = 8;
        private const int DateDecimals = 0;
        /// <summary>
        /// Root given to the constructor, either a shapefile or a folder; it is never changed, so
        /// every call resolves against the same root.
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Constructs an instance of the shape file repository class.
        /// </summary>
        /// <param name="path">Path to shape file or folder containing shape file.</param>
        public FeatureRepository(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            _path = path;
        }

        /// <summary>
        /// Returns whether or not an entity exists in this repository with the specified identifier.
        /// </summary>
        /// <param name="id">An identifier.</param>
        /// <returns>true if the feature collection exists, false otherwise.</returns>
        public override bool Contains(string id)
        {
            // When the root is an existing file this is true for any id, because the whole
            // repository is that one file.
            return File.Exists(_path) || File.Exists(Path.Combine(_path, id));
        }

        /// <summary>
        /// Gets the feature collection with the specified identifier.
        /// </summary>
        /// <param name="id">An identifier.</param>
        /// <returns>The feature collection or an undefined maybe if no feature collection found with the specified identifier.</returns>
        public override Maybe<FeatureCollection<string>> Get(string id)
        {
            // Resolution order: the root file wins, then root combined with id; null means nothing
            // was found and leads to an empty Maybe.
            string shapeFile = File.Exists(_path)
                ? _path
                : File.Exists(Path.Combine(_path, id))
                    ? Path.Combine(_path, id)
                    : null;

            return shapeFile != null ? _BuildFeatureCollection(shapeFile).ToMaybe() : Maybe.Empty<FeatureCollection<string>>();
        }

        /// <summary>
        /// Gets all feature collections in this repository.
        /// </summary>
        /// <returns>All feature collections in this repository.</returns>
        public override IEnumerable<FeatureCollection<string>> GetAll()
        {
            List<string> shapeFiles = new List<string>();
            // A file root yields exactly one collection; a folder root yields one per .shp file in
            // it and all subfolders.
            if (File.Exists(_path))
                shapeFiles.Add(_path);
            else
                shapeFiles.AddRange(Directory.GetFiles(_path, "*.shp", SearchOption.AllDirectories));
            // ToList builds every collection here, so one unreadable file makes the whole call
            // throw the wrapped "corrupted" exception.
            return shapeFiles.Select(shapeFile => _BuildFeatureCollection(shapeFile)).ToList();
        }

        /// <summary>
        /// Adds a feature collection to the repository.
        /// The add and remove methods are not atomic operations, so if you need to replace an existing entity, use the Update method.
        /// </summary>
        /// <param name="entity">A feature collection.</param>
        public void Add(FeatureCollection<string> entity)
        {
            // The projection comes from the metadata key that _BuildFeatureCollection fills from a
            // .prj file, so a read followed by a write keeps the projection.
            string projection = entity.Metadata.ContainsKey("Projection") ? (string)entity.Metadata["Projection"] : null;
            string path = _path;
            if (Directory.Exists(_path))
            {
                bool isDirectory = (File.GetAttributes(_path) & FileAttributes.Directory) == FileAttributes.Directory;
                // For a folder root the output goes to root combined with the id, e.g. root "data"
                // and id "roads.shp" give "data/roads.shp"; otherwise the root path itself is
                // overwritten.
                path = isDirectory ? Path.Combine(_path, entity.Id) : _path;
            }
            // The writer takes a path without extension, so "data/roads.shp" becomes "data/roads"
            // and the .shp, .shx and .dbf files are created next to each other.
            string shapeFilePathWithoutExt = Path.Combine(Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path));

            List<GisSharpBlog.NetTopologySuite.Features.Feature> netTopologyFeatures = new List<GisSharpBlog.NetTopologySuite.Features.Feature>();
            entity.Features.ForEach(feature =>
                {
                    global::GeoAPI.Geometries.IGeometry geometry = GeoAPI.Geometry.ToGeoAPIGeometry(feature.Geometry);
                    AttributesTable atable = new AttributesTable();
                    foreach (var attr in feature.AttributeValues)
                    {
                        // Only values whose key matches a declared attribute are written; any
                        // other value in the feature is dropped so the rows match the header built
                        // from entity.Attributes.
                        var type = entity.Attributes.Find(x => x.Name == attr.Key);
                        if (type != null)
                            atable.AddAttribute(attr.Key, this._IgnoreNullAttribute(type,attr.Value));
                    }
                    netTopologyFeatures.Add(new GisSharpBlog.NetTopologySuite.Features.Feature(geometry, atable));
                });
            // The header is built from entity.Attributes before Write, so an unsupported attribute
            // type throws an ArgumentException from _GetHeader before any features are written.
            ShapefileDataWriter shapeWriter = new ShapefileDataWriter(shapeFilePathWithoutExt, new GeometryFactory());
            shapeWriter.Header = _GetHeader(entity);
            shapeWriter.Write(netTopologyFeatures);
            // A missing or empty projection writes no .prj; _CreatePrjFile also skips some
            // placeholder projection names.
            if (!string.IsNullOrEmpty(projection))
                _CreatePrjFile(shapeFilePathWithoutExt, projection);
        }

        /// <summary>
        /// Updates a feature collection in the repository.
        /// </summary>
        /// <param name="entity">A feature collection.</param>
        public void Update(FeatureCollection<string> entity)
        {
            // Removing first deletes the old .prj and .cpg files that Add would not overwrite; the
            // old files are already gone when Add starts writing.
            Remove(entity.Id);
            Add(entity);
        }

        /// <summary>
        /// Removes a feature collection from the repository.
        /// </summary>
        /// <param name="id">The identifier of the entity.</param>
        public void Remove(string id)
        {
            // Same resolution as Get; with a file root the id is ignored and that single file set
            // is deleted.
            string shapeFile = File.Exists(_path)
                ? _path
                : File.Exists(Path.Combine(_path, id))
                    ? Path.Combine(_path, id)
                    : null;

            if (!string.IsNullOrEmpty(shapeFile))
            {
                // Every companion file is derived from the same base name, e.g. "data/roads.shp"
                // gives "data/roads.shx", "data/roads.dbf" and so on; each is deleted only if
                // present, so partial sets are handled.
                string shapeFilePathWithoutExt = Path.Combine(Path.GetDirectoryName(shapeFile),
                    Path.GetFileNameWithoutExtension(shapeFile));

                if (File.Exists(shapeFilePathWithoutExt + ".shp"))
                    File.Delete(shapeFilePathWithoutExt + ".shp");
                if (File.Exists(shapeFilePathWithoutExt + ".shx"))
                    File.Delete(shapeFilePathWithoutExt + ".shx");
                if (File.Exists(shapeFilePathWithoutExt + ".dbf"))
                    File.Delete(shapeFilePathWithoutExt + ".dbf");
                if (File.Exists(shapeFilePathWithoutExt + ".prj"))
                    File.Delete(shapeFilePathWithoutExt + ".prj");
                // ReSharper disable once StringLiteralTypo
                if (File.Exists(shapeFilePathWithoutExt + ".cpg"))
                    File.Delete(shapeFilePathWithoutExt + ".cpg");
            }
        }

        /// <summary>
        /// Gets the feature collection with the specified identifier.
        /// </summary>
        /// <param name="id">An identifier.</param>
        /// <param name="associations">If associations are handled or not.</param>
        /// <remarks>Associations are currently ignored.</remarks>
        /// <returns>The feature collection or an undefined maybe if no feature collection found with the specified identifier.</returns>
        public override Maybe<FeatureCollection<string>> Get(string id, bool associations)
        {
            // The associations flag is not used; this behaves exactly like Get(id).
            string shapeFile = File.Exists(_path)
                ? _path
                : File.Exists(Path.Combine(_path, id))
                    ? Path.Combine(_path, id)
                    : null;
            return shapeFile != null ? _BuildFeatureCollection(shapeFile).ToMaybe() : Maybe.Empty<FeatureCollection<string>>();
        }

        /// <summary>
        /// Gets the specified feature collection based on the filter in the repository.
        /// </summary>
        /// <param name="id">An identifier.</param>
        /// <param name="filter">A filter on the attribute values.</param>
        /// <param name="associations">If associations are handled or not.</param>
        /// <returns>The filtered feature collection or an undefined maybe if no feature collection found with the specified identifier.</returns>
        public override Maybe<FeatureCollection<string>> Get(string id, IEnumerable<QueryCondition> filter, bool associations)
        {
            string shapeFile = File.Exists(_path)
                ? _path
                : File.Exists(Path.Combine(_path, id))
                    ? Path.Combine(_path, id)
                    : null;
            // Unlike the other Get overloads, the filter is passed on so rows are dropped while
            // reading rather than afterwards.
            return shapeFile != null ? _BuildFeatureCollection(shapeFile, filter).ToMaybe() : Maybe.Empty<FeatureCollection<string>>();
        }

        /// <summary>
        /// Checks if a column exists in the feature collection.
        /// </summary>
        /// <param name="id">An identifier.</param>
        /// <param name="name">Name of the column.</param>
        /// <returns>true if the column exists, false otherwise.</returns>
        public override bool ContainsAttribute(string id, string name)
        {
            // A null result is passed to the reader unchanged.
            string shapeFile = File.Exists(_path)
                ? _path
                : File.Exists(Path.Combine(_path, id))
                    ? Path.Combine(_path, id)
                    : null;

            try
            {
                using (ShapefileDataReader shapeReader = new ShapefileDataReader(shapeFile, new GeometryFactory()))
                {
                    // Only the dBase header is inspected, and names are compared case-sensitively.
                    return shapeReader.DbaseHeader.Fields.ToList().Exists(r => r.Name == name);
                }
            }
            catch (Exception ex)
            {
                // Every failure, whatever its cause, is rethrown as a plain Exception naming the
                // file and keeping the inner message.
                throw new Exception(string.Format("The file {0} is corrupted, please repair geometry. ({1})", shapeFile, ex.Message));
            }
        }

        /// <summary>
        /// Opens a shapefile, copies its columns and rows into a new collection, optionally keeps
        /// only rows matching a filter, and attaches the .prj text; any exception, including filter
        /// errors, is rewrapped as a "corrupted" message.
        /// </summary>
        private FeatureCollection<string> _BuildFeatureCollection(string fileName, IEnumerable<QueryCondition> filter = null)
        {
            try
            {
                using (ShapefileDataReader shapeReader = new ShapefileDataReader(fileName, new GeometryFactory()))
                {
                    // The id is the file name for a file root and the path relative to the root
                    // for a folder root, e.g. root "data" and file "data/sub/a.shp" give
                    // "sub/a.shp", which Get can combine with the root again to find the same
                    // file.
                    FeatureCollection<string> fc = new FeatureCollection<string>(File.Exists(_path) ? Path.GetFileName(fileName) : Path.GetRelativePath(_path, fileName), Path.GetFileNameWithoutExtension(fileName), null);
                    foreach (DbaseFieldDescriptor dbaseField in shapeReader.DbaseHeader.Fields)
                        fc.Attributes.Add(new Attribute(dbaseField.Name, dbaseField.Type, dbaseField.Length));

                    while (shapeReader.Read())
                    {
                        // Geometry is moved between libraries by writing it to WKB and reading it
                        // back, not by direct conversion.
                        Feature feature = new Feature(GeoAPI.Geometry.FromWkb(shapeReader.Geometry.AsBinary()));
                        // Values are keyed by column name in header order, so every feature
                        // carries one entry per dBase field.
                        for (int i = 0; i < shapeReader.DbaseHeader.NumFields; i++)
                            feature.AttributeValues.Add(shapeReader.DbaseHeader.Fields[i].Name, shapeReader.GetValue(i));

                        bool addFeature = true;
                        // Conditions are combined with OR: a row is kept when any condition
                        // matches, and an empty or null filter keeps every row.
                        if (filter != null && filter.Any())
                        {
                            addFeature = false;
                            foreach (QueryCondition condition in filter)
                            {
                                // Any operator other than IsEqual throws, but only when reached;
                                // conditions after the first match are never checked because of
                                // the break.
                                if (condition.QueryOperator != QueryOperator.IsEqual)
                                    throw new Exception("Only QueryOperator equal allowed");
                                // Values are compared through their string forms, so 5 and "5"
                                // match; a null value or a missing column raises an exception that
                                // is rewrapped below.
                                if (feature.AttributeValues[condition.Item].ToString() ==
                                    condition.Value.ToString())
                                {
                                    addFeature = true;
                                    break;
                                }
                            }
                        }

                        if (addFeature)
                            fc.Features.Add(feature);
                    }

                    // The .prj sits beside the .shp with the same base name; its whole text
                    // becomes the Projection metadata read back by Add.
                    string prjFile = Path.ChangeExtension(fileName, "prj");
                    if (File.Exists(prjFile))
                        fc.Metadata["Projection"] = File.ReadAllText(prjFile);

                    return fc;
                }  
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The file {0} is corrupted, please repair geometry. ({1})", fileName, ex.Message));
            }
        }

        private void _CreatePrjFile(string shapeFilePathWithoutExt, string projectionString)
        {
            // Empty text and the names "NON-UTM" and "Local Coordinates" write no file.
            if (projectionString == "NON-UTM" || string.IsNullOrEmpty(projectionString) || projectionString == "Local Coordinates")
                return;
            string prjFile = shapeFilePathWithoutExt + ".prj";
            // The writer is closed in finally so the file handle is released even if writing
            // throws.
            StreamWriter prjWriter = null;
            try
            {
                prjWriter = new StreamWriter(prjFile);
                prjWriter.Write(projectionString);
            }
            finally
            {
                prjWriter?.Close();
            }
        }

        /// <summary>
        /// Maps each attribute's .NET type to a dBase column: floating point to numeric with
        /// decimals, integers to numeric with no decimals, string to character, bool to logical and
        /// DateTime to date; NumRecords is set from the feature count.
        /// </summary>
        private DbaseFileHeader _GetHeader(FeatureCollection<string> entity)
        {
            DbaseFileHeader header = new DbaseFileHeader {NumRecords = entity.Features.Count};
            foreach (var type in entity.Attributes)
            {
                string name = type.Name;
                var dtType = type.DataType;
                if (dtType == typeof (double) || dtType == typeof (float))
                    header.AddColumn(name, 'N', DoubleLength, DoubleDecimals);
                else if (dtType == typeof (short) || dtType == typeof (ushort) || dtType == typeof (int) || dtType == typeof (uint))
                    header.AddColumn(name, 'N', IntLength, IntDecimals);
                else if (dtType == typeof (long) || dtType == typeof (ulong))
                    header.AddColumn(name, 'N', LongLength, IntDecimals);
                else if (dtType == typeof (string))
                    header.AddColumn(name, 'C', StringLength, StringDecimals);
                else if (dtType == typeof (bool))
                    header.AddColumn(name, 'L', BoolLength, BoolDecimals);
                else if (dtType == typeof (DateTime))
                    header.AddColumn(name, 'D', DateLength, DateDecimals);
                else throw new ArgumentException("Type " + dtType.Name + " not supported");

            }
            return header;
        }

        /// <summary>
        /// Replaces a null or DBNull value with a per-type placeholder so every cell gets a value
        /// of its column's kind; non-null values pass through untouched.
        /// </summary>
        private object _IgnoreNullAttribute(Attribute attr ,object attributeValue)
        {
            object result = attributeValue;
            if (attributeValue == null || attributeValue == DBNull.Value)
            {
                var dataType = attr.DataType;
                if (dataType == typeof (double) || dataType == typeof (float))
                    result = -1e20;
                else if (dataType == typeof (short) || dataType == typeof (int) || dataType == typeof (long))
                    result = int.MinValue;
                else if (dataType == typeof (ushort) || dataType == typeof (uint) || dataType == typeof (ulong))
                    result = 0;
                else if (dataType == typeof (string))
                    result = "";
                else if (dataType == typeof (bool))
                    result = false;
                else if (dataType == typeof (DateTime))
                    result = DateTime.MinValue;
                else
                    throw new ArgumentException("Type " + dataType.Name + " not supported");
            }
            return result;
        }
    }
}

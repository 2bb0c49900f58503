/*
 * Tests FeatureRepository against real files, with each test getting its own temporary folder that
 * is created per instance and deleted in Dispose, since xUnit builds a new class instance for
 * every test. The helpers build features from WKT and name/value pairs. They also build
 * collections whose attributes copy the names and runtime types of the first feature's values with
 * length 0, so the tests show which lengths and types the repository writes. Cases cover round
 * trips, null and missing values, unsupported types, projections without a .prj, filters, nested
 * folders, update and remove, and reading an existing file under data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.Provider.ShapeFile;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xunit;
using Feature = LANNOLOR.Services.GIS.Feature;

namespace LANNOLOR.Services.Tests
{
    public class FeatureRepositoryTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly FeatureRepository _repository;

        public FeatureRepositoryTests()
        {
            _repository = new FeatureRepository(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Takes alternating names and values; an odd count throws at namesAndValues[i + 1].
        /// </summary>
        private static Feature _Feature(string wkt, params object[] namesAndValues)
        {
            Feature feature = new Feature(Provider.GeoAPI.Geometry.FromWkb(new WKTReader().Read(wkt).AsBinary()));
            for (int i = 0; i < namesAndValues.Length; i += 2)
                feature.AttributeValues.Add((string)namesAndValues[i], namesAndValues[i + 1]);
            return feature;
        }

        private static FeatureCollection<string> _Collection(string id, string projection, params Feature[] features)
        {
            FeatureCollection<string> collection = new FeatureCollection<string>(id, id, new Dictionary<string, object> { { "Projection", projection } });
            // Types come from the first feature, so its values must not be null, since GetType on
            // null throws; length 0 leaves the width to the repository.
            foreach (KeyValuePair<string, object> pair in features[0].AttributeValues)
                collection.Attributes.Add(new GIS.Attribute(pair.Key, pair.Value.GetType(), 0));
            collection.Features.AddRange(features);
            return collection;
        }

        private static string _Columns(FeatureCollection<string> collection)
        {
            return string.Join(" ", collection.Attributes.Select(a => a.Name + ":" + a.DataType.Name + ":" + a.Length));
        }

        private static FeatureCollection<string> _Cities()
        {
            // Lyon's code exceeds the int range, which makes the code column Int64; both features
            // carry all six attributes in the same order.
            return _Collection("cities", "GEOGCS[\"WGS 84\"]",
                _Feature("POINT (4.8 45.7)", "name", "Lyon", "people", 513275, "area", 47.87, "capital", true, "founded", new DateTime(1999, 12, 31), "code", 12345678901234L),
                _Feature("POINT (7.2 43.7)", "name", "Nice", "people", 342669, "area", 71.92, "capital", false, "founded", DateTime.Today, "code", 1L));
        }

        [Fact]
        public void Add_ThenGet_GivesBackEveryValueGeometryAttributeAndProjection()
        {
            FeatureCollection<string> cities = _Cities();
            _repository.Add(cities);

            // Both Get overloads must yield the same collection.
            foreach (FeatureCollection<string> read in new[] { _repository.Get("cities.shp").Value, _repository.Get("cities.shp", true).Value })
            {
                // The id gains the .shp extension while the name stays as given.
                Assert.Equal("cities.shp cities GEOGCS[\"WGS 84\"]", read.Id + " " + read.Name + " " + read.Metadata["Projection"]);
                // Lengths are expected from the type alone, as every length passed in was 0:
                // string 254, int 11, double 18, bool 1, DateTime 8, long 18.
                Assert.Equal("name:String:254 people:Int32:11 area:Double:18 capital:Boolean:1 founded:DateTime:8 code:Int64:18", _Columns(read));
                Assert.Equal(cities.Features.Select(f => f.AttributeValues), read.Features.Select(f => f.AttributeValues));
                Assert.Equal(cities.Features.Select(f => f.Geometry.AsBinary()), read.Features.Select(f => f.Geometry.AsBinary()));
            }
            // An unknown id returns a Maybe with HasValue false rather than throwing.
            Assert.False(_repository.Get("towns.shp").HasValue);
        }

        [Fact]
        public void Add_OnSingleFile_WritesTheShapeTypeOfTheFirstGeometry()
        {
            // The repository root may be a single .shp path instead of a folder.
            FeatureRepository file = new FeatureRepository(Path.Combine(_folder, "line.shp"));
            file.Add(new FeatureCollection<string>("any", "any", null) { Features = { _Feature("LINESTRING (0 0, 1 1, 2 0)") } });

            Geometry read = new WKBReader().Read(file.GetAll().Single().Features[0].Geometry.AsBinary());
            // The shapes are compared topologically, not byte for byte.
            Assert.True(new WKTReader().Read("LINESTRING (0 0, 1 1, 2 0)").EqualsTopologically(read));
        }

        [Fact]
        public void Add_NullValues_AreWrittenAsPlaceholders_AndMissingValuesAsBlank()
        {
            _repository.Add(_Collection("nulls", null,
                _Feature("POINT (1 2)", "i", 1, "l", 1L, "u", 1u, "d", 1.0, "s", "s", "b", true, "t", DateTime.Today),
                _Feature("POINT (1 2)", "i", null, "l", DBNull.Value, "u", null, "d", DBNull.Value, "s", null, "b", DBNull.Value, "t", null),
                _Feature("POINT (1 2)", "i", 7)));

            List<Feature> read = _repository.Get("nulls.shp").Value.Features;
            // Null and DBNull are both written as per-type placeholders and read back as values:
            // int.MinValue for int, int.MinValue as long for long, 0 for uint, -1e20 for double,
            // an empty string, false and DateTime.MinValue.
            Assert.Equal(new object[] { int.MinValue, (long)int.MinValue, 0, -1e20, "", false, DateTime.MinValue }, read[1].AttributeValues.Values);
            // Attributes a feature lacks are written blank and read back as DBNull.Value.
            Assert.Equal(new object[] { 7, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value }, read[2].AttributeValues.Values);
        }

        [Fact]
        public void Add_UnsupportedType_FailsWithArgumentException()
        {
            // A decimal and a null value fail the same way, because the column's type was fixed to
            // Decimal from the first value when the collection was built, not from the value being
            // written.
            foreach (object value in new object[] { 1.5m, null })
            {
                FeatureCollection<string> money = _Collection("money", null, _Feature("POINT (0 0)", "price", 1m));
                money.Features[0].AttributeValues["price"] = value;

                // The message is compared exactly.
                Assert.Equal("Type Decimal not supported", Assert.Throws<ArgumentException>(() => _repository.Add(money)).Message);
            }
        }

        [Theory]
        [InlineData("NON-UTM")]
        [InlineData("Local Coordinates")]
        public void Add_ProjectionWithoutCoordinateSystem_WritesNoPrjFile(string projection)
        {
            // Either projection text still writes the .shp but no .prj.
            _repository.Add(_Collection("cities", projection, _Feature("POINT (0 0)")));

            Assert.True(File.Exists(Path.Combine(_folder, "cities.shp")));
            Assert.False(File.Exists(Path.Combine(_folder, "cities.prj")));
        }

        [Fact]
        public void Get_WithFilter_KeepsFeaturesMatchingAnyEqualCondition_AndRefusesOtherOperators()
        {
            _repository.Add(_Cities());

            // Conditions combine with OR: people equal to 1 matches nothing and name equal to Nice
            // matches one feature, so exactly Nice remains.
            QueryCondition[] filter = { new QueryCondition("name", QueryOperator.IsEqual, "Nice"), new QueryCondition("people", QueryOperator.IsEqual, 1) };
            Assert.Equal("Nice", _repository.Get("cities.shp", filter, false).Value.Features.Single().AttributeValues["name"]);
            filter = new[] { new QueryCondition("name", QueryOperator.IsNotEqual, "Nice") };
            // Assert.Throws checks the exact type, so the repository must throw Exception itself,
            // not a subclass.
            Assert.Contains("Only QueryOperator equal allowed", Assert.Throws<Exception>(() => _repository.Get("cities.shp", filter, false)).Message);
        }

        [Fact]
        public void GetAll_ListsEveryShapefileInTheFolderAndItsSubfolders()
        {
            _repository.Add(_Cities());
            // A second repository writes another cities.shp in a subfolder of the first one's
            // root.
            new FeatureRepository(Directory.CreateDirectory(Path.Combine(_folder, "sub")).FullName).Add(_Cities());

            // GetAll searches subfolders too, so two collections of two features each come back.
            Assert.Equal(new[] { 2, 2 }, _repository.GetAll().Select(collection => collection.Features.Count));
            // Every id from GetAll must be accepted by Get on the same repository, including the
            // one in the subfolder.
            Assert.All(_repository.GetAll(), collection => Assert.True(_repository.Get(collection.Id).HasValue));
        }

        [Fact]
        public void Contains_Update_AndRemove_WorkOnTheStoredCollection()
        {
            _repository.Add(_Cities());
            // Checked in order: an existing and a missing collection, then an existing and a
            // missing attribute.
            Assert.Equal(new[] { true, false, true, false }, new[] { _repository.Contains("cities.shp"), _repository.Contains("towns.shp"),
                _repository.ContainsAttribute("cities.shp", "people"), _repository.ContainsAttribute("cities.shp", "mayor") });
            FeatureCollection<string> updated = _Cities();
            updated.Features.RemoveAt(0);

            // Update replaces the stored features: with Lyon removed, only Nice is read back.
            _repository.Update(updated);
            Assert.Equal("Nice", _repository.Get("cities.shp").Value.Features.Single().AttributeValues["name"]);
            _repository.Remove(_repository.GetAll().Single().Id);
            // After Remove no file at all may remain in the folder, so the companion files must go
            // with the .shp.
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void Get_ReadsAShapefileMadeByGdal()
        {
            // Here the id "towns" without extension resolves, and the path is relative to the
            // working directory.
            FeatureCollection<string> towns = new FeatureRepository(Path.Combine("data", "towns.shp")).Get("towns").Value;

            // Column widths come from the file as stored, not from the type defaults seen in the
            // round-trip test.
            Assert.Equal("name:String:80 pop:Int32:9 area:Double:24 founded:DateTime:8", _Columns(towns));
            // The double keeps all its stored digits.
            Assert.Equal(new object[] { "Lyon", 513275, 47.87123456789012, new DateTime(1999, 12, 31) }, towns.Features[0].AttributeValues.Values);
            // Blank fields in this file read back as DBNull.Value.
            Assert.Equal(new object[] { "Nice", DBNull.Value, DBNull.Value, DBNull.Value }, towns.Features[1].AttributeValues.Values);
        }
    }
}

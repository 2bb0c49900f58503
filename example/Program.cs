/*
 * Builds a point collection of three cities with name, people and area columns and a projection in
 * its metadata, and stores it through FeatureRepository in the folder named by the first argument.
 * It then reads the collection back whole and filtered, lists and probes the stored collections,
 * and finally removes it. The attributes are declared before the features are filled, because each
 * value is keyed by the name found at the same index in Attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.Provider.ShapeFile;
using NetTopologySuite.Geometries;
using Feature = LANNOLOR.Services.GIS.Feature;

namespace LANNOLOR.Services.Example
{
    /// <summary>
    /// Stores three cities in the folder given as argument.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example.
        /// </summary>
        public static void Main(string[] args)
        {
            // Directory.CreateDirectory also returns a folder that already exists, so the example
            // can run again into the same folder.
            FeatureRepository repository = new FeatureRepository(Directory.CreateDirectory(args[0]).FullName);
            FeatureCollection<string> cities = new FeatureCollection<string>("cities", "cities",
                new Dictionary<string, object> { { "Projection", "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]" } });
            cities.Attributes.Add(new GIS.Attribute("name", typeof(string), 254));
            cities.Attributes.Add(new GIS.Attribute("people", typeof(int), 11));
            cities.Attributes.Add(new GIS.Attribute("area", typeof(double), 18));
            // Each row holds name, people and area in slots 0 to 2, then longitude and latitude in
            // slots 3 and 4, so Lyon becomes POINT (4.835 45.764).
            foreach (object[] row in new[] { new object[] { "Lyon", 513275, 47.87, 4.835, 45.764 }, new object[] { "Nice", 342669, 71.92, 7.262, 43.71 }, new object[] { "Toulouse", 493465, 118.3, 1.444, 43.604 } })
            {
                Feature city = new Feature(Provider.GeoAPI.Geometry.FromWkb(new Point((double)row[3], (double)row[4]).AsBinary()));
                // The bound 3 matches both the three declared attributes and the three value
                // slots, so adding a column means changing both.
                for (int i = 0; i < 3; i++)
                    city.AttributeValues.Add(cities.Attributes[i].Name, row[i]);
                cities.Features.Add(city);
            }
            repository.Add(cities);

            // The stored collection is fetched by "cities.shp", not by the "cities" it was added
            // with.
            foreach (Feature city in repository.Get("cities.shp").Value.Features)
                Console.WriteLine(string.Join(", ", city.AttributeValues.Select(pair => pair.Key + "=" + pair.Value)));
            QueryCondition[] filter = { new QueryCondition("name", QueryOperator.IsEqual, "Nice") };
            Console.WriteLine("Named Nice: " + repository.Get("cities.shp", filter, false).Value.Features.Count);
            Console.WriteLine("All: " + string.Join(", ", repository.GetAll().Select(collection => collection.Name)));
            Console.WriteLine("Contains cities.shp: " + repository.Contains("cities.shp"));
            Console.WriteLine("Has people, mayor: " + repository.ContainsAttribute("cities.shp", "people") + ", " + repository.ContainsAttribute("cities.shp", "mayor"));
            repository.Remove("cities.shp");
        }
    }
}

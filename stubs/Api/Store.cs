// Replaces the app's web API data: the waters, facilities, groups, fishing spots, pictures,
// users and tokens it serves, held in memory and loaded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace IxvaZo.Api
{
    public sealed class Store
    {
        public static readonly string[] Types = { "poigroup", "poi", "fisharea", "fishingspot" };

        /// <summary>The items of each type, as JSON objects with Id and Modified.</summary>
        public readonly Dictionary<string, List<JsonObject>> Items = new Dictionary<string, List<JsonObject>>();
        /// <summary>Deleted ids of each type with the moment they were deleted.</summary>
        public readonly Dictionary<string, Dictionary<string, DateTime>> Deleted = new Dictionary<string, Dictionary<string, DateTime>>();
        /// <summary>Resources (Id, ResouceType, Owner "type/id", Image) and pictures (Id, MimeType, FishingSpot, Image).</summary>
        public readonly List<JsonObject> Resources = new List<JsonObject>();
        public readonly List<JsonObject> Pictures = new List<JsonObject>();
        public readonly Dictionary<string, JsonObject> Users = new Dictionary<string, JsonObject>();
        public readonly HashSet<string> Tokens = new HashSet<string>();

        public static Store Load(string path)
        {
            var seed = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            var images = seed["Images"]?.AsObject() ?? new JsonObject();
            var store = new Store();
            foreach (var type in Types)
            {
                store.Items[type] = (seed[type] as JsonArray ?? new JsonArray()).Select(n => n.DeepClone().AsObject()).ToList();
                store.Deleted[type] = (seed["deleted"]?[type] as JsonObject ?? new JsonObject())
                    .ToDictionary(kv => kv.Key, kv => Date(kv.Value));
            }
            store.Items["fisharea"].ForEach(ZipShape);
            foreach (var (list, key) in new[] { (store.Resources, "resources"), (store.Pictures, "pictures") })
            {
                foreach (var node in seed[key] as JsonArray ?? new JsonArray())
                {
                    var item = node.DeepClone().AsObject();
                    var image = Text(item, "Image");
                    item["Image"] = image != null && images.ContainsKey(image) ? Text(images, image) : image;
                    list.Add(item);
                }
            }
            return store;
        }

        /// <summary>
        /// Turns the plain rings [[[lat,lon],...],...] of a water into AreaStringZip (base64 of the
        /// GZip of their JSON) and ShapeSize; fills the bounding box from the outer ring when absent.
        /// </summary>
        private static void ZipShape(JsonObject area)
        {
            var rings = area["Rings"] as JsonArray;
            area.Remove("Rings");
            var zip = "";
            if (rings != null && rings.Count > 0)
            {
                var bytes = new MemoryStream();
                using (var gzip = new GZipStream(bytes, CompressionLevel.Optimal))
                {
                    var json = Encoding.UTF8.GetBytes(rings.ToJsonString());
                    gzip.Write(json, 0, json.Length);
                }
                zip = Convert.ToBase64String(bytes.ToArray());
                var outer = rings[0].AsArray().Select(p => (Lat: (double)p[0], Lon: (double)p[1])).ToList();
                area["LattitudeTopLeft"] ??= outer.Max(p => p.Lat);
                area["LongitudeTopLeft"] ??= outer.Min(p => p.Lon);
                area["LattitudeBottomRight"] ??= outer.Min(p => p.Lat);
                area["LongitudeBottomRight"] ??= outer.Max(p => p.Lon);
                area["ModifiedShape"] ??= area["Modified"]?.DeepClone();
            }
            area["AreaStringZip"] = zip;
            area["ShapeSize"] = zip.Length;
        }

        public static DateTime Date(JsonNode node)
        {
            return DateTime.Parse((string)node, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        /// <summary>The string value of a property, or null when it is missing or not a string.</summary>
        public static string Text(JsonObject item, string key)
        {
            return item[key] is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        public JsonObject Find(string type, string id)
        {
            return Items.TryGetValue(type, out var list) ? list.FirstOrDefault(i => Text(i, "Id") == id) : null;
        }
    }
}

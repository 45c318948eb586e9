// Geocoding stand-in (LocalServices): answers the address, town and parcel searches AddressLookup
// makes (/search and /reverse) with GeoJSON FeatureCollections, by filtering the towns, addresses
// and parcels of Data/geocoding.json. A query nothing matches gives an empty collection.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LocalServices;

public static class Geocoding
{
    private record Town(string City, string Postcode, string Citycode, string Context, double Lon, double Lat);

    private record Address(string Housenumber, string Street, string Postcode, string Citycode, string City, string Context, double Lon, double Lat);

    private record Parcel(string Departmentcode, string Municipalitycode, string Section, string Sheet, string Number, string City, List<List<double>> Ring);

    private record GeocodingData(List<Town> Towns, List<Address> Addresses, List<Parcel> Parcels);

    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };
    private static readonly JsonSerializerOptions WriteOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Map(WebApplication app, string dataFile)
    {
        var data = JsonSerializer.Deserialize<GeocodingData>(File.ReadAllText(dataFile), ReadOptions)!;

        app.MapGet("/geocodage/search", (HttpRequest request) =>
        {
            var q = request.Query;
            var limit = int.TryParse(q["limit"], out var l) ? l : 10;

            if (q["index"] == "parcel")
            {
                var parcels = data.Parcels.Where(p =>
                    Matches(q["departmentcode"], p.Departmentcode) && Matches(q["municipalitycode"], p.Municipalitycode) &&
                    Matches(q["section"], p.Section) && Matches(q["number"], p.Number) && Matches(q["sheet"], p.Sheet));
                return Collection(parcels.Take(limit).Select(p => ParcelFeature(p, q["returntruegeometry"] == "true", 0)));
            }

            // Every word of the query must begin a word of the label; the shorter the label, the
            // better the score.
            var words = Words(q["q"].ToString());
            if (words.Length == 0) return Collection([]);
            var type = q["type"].ToString();
            var candidates = new List<(string Label, string Type, JsonObject Feature)>();
            if (type is "" or "municipality")
                candidates.AddRange(data.Towns.Select(t => ($"{t.Postcode} {t.City}", "municipality", TownFeature(t))));
            if (type is "" or "housenumber")
                candidates.AddRange(data.Addresses.Select(a => ($"{a.Housenumber} {a.Street} {a.Postcode} {a.City}", "housenumber", AddressFeature(a))));

            var found = candidates
                .Select(c => (c.Feature, Label: Words(c.Label)))
                .Where(c => words.All(w => c.Label.Any(lw => lw.StartsWith(w))))
                .Select(c => (c.Feature, Score: (double)words.Length / c.Label.Length))
                .OrderByDescending(c => c.Score)
                .Take(limit)
                .Select(c =>
                {
                    c.Feature["properties"]!["score"] = Math.Round(c.Score, 4);
                    return c.Feature;
                });
            return Collection(found);
        });

        app.MapGet("/geocodage/reverse", (HttpRequest request) =>
        {
            var q = request.Query;
            var limit = int.TryParse(q["limit"], out var l) ? l : 10;
            var isParcel = q["index"] == "parcel";

            // A search geometry (a GeoJSON polygon) gives what lies inside it.
            if (!string.IsNullOrEmpty(q["searchgeom"]))
            {
                var ring = JsonNode.Parse(q["searchgeom"].ToString())!["coordinates"]![0]!.AsArray()
                    .Select(p => new List<double> { (double)p![0]!, (double)p[1]! }).ToList();
                return isParcel
                    ? Collection(data.Parcels.Where(p => p.Ring.Any(c => Inside(c[0], c[1], ring))).Take(limit)
                        .Select(p => ParcelFeature(p, q["returntruegeometry"] == "true", 0)))
                    : Collection(data.Addresses.Where(a => Inside(a.Lon, a.Lat, ring)).Take(limit).Select(AddressFeature));
            }

            // A point gives what lies nearest, within 500 m.
            var lon = double.Parse(q["lon"]!, CultureInfo.InvariantCulture);
            var lat = double.Parse(q["lat"]!, CultureInfo.InvariantCulture);
            if (isParcel)
            {
                return Collection(data.Parcels
                    .Select(p => (Parcel: p, Distance: Inside(lon, lat, p.Ring) ? 0 : Distance(lon, lat, Centre(p.Ring))))
                    .Where(p => p.Distance <= 500).OrderBy(p => p.Distance).Take(limit)
                    .Select(p => ParcelFeature(p.Parcel, q["returntruegeometry"] == "true", p.Distance)));
            }

            return Collection(data.Addresses
                .Select(a => (Address: a, Distance: Distance(lon, lat, [a.Lon, a.Lat])))
                .Where(a => a.Distance <= 500).OrderBy(a => a.Distance).Take(limit)
                .Select(a =>
                {
                    var feature = AddressFeature(a.Address);
                    feature["properties"]!["distance"] = Math.Round(a.Distance);
                    return feature;
                }));
        });
    }

    /// <summary>An empty filter matches everything; otherwise the values must be equal, ignoring case.</summary>
    private static bool Matches(string? filter, string value) =>
        string.IsNullOrEmpty(filter) || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);

    /// <summary>Lower-case words without accents or punctuation, as the search compares them.</summary>
    private static string[] Words(string text)
    {
        var plain = new string(text.Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            .Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ').ToArray());
        return plain.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    private static IResult Collection(IEnumerable<JsonObject> features) =>
        Results.Text(new JsonObject { ["type"] = "FeatureCollection", ["features"] = new JsonArray(features.ToArray<JsonNode>()) }
            .ToJsonString(WriteOptions), "application/json");

    private static JsonObject Point(double lon, double lat) =>
        new() { ["type"] = "Point", ["coordinates"] = new JsonArray(lon, lat) };

    private static JsonObject TownFeature(Town t) => new()
    {
        ["type"] = "Feature",
        ["geometry"] = Point(t.Lon, t.Lat),
        ["properties"] = new JsonObject
        {
            ["label"] = t.City, ["score"] = 1.0, ["id"] = t.Citycode, ["name"] = t.City, ["postcode"] = t.Postcode,
            ["citycode"] = t.Citycode, ["city"] = t.City, ["context"] = t.Context, ["type"] = "municipality",
            ["importance"] = 0.5, ["_type"] = "address"
        }
    };

    private static JsonObject AddressFeature(Address a) => new()
    {
        ["type"] = "Feature",
        ["geometry"] = Point(a.Lon, a.Lat),
        ["properties"] = new JsonObject
        {
            ["label"] = $"{a.Housenumber} {a.Street} {a.Postcode} {a.City}", ["score"] = 1.0,
            ["housenumber"] = a.Housenumber, ["id"] = $"{a.Citycode}_{string.Join("", Words(a.Street))}_{a.Housenumber}",
            ["name"] = $"{a.Housenumber} {a.Street}", ["postcode"] = a.Postcode, ["citycode"] = a.Citycode,
            ["city"] = a.City, ["context"] = a.Context, ["type"] = "housenumber", ["importance"] = 0.5,
            ["street"] = a.Street, ["_type"] = "address"
        }
    };

    private static JsonObject ParcelFeature(Parcel p, bool withTrueGeometry, double distance)
    {
        var centre = Centre(p.Ring);
        var properties = new JsonObject
        {
            ["id"] = $"{p.Departmentcode}{p.Municipalitycode}000{p.Section.PadLeft(2, '0')}{p.Number}",
            ["departmentcode"] = p.Departmentcode, ["municipalitycode"] = p.Municipalitycode,
            ["oldmunicipalitycode"] = "000", ["districtcode"] = "", ["section"] = p.Section, ["sheet"] = p.Sheet,
            ["number"] = p.Number, ["city"] = p.City, ["distance"] = Math.Round(distance), ["score"] = 1.0,
            ["_type"] = "parcel"
        };
        if (withTrueGeometry)
            properties["truegeometry"] = new JsonObject
            {
                ["type"] = "Polygon",
                ["coordinates"] = new JsonArray(new JsonArray(p.Ring.Select(c => (JsonNode)new JsonArray(c[0], c[1])).ToArray()))
            };
        return new JsonObject { ["type"] = "Feature", ["geometry"] = Point(centre[0], centre[1]), ["properties"] = properties };
    }

    /// <summary>Mean of the ring's distinct corners.</summary>
    private static List<double> Centre(List<List<double>> ring)
    {
        var corners = ring.Take(ring.Count - 1).ToList();
        return [Math.Round(corners.Average(c => c[0]), 7), Math.Round(corners.Average(c => c[1]), 7)];
    }

    /// <summary>Even-odd rule in the lon/lat plane; the ring's direction does not matter.</summary>
    private static bool Inside(double lon, double lat, List<List<double>> ring)
    {
        var inside = false;
        for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
        {
            if ((ring[i][1] > lat) != (ring[j][1] > lat) &&
                lon < (ring[j][0] - ring[i][0]) * (lat - ring[i][1]) / (ring[j][1] - ring[i][1]) + ring[i][0])
                inside = !inside;
        }
        return inside;
    }

    /// <summary>Metres between two points, on a local flat projection (fine at these distances).</summary>
    private static double Distance(double lon, double lat, List<double> to)
    {
        const double metresPerDegree = 6378137.0 * Math.PI / 180;
        var dx = (to[0] - lon) * Math.Cos(lat * Math.PI / 180) * metresPerDegree;
        var dy = (to[1] - lat) * metresPerDegree;
        return Math.Sqrt(dx * dx + dy * dy);
    }
}

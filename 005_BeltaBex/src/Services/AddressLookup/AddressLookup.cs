/*
 * Queries a geo portal HTTP API, whose base URL comes from the application configuration. It looks
 * up addresses from free text, parcels from a point or from cadastral codes, an address from a
 * parcel's geometry, and towns from a postal code. Each lookup builds a dictionary of parameters,
 * escapes and joins it onto the base URL under a search or reverse path, and reads the body as a
 * string through the injected HttpClient. The body is deserialized with Newtonsoft.Json into
 * AddressRoot or ParcelRoot, and each feature is wrapped in a model. A Stopwatch times each call,
 * and the result is written to a static logger. The parcel-to-address path also turns the parcel
 * geometry into a JObject, reorders its first coordinates array and sends it as a single query
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BeltaBex.Models.Address;
using BeltaBex.Models.Parcel;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Tools;

namespace BeltaBex.Services.AddressLookup;

/// <summary>
/// Both dependencies arrive through the primary constructor. The HttpClient is shared by every call
/// and is never disposed here, so its lifetime belongs to whoever supplies it.
/// </summary>
public class AddressLookup(IAppConfiguration appConfiguration, HttpClient httpClient) : IAddressLookup
{
    private readonly IAppConfiguration _appConfiguration = appConfiguration;
    private readonly HttpClient _httpClient = httpClient;
    /// <summary>
    /// This is resolved once, when the type is first used. Ioc.Default must already be configured
    /// with a logger by then, or GetRequiredService throws and the type cannot be initialised.
    /// </summary>
    private static readonly ILogger<AddressLookup> MyLogger = Ioc.Default.GetRequiredService<ILogger<AddressLookup>>();


    /// <summary>
    /// Get Address from user input
    /// </summary>
    /// <param name="inputAddress">User input address</param>
    /// <returns>List of addresses corresponding to user address input</returns>
    public async Task<IReadOnlyList<AddressModel>> GetGeoPortalAddressListAsync(string inputAddress)
    {
        // The elapsed time covers the request and the deserialization, not just the network call.
        var stopwatch = Stopwatch.StartNew();

        var userQuery = new Dictionary<string, string>
        {
            { "q", inputAddress },
            { "index", "address" },
            { "limit", "5" }
        };
        // Keys and values are escaped one by one. For example, "8 rue Haute" becomes
        // q=8%20rue%20Haute&index=address&limit=5, so spaces or an ampersand typed by the user
        // cannot break the query.
        var query = string.Join("&", userQuery.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));

        var geoAddressSearchUrl = _appConfiguration.GeoPortalSettings.GeoAddressSearchUrl;
        var urlWebPortalUserQuery = $"{geoAddressSearchUrl}/search?{query}";


        // GetStringAsync throws HttpRequestException on a non-success status. Nothing here catches
        // it, so the error reaches the caller.
        var response =
            await _httpClient.GetStringAsync(urlWebPortalUserQuery);

        // An empty features list gives an empty result rather than null. The immutable array stops
        // callers from editing the returned list.
        var returnAddresses = JsonConvert
            .DeserializeObject<AddressRoot>(response)!
            .features
            .Select(addressFeature => new AddressModel { Address = addressFeature })
            .ToImmutableArray();

        stopwatch.Stop();
        var elapsedTime = stopwatch.ElapsedMilliseconds;

        MyLogger.LogInformation("New Address Query: {UrlWebPortalUserQuery} - {ElapsedTime}ms",
            urlWebPortalUserQuery,
            elapsedTime);

        return returnAddresses;
    }

    /// <summary>
    /// Get Parcel list from mouse click on map. First v, no longer used.
    /// </summary>
    /// <param name="inputAddress">Mouse click address on map (lat,long transformed to address) </param>
    /// <returns>List of parcels corresponding to user address input</returns>
    public async Task<IReadOnlyList<ParcelModel>> GetGeoPortalParcelListOldAsync(AddressModel inputAddress)
    {
        // A point without a label returns an empty collection at once, with no request sent. The
        // Address and properties chain must still be non-null to reach this check.
        if (string.IsNullOrEmpty(inputAddress.Address.properties.label))
            return new ObservableCollection<ParcelModel>();

        var stopwatch = Stopwatch.StartNew();

        // Index 0 of the coordinates is sent as lon and index 1 as lat. InvariantCulture keeps the
        // dot separator, so 2.35 stays "2.35" instead of becoming "2,35" under a French culture.
        var userQuery = new Dictionary<string, string>
        {
            { "lon", inputAddress.Address.geometry.coordinates[0].ToString(CultureInfo.InvariantCulture) },
            { "lat", inputAddress.Address.geometry.coordinates[1].ToString(CultureInfo.InvariantCulture) },
            { "index", "parcel" },
            { "limit", "20" },
            { "returntruegeometry", "true" }
        };
        var query = string.Join("&", userQuery.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));

        var geoAddressSearchUrl = _appConfiguration.GeoPortalSettings.GeoAddressSearchUrl;
        var urlWebPortalUserQuery = $"{geoAddressSearchUrl}/reverse?{query}";


        var response =
            await _httpClient.GetStringAsync(urlWebPortalUserQuery);

        var returnParcels = JsonConvert
            .DeserializeObject<ParcelRoot>(response)!
            .features
            .Select(parcelFeature => new ParcelModel { Parcel = parcelFeature })
            .ToImmutableArray();

        // Parcels are logged before the stopwatch stops, so in this method the logging time is
        // included in the reported duration.
        foreach (var parcelModel in returnParcels)
        {
            MyLogger.LogInformation("Parcel Infos: {FullInfos}",
                parcelModel.Parcel.properties.FullInfos);
        }

        stopwatch.Stop();
        var elapsedTime = stopwatch.ElapsedMilliseconds;

        MyLogger.LogInformation("New ParcelQuery: {UrlWebPortalUserQuery} - {ElapsedTime}ms",
            urlWebPortalUserQuery,
            elapsedTime);

        return returnParcels;
    }


    /// <summary>
    /// Get Parcel list from user input, using municipality code, department code, section and number
    /// </summary>
    /// <param name="municipalityCode">National Institute of Statistics code</param>
    /// <param name="section">National Institute of Statistics code</param>
    /// <param name="number">Parcel Number</param>
    /// <param name="sheet">Parcel sheet</param>
    public async Task<IReadOnlyList<ParcelModel>?> GetGeoPortalParcelListAsync(
        string municipalityCode,
        string departmentCode,
        string section,
        string number = "",
        string sheet = "")
    {
        var stopwatch = Stopwatch.StartNew();

        // q is always sent empty, and the search is narrowed by the cadastral fields. Because
        // number and sheet default to "", a call with only the codes and a section still sends
        // number= and sheet= with empty values.
        var userQuery = new Dictionary<string, string>
        {
            { "q", "" },
            { "index", "parcel" },
            { "limit", "10" },
            { "municipalitycode", municipalityCode },
            { "departmentcode", departmentCode },
            { "number", number },
            { "section", section },
            { "sheet", sheet },
            { "returntruegeometry", "true" }
        };
        var query = string.Join("&", userQuery.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));

        var geoAddressSearchUrl = _appConfiguration.GeoPortalSettings.GeoAddressSearchUrl;
        var urlWebPortalUserQuery = $"{geoAddressSearchUrl}/search?{query}";

        MyLogger.LogInformation("Parcel URL: {Url}",
            urlWebPortalUserQuery);

        var response =
            await _httpClient.GetStringAsync(urlWebPortalUserQuery);

        var returnParcels = JsonConvert
            .DeserializeObject<ParcelRoot>(response)!
            .features
            .Select(parcelFeature => new ParcelModel { Parcel = parcelFeature })
            .ToImmutableArray();

        stopwatch.Stop();
        var elapsedTime = stopwatch.ElapsedMilliseconds;

        MyLogger.LogInformation("New ParcelQuery: {UrlWebPortalUserQuery} - {ElapsedTime}ms",
            urlWebPortalUserQuery,
            elapsedTime);

        // Here the per-parcel logging runs after the stopwatch stops, so it is not counted in the
        // logged duration.
        foreach (var parcelModel in returnParcels)
        {
            MyLogger.LogInformation("Parcel Infos: {FullInfos}",
                parcelModel.Parcel.properties.FullInfos);
        }

        return returnParcels;
    }

    /// <summary>
    /// Get Address from parcel using Geo API
    /// </summary>
    /// <param name="parcel">Parcel to get Address from</param>
    /// <returns>Address</returns>
    /// <exception cref="UriFormatException">Uri is not valid</exception>
    public async Task<AddressModel?> GetAddressFromParcelAsync(ParcelModel parcel)
    {
        var stopwatch = Stopwatch.StartNew();
        MyLogger.LogInformation("Looking for Address from Parcel: {code}", parcel.Parcel.properties.FullInfos);

        // A null geometry, or one without an array at coordinates[0], ends the lookup with null
        // and sends no request.
        var invertedParcelCoord = ReverseParcelCoordinates(parcel.Parcel.properties.truegeometry);
        if (invertedParcelCoord == null)
            return null;

        // JObject.ToString() produces indented JSON. Removing CRLF shortens the text before it is
        // escaped into the searchgeom parameter of a reverse request.
        var geoApiQueryAddress = PrepareGeoApiQueryForParcel(
            "reverse",
            "searchgeom",
            invertedParcelCoord.ToString().Replace("\r\n", ""));

        // An empty URL means the base URL or an argument was missing, so the method returns null
        // instead of calling the server.
        if (string.IsNullOrEmpty(geoApiQueryAddress))
            return null;

        string response;
        try
        {
            response = await _httpClient.GetStringAsync(geoApiQueryAddress);
            if (string.IsNullOrEmpty(response))
            {
                MyLogger.LogWarning("Geo Portal Server return an empty answer");
                return null;
            }
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.RequestUriTooLong)
        {
            // A large parcel geometry can make the URL too long. A 414 status is rethrown as
            // UriFormatException, with the HTTP error kept as the inner exception.
            throw new UriFormatException("The constructed URI is too long.", ex);
        }
        catch (HttpRequestException ex)
        {
            // Every other HTTP failure is logged and rethrown unchanged, so callers see the
            // original exception and status.
            MyLogger.LogError(ex, "HTTP Request failed.");
            throw;
        }

        MyLogger.LogInformation("New address: {Address}", response.Replace("\r\n", ""));
        var address = JsonConvert.DeserializeObject<AddressRoot>(response);

        // An empty body, an unparsable body or a missing features list all give null rather than
        // an exception.
        if (address?.features == null)
        {
            MyLogger.LogWarning("No Address found from Parcel API request");
            return null;
        }

        // The stopwatch stops before the feature count is checked. The logged time covers the
        // request, the logging and the deserialization.
        stopwatch.Stop();
        var elapsedTime = stopwatch.ElapsedMilliseconds;
        if (address is not { features: { Count: > 0 } })
        {
            MyLogger.LogWarning("No Address found from Parcel API request");
            return null;
        }

        // With several matches, only a warning is logged, and the first feature is used. For
        // example, with 3 features, features[0] is returned.
        if (address is { features.Count: > 1 })
            MyLogger.LogWarning("More than 1 Address found from Parcel API request");

        MyLogger.LogInformation("New Address from Parcel found: {@Address}  - {ElapsedTime}ms",
            address.features.First(), elapsedTime);
        return new AddressModel
        {
            Address = address.features.First()
        };
    }

    /// <summary>
    /// Finds municipalities for a postal code. Unlike GetAddressFromParcelAsync, it throws an
    /// Exception when the body is empty or no town matches, instead of returning null, so callers
    /// must catch failures.
    /// </summary>
    public async Task<IReadOnlyList<AddressModel>> GetTownListFromPostalCodeAsync(string postalCode)
    {
        var stopwatch = Stopwatch.StartNew();
        MyLogger.LogInformation("Looking for Town from postal code: {Code}", postalCode);

        // For example, a postal code of "75001" produces
        // search?q=75001&type=municipality&limit=20. Results are limited to municipalities, with
        // at most 20 returned.
        var queryTowns = new Dictionary<string, string>
        {
            { "q", postalCode },
            { "type", "municipality" },
            { "limit", "20" }
        };

        var geoApiQueryAddress =
            PrepareGeoApiUrl("search", queryTowns);

        var response = await _httpClient.GetStringAsync(geoApiQueryAddress);
        if (string.IsNullOrEmpty(response))
        {
            MyLogger.LogWarning("Geo Portal Server return an empty answer");
            throw new Exception("Geo Portal Server return an empty answer");
        }

        MyLogger.LogInformation("Town List: {Address}", response.Replace("\r\n", ""));
        var towns = JsonConvert.DeserializeObject<AddressRoot>(response);

        if (towns?.features.Count < 1)
        {
            MyLogger.LogWarning("No Town found from Postal Code API request");
            throw new Exception("No Town found from Postal Code API request");
        }

        var possibleTowns = towns!.features.Select(addressFeature => new AddressModel { Address = addressFeature })
            .ToImmutableArray();

        // This builds a slash-separated string used only for the log line. Towns A and B give
        // "/A/B", with a leading slash.
        var addresses = possibleTowns.Aggregate(string.Empty,
            (current, address) => current + "/" + address.Address.properties.city);

        stopwatch.Stop();
        var elapsedTime = stopwatch.ElapsedMilliseconds;


        MyLogger.LogInformation("Town found: {Towns} - {Time}ms", addresses, elapsedTime);
        return possibleTowns;
    }

    /// <summary>
    /// Prepare API query url using json input
    /// </summary>
    /// <param name="apiRequest">API request (e.g. reverse, search) see</param>
    /// <param name="apiCommand">Api command name  (e.g. searchgeom,</param>
    /// <param name="apiQuery">Json query</param>
    /// <returns>Api request</returns>
    private string PrepareGeoApiQueryForParcel(string apiRequest, string apiCommand, string apiQuery)
    {
        // This returns an empty string instead of throwing. GetAddressFromParcelAsync treats that
        // empty string as a signal to return null.
        if (string.IsNullOrEmpty(apiRequest) || string.IsNullOrEmpty(apiCommand) || string.IsNullOrEmpty(apiCommand))
        {
            MyLogger.LogError("Geo API Query input error");
            return string.Empty;
        }

        // The whole JSON text becomes the value of one parameter, named by apiCommand, and is
        // escaped later in PrepareGeoApiUrl.
        var userQuery = new Dictionary<string, string>
        {
            { apiCommand, apiQuery }
        };
        return PrepareGeoApiUrl(apiRequest, userQuery);
    }

    /// <summary>
    /// Prepare Api url from dictionary 
    /// </summary>
    /// <param name="apiRequest">Api request type (e.g. reverse, search) see</param>
    /// <param name="userQuery">Api query</param>
    /// <returns>Api url</returns>
    private string PrepareGeoApiUrl(string apiRequest, Dictionary<string, string> userQuery)
    {
        // A missing base URL gives an empty string, logged as an error, rather than a URL.
        if (string.IsNullOrEmpty(_appConfiguration.GeoPortalSettings.GeoAddressSearchUrl))
        {
            MyLogger.LogError("Geo API Url error");
            return string.Empty;
        }

        var geoAddressSearchUrl = _appConfiguration.GeoPortalSettings.GeoAddressSearchUrl;
        var query = string.Join("&", userQuery.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));

        // For example, the reverse request with searchgeom={json} becomes
        // {base}/reverse?searchgeom= followed by the escaped JSON.
        var urlWebPortalUserQuery = $"{geoAddressSearchUrl}/{apiRequest}?{query}";

        MyLogger.LogInformation("API Query : {Url}", urlWebPortalUserQuery);
        return urlWebPortalUserQuery;
    }

    /// <summary>
    /// From IGN Geo API. Invert parcel coordinates (lat,long) to (long,lat) needed for Address request from Parcel
    /// </summary>
    /// <param name="inputGeometry">Coordinate to invert</param>
    /// <returns>Parcel invert coordinate</returns>
    private static JObject ReverseParcelCoordinates(ParcelTrueGeometry inputGeometry)
    {
        // A parcel without geometry cannot be reordered, so null tells the caller to stop.
        if (inputGeometry == null)
            return null;

        // Converting the object to a string and back through JsonOperations yields a JObject that
        // can be edited in place. A blank serialization stops the method with null.
        var jsonParcelGeometryString = JsonOperations.ConvertObjectToJsonString(inputGeometry);
        if (string.IsNullOrWhiteSpace(jsonParcelGeometryString))
            return null;

        // Only the first entry of "coordinates" is handled, and it must be a JArray. Its items are
        // placed in the opposite order, so [p1, p2, p3] becomes [p3, p2, p1], and any later
        // entries are left untouched.
        var jsonObject = JsonOperations.ConvertJsonStringToJsonObject(jsonParcelGeometryString);

        // Navigate to the "coordinates" array
        if (jsonObject?["coordinates"]?[0] is not JArray coordinatesArray)
            return null;

        // Reverse each coordinate in the array
        var reversedCoordinatesArray = new JArray(coordinatesArray.Reverse());

        // Replace the original coordinates array with the reversed one
        jsonObject["coordinates"][0] = reversedCoordinatesArray;

        // The edited object is returned directly. The caller serializes it into the request, so
        // the reordered array is what the server receives.
        return jsonObject;
    }
}

/*
 * Data of the person or company making the declaration, plus a second party and the land and
 * project location. For each party, both the individual and the legal-entity variants are always
 * allocated next to a boolean flag, so flipping the flag keeps the values of the other variant.
 * BirthDate is the only member with logic: it stores a DateTime and shows it as dd/MM/yyyy.
 */
using System.Globalization;

namespace BeltaBex.Models.Declarant;

public class DeclarantModel
{
    public bool IsIndividual { get; set; }
    public Individual Individual { get; set; } = new();
    public LegalEntity LegalEntity { get; set; } = new();
    public bool IsOtherIndividual { get; set; }
    public OtherIndividual OtherIndividual { get; set; } = new();
    public OtherLegalEntity OtherLegalEntity { get; set; } = new();
    public LandAndProject LandAndProject { get; set; } = new();
}

public class Individual
{
    public bool IsHonorificMr { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Department { get; set; }
    public string? Municipality { get; set; }
    public string? Country { get; set; }
    public string? StreetNumber { get; set; }
    public string? StreetName { get; set; }
    public string? PlaceName { get; set; }
    public string? Cp { get; set; }
    public string? Locality { get; set; }
    public string? Bp { get; set; }
    public string? Cedex { get; set; }
    public string? PhoneNumber { get; set; }
    public string? EmailAddress { get; set; }
    public string? AbroadCountry { get; set; }
    public string? AbroadIndicative { get; set; }
    public string? AbroadTerritorialDivision { get; set; }

    /// <summary>
    /// Backing value for BirthDate. A null or unparseable assignment resets it to null rather than
    /// keeping the previous date; for example, setting "abc" leaves BirthDate null.
    /// </summary>
    private DateTime? _birthDate;
    public string? BirthDate
    {
        // Whatever text was accepted, the getter gives a two-digit day and month with a four-digit
        // year, such as 05/03/1990, and drops any time part.
        get => _birthDate?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        // The saved day/month/year pattern is read first, whatever the system culture; other text
        // is parsed with the current culture.
        set => _birthDate = DateTime.TryParseExact(value, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                            || DateTime.TryParse(value, out date) ? date : null;
    }
}

public class LegalEntity
{
    public bool IsHonorificMr { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Denomination { get; set; }
    public string? CompanyName { get; set; }
    public string? SiretNumber { get; set; }
    public string? CompanyType { get; set; }
}

/// <summary>
/// Same contact and address fields as Individual, without birth date, department, municipality or
/// country.
/// </summary>
public class OtherIndividual
{
    public bool IsHonorificMr { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? StreetNumber { get; set; }
    public string? StreetName { get; set; }
    public string? PlaceName { get; set; }
    public string? Cp { get; set; }
    public string? Locality { get; set; }
    public string? Bp { get; set; }
    public string? Cedex { get; set; }
    public string? PhoneNumber { get; set; }
    public string? EmailAddress { get; set; }
    public string? AbroadCountry { get; set; }
    public string? AbroadIndicative { get; set; }
    public string? AbroadTerritorialDivision { get; set; }
}

/// <summary>
/// The company fields of LegalEntity, without the person's names.
/// </summary>
public class OtherLegalEntity
{
    public string? Denomination { get; set; }
    public string? CompanyName { get; set; }
    public string? SiretNumber { get; set; }
    public string? CompanyType { get; set; }
}

/// <summary>
/// Street address parts plus a free description, all optional.
/// </summary>
public class LandAndProject
{
    public string? Number { get; set; }
    public string? Street { get; set; }
    public string? Locality { get; set; }
    public string? PostalCode { get; set; }
    public string? Town { get; set; }
    public string? Description { get; set; }
}

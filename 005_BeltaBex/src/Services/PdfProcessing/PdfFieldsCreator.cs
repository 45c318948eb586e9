/*
 * Turns the current project, read live from the injected project manager, into ordered lists of
 * form-field name/value pairs, one list per document section: declarant, descriptive notice and
 * first page. Each public method reads CurrentProject afresh and throws InvalidOperationException
 * when it is null. GetDeclarantData also requires a parcel on the selected parcel, because the
 * cadastral fields read its properties. Two static helpers normalize values: dates lose their
 * slashes, and email addresses are split at the at sign into two fields.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.DependencyInjection;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;

namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// Builds name/value pairs for form fields from the current project; missing
/// text values become empty strings.
/// </summary>
public class PdfFieldsCreator : IPdfFieldsCreator
{
    private readonly IProjectManager _projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
    private readonly IUserSettings _userSettings = Ioc.Default.GetRequiredService<IUserSettings>();

    /// <summary>
    /// Builds the declarant list in three steps. First comes either the individual (D1) group or
    /// the legal entity (D2) group. Then a shared block follows, covering address, contact, other
    /// party, land and parcel fields. Last, the area is appended only when it is nonzero.
    /// </summary>
    public List<KeyValuePair<string, string>> GetDeclarantData()
    {
        if (_projectManager.CurrentProject == null)
        {
            throw new InvalidOperationException("Cannot retrieve declarant data because the current project is null.");
        }

        // Only the parcel inside SelectedParcel is checked. Its properties sheet, section and
        // number are copied below without a fallback, so null values there pass through unchanged.
        if (_projectManager.CurrentProject.SelectedParcel.Parcel == null)
        {
            throw new InvalidOperationException(
                "Cannot retrieve current parcel data because the selected parcel's parcel is null.");
        }

        // The derived values are computed before the branch. That means Individual and
        // OtherIndividual are read whichever declarant type is chosen, so both must be non-null.
        // Example: "12/03/1980" becomes "12031980".
        string birthdateWithoutSlash = GetDateWithoutSlashes(_projectManager.CurrentProject.Declarant.Individual.BirthDate);
        // The email is split so that "user@domain" fills D5GE1 with "user" and D5GE2 with
        // "domain". The helper's fallback guarantees both indexes exist.
        string[] individualEmail = GetSplitEmail(_projectManager.CurrentProject.Declarant.Individual.EmailAddress);
        string[] otherIndividualEmail = GetSplitEmail(_projectManager.CurrentProject.Declarant.OtherIndividual.EmailAddress);

        var data = new List<KeyValuePair<string, string>>();


        // IsIndividual picks exactly one of the two name groups. The list holds either the D1
        // fields from Individual or the D2 fields from LegalEntity, never both.
        if (_projectManager.CurrentProject.Declarant.IsIndividual)
        {
            data.AddRange(
            [
                new KeyValuePair<string, string>("D1N_nom",
                    _projectManager.CurrentProject.Declarant.Individual.LastName ?? string.Empty),
                new KeyValuePair<string, string>("D1P_prenom",
                    _projectManager.CurrentProject.Declarant.Individual.FirstName ?? string.Empty),
                new KeyValuePair<string, string>("D1A_naissance",
                    birthdateWithoutSlash),
                new KeyValuePair<string, string>("D1C_commune",
                    _projectManager.CurrentProject.Declarant.Individual.Municipality ?? string.Empty),
                new KeyValuePair<string, string>("D1D_dept",
                    _projectManager.CurrentProject.Declarant.Individual.Department ?? string.Empty),
                new KeyValuePair<string, string>("D1E_pays",
                    _projectManager.CurrentProject.Declarant.Individual.Country ?? string.Empty)
            ]);
        }
        else
        {
            // Legal entity branch: the six D2 fields all come from LegalEntity, which must be
            // non-null on this path.
            data.AddRange(
            [
                new KeyValuePair<string, string>("D2N_nom",
                    _projectManager.CurrentProject.Declarant.LegalEntity.LastName ?? string.Empty),
                new KeyValuePair<string, string>("D2P_prenom",
                    _projectManager.CurrentProject.Declarant.LegalEntity.FirstName ?? string.Empty),
                new KeyValuePair<string, string>("D2D_denomination",
                    _projectManager.CurrentProject.Declarant.LegalEntity.Denomination ?? string.Empty),
                new KeyValuePair<string, string>("D2R_raison",
                    _projectManager.CurrentProject.Declarant.LegalEntity.CompanyName ?? string.Empty),
                new KeyValuePair<string, string>("D2S_siret",
                    _projectManager.CurrentProject.Declarant.LegalEntity.SiretNumber ?? string.Empty),
                new KeyValuePair<string, string>("D2J_type",
                    _projectManager.CurrentProject.Declarant.LegalEntity.CompanyType ?? string.Empty)
            ]);
        }

        // This block is added in every case. The D3 address and contact fields come from
        // Individual even when the declarant is a legal entity. The D4 group mixes OtherIndividual
        // for names, address and contact with OtherLegalEntity for company fields. The two flag
        // fields are always set to true.ToString(), which yields "True".
        data.AddRange(
        [
            new KeyValuePair<string, string>("D3N_numero",
                _projectManager.CurrentProject.Declarant.Individual.StreetNumber ?? string.Empty),
            new KeyValuePair<string, string>("D3V_voie",
                _projectManager.CurrentProject.Declarant.Individual.StreetName ?? string.Empty),
            new KeyValuePair<string, string>("D3W_lieudit",
                _projectManager.CurrentProject.Declarant.Individual.PlaceName ?? string.Empty),
            new KeyValuePair<string, string>("D3L_localite",
                _projectManager.CurrentProject.Declarant.Individual.Locality ?? string.Empty),
            new KeyValuePair<string, string>("D3C_code", _projectManager.CurrentProject.Declarant.Individual.Cp ?? string.Empty),
            new KeyValuePair<string, string>("D3B_boite",
                _projectManager.CurrentProject.Declarant.Individual.Bp ?? string.Empty),
            new KeyValuePair<string, string>("D3X_cedex",
                _projectManager.CurrentProject.Declarant.Individual.Cedex ?? string.Empty),
            new KeyValuePair<string, string>("D3T_telephone",
                _projectManager.CurrentProject.Declarant.Individual.PhoneNumber ?? string.Empty),
            new KeyValuePair<string, string>("D3K_indicatif",
                _projectManager.CurrentProject.Declarant.Individual.AbroadIndicative ?? string.Empty),
            new KeyValuePair<string, string>("D5GE1_email",
                individualEmail[0]),
            new KeyValuePair<string, string>("D5GE2_email",
                individualEmail[1]),
            new KeyValuePair<string, string>("D3P_pays",
                _projectManager.CurrentProject.Declarant.Individual.AbroadCountry ?? string.Empty),
            new KeyValuePair<string, string>("D3D_division",
                _projectManager.CurrentProject.Declarant.Individual.AbroadTerritorialDivision ?? string.Empty),
            new KeyValuePair<string, string>("D4N_nom",
                _projectManager.CurrentProject.Declarant.OtherIndividual.LastName ?? string.Empty),
            new KeyValuePair<string, string>("D4P_prenom",
                _projectManager.CurrentProject.Declarant.OtherIndividual.FirstName ?? string.Empty),
            new KeyValuePair<string, string>("D4MD1_denomination",
                _projectManager.CurrentProject.Declarant.OtherLegalEntity.Denomination ?? string.Empty),
            new KeyValuePair<string, string>("D4R_raison",
                _projectManager.CurrentProject.Declarant.OtherLegalEntity.CompanyName ?? string.Empty),
            new KeyValuePair<string, string>("D4MS1_siret",
                _projectManager.CurrentProject.Declarant.OtherLegalEntity.SiretNumber ?? string.Empty),
            new KeyValuePair<string, string>("D4MT1_typesociete",
                _projectManager.CurrentProject.Declarant.OtherLegalEntity.CompanyType ?? string.Empty),
            new KeyValuePair<string, string>("D4Q_numero",
                _projectManager.CurrentProject.Declarant.OtherIndividual.StreetNumber ?? string.Empty),
            new KeyValuePair<string, string>("D4V_voie",
                _projectManager.CurrentProject.Declarant.OtherIndividual.StreetName ?? string.Empty),
            new KeyValuePair<string, string>("D4W_lieudit",
                _projectManager.CurrentProject.Declarant.OtherIndividual.PlaceName ?? string.Empty),
            new KeyValuePair<string, string>("D4L_localite",
                _projectManager.CurrentProject.Declarant.OtherIndividual.Locality ?? string.Empty),
            new KeyValuePair<string, string>("D4C_code", _projectManager.CurrentProject.Declarant.OtherIndividual.Cp ?? string.Empty),
            new KeyValuePair<string, string>("D4B_boite",
                _projectManager.CurrentProject.Declarant.OtherIndividual.Bp ?? string.Empty),
            new KeyValuePair<string, string>("D4X_cedex",
                _projectManager.CurrentProject.Declarant.OtherIndividual.Cedex ?? string.Empty),
            new KeyValuePair<string, string>("D4E_pays",
                _projectManager.CurrentProject.Declarant.OtherIndividual.AbroadCountry ?? string.Empty),
            new KeyValuePair<string, string>("D4D_division",
                _projectManager.CurrentProject.Declarant.OtherIndividual.AbroadTerritorialDivision ?? string.Empty),
            new KeyValuePair<string, string>("D4T_telephone",
                _projectManager.CurrentProject.Declarant.OtherIndividual.PhoneNumber ?? string.Empty),
            new KeyValuePair<string, string>("D4I_indicatif",
                _projectManager.CurrentProject.Declarant.OtherIndividual.AbroadIndicative ?? string.Empty),
            new KeyValuePair<string, string>("D4GE1_email",
                otherIndividualEmail[0]),
            new KeyValuePair<string, string>("D4GE2_email",
                otherIndividualEmail[1]),
            new KeyValuePair<string, string>("T2Q_numero",
                _projectManager.CurrentProject.Declarant.LandAndProject.Number ?? string.Empty),
            new KeyValuePair<string, string>("T2V_voie",
                _projectManager.CurrentProject.Declarant.LandAndProject.Street ?? string.Empty),
            new KeyValuePair<string, string>("T2W_lieudit",
                _projectManager.CurrentProject.Declarant.LandAndProject.Locality ?? string.Empty),
            new KeyValuePair<string, string>("T2L_localite",
                _projectManager.CurrentProject.Declarant.LandAndProject.Town ?? string.Empty),
            new KeyValuePair<string, string>("T2C_code",
                _projectManager.CurrentProject.Declarant.LandAndProject.PostalCode ?? string.Empty),
            new KeyValuePair<string, string>("C2ZA1_nouvelle",
                true.ToString()),
            new KeyValuePair<string, string>("C5ZE1_piscine",
                true.ToString()),
            new KeyValuePair<string, string>("C2ZD1_description",
                _projectManager.CurrentProject.Declarant.LandAndProject.Description ?? string.Empty),
            new KeyValuePair<string, string>("T2F_prefixe",
                _projectManager.CurrentProject.SelectedParcel.Parcel.properties.sheet),
            new KeyValuePair<string, string>("T2S_section",
                _projectManager.CurrentProject.SelectedParcel.Parcel.properties.section),
            new KeyValuePair<string, string>("T2N_numero",
                _projectManager.CurrentProject.SelectedParcel.Parcel.properties.number)
        ]);


        // The area field is left out entirely when the area is exactly 0.0. Otherwise Math.Round
        // uses the default midpoint-to-even rule, so 150.5 gives "150" and 151.5 gives "152". The
        // result is then formatted with the current culture.
        if (_projectManager.CurrentProject.SelectedParcel.Area != 0.0)
        {
            data.Add(new KeyValuePair<string, string>("T2T_superficie",
                Math.Round(_projectManager.CurrentProject.SelectedParcel.Area).ToString(CultureInfo.CurrentCulture)));
        }

        // The list keeps insertion order: the declarant-type group, then the shared block, then
        // the optional area.
        return data;
    }

    /// <summary>
    /// Copies the five descriptive notice texts. Only CurrentProject is checked, so
    /// DescriptiveNotice itself must be non-null.
    /// </summary>
    public List<KeyValuePair<string, string>> GetDescriptiveNoticeData()
    {
        if (_projectManager.CurrentProject == null)
        {
            throw new InvalidOperationException("Cannot retrieve declarant data because the current project is null.");
        }

        var data = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("DN_project_description",
                _projectManager.CurrentProject.DescriptiveNotice.ProjectDescription ?? string.Empty),
            new KeyValuePair<string, string>("DN_materials_and_colors_description",
                _projectManager.CurrentProject.DescriptiveNotice.MaterialsColorsDescription ?? string.Empty),
            new KeyValuePair<string, string>("DN_construction_or_break_type_description",
                _projectManager.CurrentProject.DescriptiveNotice.ConstructionBreakDescription ?? string.Empty),
            new KeyValuePair<string, string>("DN_green_spaces_description",
                _projectManager.CurrentProject.DescriptiveNotice.GreenSpacesDescription ?? string.Empty),
            new KeyValuePair<string, string>("DN_additional_information",
                _projectManager.CurrentProject.DescriptiveNotice.AdditionalInformation ?? string.Empty)
        };

        return data;
    }

    /// <summary>
    /// Takes the project owner names and the builder details from the current project's first
    /// page.
    /// </summary>
    public List<KeyValuePair<string, string>> GetFirstPageData()
    {
        // Only CurrentProject is checked. ProjectOwner, FirstPage and FirstPage.Builder must all
        // be non-null or the initializer below throws.
        if (_projectManager.CurrentProject == null)
        {
            throw new InvalidOperationException("Cannot retrieve declarant data because the current project is null.");
        }

        var data = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("FP_project_owner_first_name",
                _projectManager.CurrentProject.ProjectOwner.FirstName ?? string.Empty),
            new KeyValuePair<string, string>("FP_project_owner_last_name",
                _projectManager.CurrentProject.ProjectOwner.LastName ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_company_name",
                _projectManager.CurrentProject.FirstPage.Builder.CompanyName ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_street_number",
                _projectManager.CurrentProject.FirstPage.Builder.StreetNumber ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_street_name",
                _projectManager.CurrentProject.FirstPage.Builder.StreetName ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_place_name",
                _projectManager.CurrentProject.FirstPage.Builder.PlaceName ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_postal_code",
                _projectManager.CurrentProject.FirstPage.Builder.Cp ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_municipality",
                _projectManager.CurrentProject.FirstPage.Builder.Municipality ?? string.Empty),
            new KeyValuePair<string, string>("FP_builder_country",
                _projectManager.CurrentProject.FirstPage.Builder.Country ?? string.Empty)
        };

        return data;
    }

    /// <summary>
    /// Null, empty or whitespace input gives an empty string. Otherwise every "/" is removed and
    /// any other separator is kept, so "1980-03-12" comes back unchanged.
    /// </summary>
    private static string GetDateWithoutSlashes(string date)
    {
        if (string.IsNullOrWhiteSpace(date))
        {
            return string.Empty;
        }

        return date.Replace("/", string.Empty);
    }

    private static string[] GetSplitEmail(string email)
    {
        if (!string.IsNullOrWhiteSpace(email) && email.Contains('@'))
        {
            return email.Split("@");
        }

        // The two-element fallback covers null, blank or at-less input, so callers can always
        // index [0] and [1].
        return [string.Empty, string.Empty];
    }
}

/*
 * Everything saved for one project: location and map state, address, CERFA, parcels, declarant,
 * first page, descriptive notice, image lists, and per-view statuses and map settings. Most
 * members start as empty objects rather than null. BindAddressToCerfa pushes the address into the
 * CERFA, and ReadEldanixExportFile loads an optional export file from the project folder.
 */
using BeltaBex.AvaloniaUtils;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.AvaloniaUtils.Models.IShapeModel;
using BeltaBex.Models.Address;
using BeltaBex.Models.Declarant;
using BeltaBex.Models.DescriptiveNotice;
using BeltaBex.Models.FirstPage;
using BeltaBex.Models.Parcel;
using BeltaBex.Services.PoolData;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace BeltaBex.Models.ProjectManager
{
    public class ProjectModel
    {
        public string Name { get; set; } = string.Empty;
        public string FolderPath { get; set; } = string.Empty;
        public string ProjectThumbnailFile { get; set; } = string.Empty;
        public string SettingsFile { get; set; } = string.Empty;
        public List<double> CurrentGeoPosition { get; set; } = new List<double>();
        public int CurrentGeoScale { get; set; }
        public AddressModel Address { get; set; } = new();
        public CerfaModel Cerfa { get; set; } = new CerfaModel();
        /// <summary>
        /// Null until assigned, despite its non-nullable type.
        /// </summary>
        public ParcelPosition ParcelPosition { get; set; } = null!;
        public IReadOnlyList<ParcelModel?> ParcelList { get; set; } = Array.Empty<ParcelModel>();
        public Dictionary<string, List<double>> GeoInformation { get; set; } = new Dictionary<string, List<double>>();
        public List<ShapeDto> ShapeList { get; set; } = new List<ShapeDto>();
        /// <summary>
        /// Defaults to an empty parcel whose outline is missing, so its Area is 0.
        /// </summary>
        public ParcelModel? SelectedParcel { get; set; } = new ParcelModel();
        public DeclarantModel Declarant { get; set; } = new DeclarantModel();
        public FirstPageModel FirstPage { get; set; } = new FirstPageModel();
        /// <summary>
        /// The owner shown on the first page, kept in FirstPage and saved there.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ProjectOwner ProjectOwner { get => FirstPage.ProjectOwner; set => FirstPage.ProjectOwner = value; }
        public DescriptiveNoticeModel DescriptiveNotice { get; set; } = new DescriptiveNoticeModel();
        public List<Models.LorveRelImage.RentaRaImageDTO> LorveRelImageList { get; set; } = new();
        public Dictionary<string, bool> RentaRaImageToggleSwitchStates { get; set; } = new();

        public ObservableDictionary<string, bool> CompletedViewStatuses { get; set; } = new();
        /// <summary>
        /// Typed as IDictionary but defaulting to ObservableDictionary, so any dictionary can be
        /// assigned here, unlike CompletedViewStatuses.
        /// </summary>
        public IDictionary<string, int> ViewGeoScales { get; set; } = new ObservableDictionary<string, int>();
        public IDictionary<string, string> ViewGeoMapTypes { get; set; } = new ObservableDictionary<string, string>();

        /// <summary>
        /// Shared by every read. Quoted numbers in the export, such as "12.5", are accepted for
        /// numeric properties.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        /// <summary>
        /// Copies the project's address into the CERFA land fields and returns the CERFA.
        /// </summary>
        public CerfaModel BindAddressToCerfa()
        {
            // A missing properties object is replaced by a new one so the copy does not throw; the
            // CERFA fields then receive its default values.
            var properties = Address.Address.properties ?? new AddressProperties();
            Cerfa.Partnum = properties.housenumber;
            Cerfa.Partvoie = properties.street;
            Cerfa.Partlieu = properties.lieudit;
            Cerfa.Partcp = properties.postcode;
            Cerfa.Partcom = properties.city;
            // Returns the project's own CerfaModel, not a copy, so later edits to it change the
            // project.
            return Cerfa;
        }

        public async Task<PoolData?> ReadEldanixExportFile()
        {
            var eldanixExportFilePath = Path.Combine(FolderPath, "os3dexport.json");
            if (!File.Exists(eldanixExportFilePath))
            {
                // A missing export file is not an error; callers receive null.
                return null;
            }

            try
            {
                return JsonSerializer.Deserialize<PoolData>(await File.ReadAllTextAsync(eldanixExportFilePath), JsonSerializerOptions);
            }
            catch (Exception)
            {
                // Any read or parse failure also gives null, so callers cannot tell a corrupt file
                // from an absent one.
                return null;
            }
        }
    }
}

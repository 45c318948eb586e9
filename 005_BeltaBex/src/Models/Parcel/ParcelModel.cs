namespace BeltaBex.Models.Parcel
{
    /// <summary>
    /// Lower-case property names match the JSON field names directly, so renaming them changes what
    /// deserializes.
    /// </summary>
    public class ParcelRoot
    {
        public string type { get; set; } = string.Empty;
        public List<ParcelFeature> features { get; set; } = new();
    }

    public class ParcelFeature
    {
        public string type { get; set; } = string.Empty;
        public ParcelGeometry geometry { get; set; } = new();
        public ParcelProperties properties { get; set; } = new();
    }

    public class ParcelGeometry
    {
        public string type { get; set; } = string.Empty;
        /// <summary>
        /// A flat coordinate list for the feature point, unlike the nested rings in
        /// ParcelTrueGeometry.
        /// </summary>
        public List<double> coordinates { get; set; } = new();
    }

    public class ParcelProperties
    {
        public string id { get; set; } = string.Empty;
        public string departmentcode { get; set; } = string.Empty;
        public string municipalitycode { get; set; } = string.Empty;
        public string oldmunicipalitycode { get; set; } = string.Empty;
        public string districtcode { get; set; } = string.Empty;
        public string section { get; set; } = string.Empty;
        public string sheet { get; set; } = string.Empty;
        public string number { get; set; } = string.Empty;
        public string city { get; set; } = string.Empty;
        public double distance { get; set; }
        public double score { get; set; }
        public ParcelTrueGeometry truegeometry { get; set; } = new();
        public string _type { get; set; } = string.Empty;
        /// <summary>
        /// Builds a one-line summary of every property except geometry and _type; numbers use the
        /// current culture format.
        /// </summary>
        public string FullInfos => $"id: {id} | departmentcode: {departmentcode} | municipalitycode: {municipalitycode} | oldmunicipalitycode: {oldmunicipalitycode} | districtcode: {districtcode} | section: {section} | sheet: {sheet} | number: {number} | city: {city} | distance: {distance} | score: {score} ";
    }

    public class ParcelTrueGeometry
    {
        public string? type { get; set; }
        /// <summary>
        /// Polygon rings as lists of positions; both members are nullable, so the geometry may be
        /// absent.
        /// </summary>
        public List<List<List<double>>>? coordinates { get; set; }
    }

}

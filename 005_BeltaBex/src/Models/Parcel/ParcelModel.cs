/*
 * Parcel search results shaped as a feature collection: ParcelRoot holds features whose properties
 * carry codes, a search distance and score, and an outline polygon in truegeometry. ParcelModel
 * wraps one feature for the parcel list, adds a generated IsSelected property and computes the
 * area of the outline from its coordinates.
 */
using BeltaBex.Models.Address;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BeltaBex.Models.Parcel
{
    /// <summary>
    /// One cadastral parcel as found by the address lookup, with its selection state in the parcel
    /// list.
    /// </summary>
    public partial class ParcelModel : ObservableObject
    {
        public ParcelFeature Parcel { get; set; } = new();

        /// <summary>
        /// The toolkit generates the public IsSelected property, with change notification, from
        /// this field, which is why the class is partial.
        /// </summary>
        [ObservableProperty] private bool _isSelected;

        /// <summary>
        /// Surface in square metres of the parcel outline (outer ring less its holes), projected
        /// locally from degrees; 0 when the outline is absent.
        /// </summary>
        public double Area
        {
            get
            {
                var rings = Parcel.properties.truegeometry?.coordinates;
                if (rings is null || rings.Count == 0) return 0;

                const double earthRadius = 6378137.0;
                var area = 0.0;
                for (var r = 0; r < rings.Count; r++)
                {
                    var ring = rings[r];
                    // A ring with fewer than three points encloses nothing and is skipped. If that
                    // ring is the first one, the next ring is still subtracted, because only index
                    // 0 adds.
                    if (ring.Count < 3) continue;
                    // Index 1 of each point is treated as latitude. Scaling index 0 by the cosine
                    // of the ring's mean latitude gives a locally flat grid in which one unit
                    // spans the same distance on both axes.
                    var cosLat = Math.Cos(ring.Average(p => p[1]) * Math.PI / 180);
                    var sum = 0.0;
                    for (var i = 0; i < ring.Count; i++)
                    {
                        var a = ring[i];
                        // The modulo closes the ring with the edge from the last point to the
                        // first. A ring that already repeats its first point adds a zero term
                        // there, so both forms give the same sum.
                        var b = ring[(i + 1) % ring.Count];
                        sum += a[0] * cosLat * b[1] - b[0] * cosLat * a[1];
                    }
                    // This is the shoelace result with its sign dropped, so winding order does not
                    // matter, multiplied by (radius·π/180)², about 1.239e10 m² per square degree.
                    // Example: a 0.001° square at the equator gives a sum of 2e-6, so 1e-6 ×
                    // 1.239e10 ≈ 12,392 m².
                    var ringArea = Math.Abs(sum) / 2 * Math.Pow(earthRadius * Math.PI / 180, 2);
                    // The first ring counts as the outer boundary and every later ring as a hole.
                    area += r == 0 ? ringArea : -ringArea;
                }
                return area;
            }
        }
    }

    /// <summary>
    /// The parcel search inputs saved with the project: postal code, town, section, number and the
    /// towns found for the postal code.
    /// </summary>
    public record ParcelPosition(string PostalCode, string Town, string Section, string Number, List<AddressModel> AvailableTowns);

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
        public string FullInfos => $"id: {id} | departmentcode: {departmentcode} | municipalitycode: {municipalitycode} | oldmunicipalitycode: {oldmunicipalitycode} | districtcode: {districtcode} | section: {section} | sheet: {sheet} | number: {number} | city: {city} | distance: {distance} | score: {score} ";
    }

    public class ParcelTrueGeometry
    {
        public string? type { get; set; }
        public List<List<List<double>>>? coordinates { get; set; }
    }

}

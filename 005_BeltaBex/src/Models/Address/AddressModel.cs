/*
 * Models an address lookup result shaped as a feature with a type, a coordinate list and
 * properties; AddressModel wraps one with a principal-residence flag and shows the properties'
 * label as its text.
 */
namespace BeltaBex.Models.Address
{
    public class AddressFeature
    {
        public string type { get; set; } = string.Empty;
        public AddressGeometry geometry { get; set; } = new();
        public AddressProperties? properties { get; set; } = new();
    }

    public class AddressGeometry
    {
        public string type { get; set; } = string.Empty;
        public List<double> coordinates { get; set; } = new();
    }

    public class AddressModel
    {
        public AddressFeature Address { get; set; } = new();
        public bool IsResidencePrincipal { get; set; }

        public override string ToString() => this.Address.properties.label;
    }
}

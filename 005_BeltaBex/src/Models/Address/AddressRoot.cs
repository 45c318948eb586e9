/*
 * Top-level container holding a type string and a list of address features.
 */
using System.Collections.Generic;

namespace BeltaBex.Models.Address
{
    public class AddressRoot
    {
        public string type { get; set; } = string.Empty!;
        public List<AddressFeature> features { get; set; } = new List<AddressFeature>();
    }
}

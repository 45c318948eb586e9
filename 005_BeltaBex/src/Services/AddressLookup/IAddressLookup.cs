/*
 * Asynchronous lookups between typed-in addresses, postal codes, towns and parcels, returning
 * read-only lists or a single AddressModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BeltaBex.Models.Address;
using BeltaBex.Models.Parcel;

namespace BeltaBex.Services.AddressLookup
{
    public interface IAddressLookup
    {
        Task<IReadOnlyList<AddressModel>> GetGeoPortalAddressListAsync(string inputAddress);
        Task<IReadOnlyList<ParcelModel>> GetGeoPortalParcelListOldAsync(AddressModel address);
        Task<AddressModel> GetAddressFromParcelAsync(ParcelModel parcel);

        /// <summary>
        /// Number and sheet default to empty strings, so only municipality, department and section
        /// must be passed.
        /// </summary>
        Task<IReadOnlyList<ParcelModel>> GetGeoPortalParcelListAsync(string municipalityCode,
            string departmentCode, string section, string number = "", string sheet = "");

        Task<IReadOnlyList<AddressModel>> GetTownListFromPostalCodeAsync(string postalCode);
    }
}

/*
 * Properties of one address result: a precision score, coordinates and text fields that default to
 * empty strings. DepartmentCode and MunicipalityCode split citycode after its first two
 * characters. For citycode "12345", DepartmentCode is "12" and MunicipalityCode is "345".
 */
namespace BeltaBex.Models.Address
{
    public class AddressProperties
    {
        /// <summary>
        /// Precision de la geo loc
        /// </summary>
        public double Score { get; set; } = default!;
        public string label { get; set; } = string.Empty!;
        public string housenumber { get; set; } = string.Empty!;
        public string id { get; set; } = string.Empty!;
        public string name { get; set; } = string.Empty!;
        public string postcode { get; set; } = string.Empty!;
        public string citycode { get; set; } = string.Empty!;
        public double x { get; set; } = default!;
        public double y { get; set; } = default!;
        public string city { get; set; } = string.Empty!;
        public string context { get; set; } = string.Empty!;
        public string type { get; set; } = string.Empty!;
        public double importance { get; set; } = default!;
        public string street { get; set; } = string.Empty!;
        public string _type { get; set; } = string.Empty!;
        public string lieudit { get; set; } = string.Empty!;
        public string DepartmentCode
        {
            get
            {
                // A city code of two characters or fewer gives an empty department code rather
                // than the whole code; citycode must not be null, and its empty default keeps this
                // getter from throwing.
                if (citycode.Length <= 2)
                {
                    return string.Empty;
                }
                return citycode.Substring(0, 2);
            }
        }
        public string MunicipalityCode
        {
            get
            {
                // Uses the same length rule as DepartmentCode, so the two codes are both empty or
                // both filled.
                if (citycode.Length <= 2)
                {
                    return string.Empty;
                }
                return citycode.Substring(2, citycode.Length - 2);
            }
        }
    }
}

/*
 * One cover entry read from JSON, keyed by the main item's vendor code.
 */
namespace SoldeVan.Model
{
    public class CoverPair
    {
        public string MainVendorCode;

        public string VendorCode;

        public string Name;

        public string Performance;

        public string Units;

        public string Mass;

        /// <summary>
        /// Stays 1 when the JSON omits Count.
        /// </summary>
        public int Count = 1;
    }
}

/*
 * Describes a fastener item by vendor code, name, performance and count, with a preset for cover
 * connections.
 */
namespace SoldeVan.Model
{
    public class ConnectingFastener
    {
        /// <summary>
        /// Returns a new object on each get, so changing Count on one doesn't affect the next.
        /// </summary>
        public static ConnectingFastener CoverConnectionFastener
        {
            get
            {
                return new ConnectingFastener()
                {
                    VendorCode = "CMZ12-VT-05-008",
                    Name = "Винт для электрического соединения М5х8\u00A0SYNONIX",
                    Count = 1
                };
            }
        }

        public string VendorCode { get; set; }
        
        public string Name { get; set; }
        
        public string Performance { get; set; }

        public int Count { get; set; }
    }
}

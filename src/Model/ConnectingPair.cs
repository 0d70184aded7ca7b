/*
 * Holds a rule that pairs two connection descriptions with the fasteners that join them.
 */
using System.Collections.Generic;

namespace SoldeVan.Model
{
    public class ConnectingPair
    {
        public ConnectionInfo FirstConnection { get; set; }

        public ConnectionInfo SecondConnection { get; set; }
        public List<ConnectingFastener> ConnectingFasteners { get; set; }

        /// <summary>
        /// Newtonsoft calls this before filling members, so parts left out of the JSON stay empty
        /// instead of null.
        /// </summary>
        public ConnectingPair()
        {
            FirstConnection = new ConnectionInfo();
            SecondConnection = new ConnectionInfo();
            ConnectingFasteners = new List<ConnectingFastener>();
        }
    }
}

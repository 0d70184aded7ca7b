/*
 * Checks that a connection's parent block holds an allowed value for every attribute listed in a
 * ConnectionInfo.
 */
using System.Linq;
using SoldeVan.Model;
using SoldeVan.Model.Connections;

namespace SoldeVan.Extension
{
    static class ConnectionInfoExtension
    {
        public static bool IsSuitable(this ConnectionInfo connectioninfo, Connection connection)
        {
            AcadBlockRef parent = connection.Parent;
            // A connection without a parent block never matches. If the attribute map is empty,
            // any connection that has a parent matches.
            if (parent == null)
                return false;
            foreach (var item in connectioninfo.Attributes)
            {
                string nameAttr = item.Key;
                var values = item.Value;
                var attrValue = parent.GetValueFromAttr(nameAttr);
                // The parent's attribute value must be one of the allowed values, or the whole
                // check fails.
                if (!values.Contains(attrValue))
                    return false;
            }
            return true;
        }
    }
}

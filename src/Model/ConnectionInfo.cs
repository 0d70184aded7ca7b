/*
 * Holds a named connection whose attributes map each key to a list of values.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Model
{
    public class ConnectionInfo
    {
        public string Name { get; set; }

        public Dictionary<string, List<string>> Attributes { get; set; }

        public ConnectionInfo()
        {
            Attributes = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Parses "key: v1, v2; key2: v3", so "type: A, B; size:10" gives type -&gt; [A, B] and
        /// size -&gt; [10]. Segments without a colon are skipped and text after a second colon is
        /// ignored. A key already present, from this call or an earlier one, makes Add throw.
        /// </summary>
        public void SetAttrs(string attrsAsString)
        {
            var attrSet = attrsAsString.Split(';');

            foreach (var attr in attrSet)
            {
                var pair = attr.Split(':');

                if (pair.Length < 2)
                    continue;

                string keyAttr = pair[0]?.Trim() ?? "";
                List<string> valueAttr = pair[1]
                    .Split(',')
                    .Select(x => x.Trim()).ToList();

                Attributes.Add(keyAttr, valueAttr);
            }

            return;
        }
    }
}

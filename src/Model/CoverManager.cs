/*
 * Loads cover rules from CoverPairs.json beside the running assembly into a lazy singleton and
 * looks up the cover for a main vendor code. RemovePairs drops the instance so the next
 * GetInstance reads the file again.
 */
using Autodesk.AutoCAD.Runtime;
using SoldeVan.Model.Connections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace SoldeVan.Model
{
    internal class CoverManager
    {
        private static CoverManager _instance;

        private List<CoverPair> _pairs = new List<CoverPair>();
        private string _fileName = "CoverPairs.json";

        private CoverManager()
        {
            string dllPath = Assembly.GetExecutingAssembly().Location;
            string filePath = Path.GetDirectoryName(dllPath);
            string jsonFilePath = Path.Combine(filePath, _fileName);

            // A missing file throws and leaves _instance null, so a later GetInstance retries.
            if (File.Exists(jsonFilePath))
            {
                using (StreamReader file = File.OpenText(jsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    if (serializer.Deserialize(file, typeof(List<CoverPair>)) is List<CoverPair> loadedPairs)
                        _pairs = loadedPairs;
                }
            }
            else
                throw new System.Exception($"Не найден файл \"{_fileName}\"");
        }

        public static CoverManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CoverManager();
            }

            return _instance;
        }

        public static void RemovePairs()
        {
            _instance = null;
        }

        /// <summary>
        /// Exact, case-sensitive match on MainVendorCode; the first match wins, and null means
        /// there is none.
        /// </summary>
        public CoverPair GetCover(string mainName)
        {
            return _pairs.FirstOrDefault(x => x.MainVendorCode == mainName );
        }
    }
}

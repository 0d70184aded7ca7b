/*
 * Loads the connection pairing rules from ConnectionPairs.json next to the running assembly and
 * answers lookups on them. PairsManager is a lazy singleton: the first GetInstance reads the file,
 * and RemovePairs drops the instance so the next call reads it again. PairConnection holds two
 * connections, and its equality ignores their order.
 */
using SoldeVan.Model.Connections;
using SoldeVan.Extension;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SoldeVan.Model
{
    internal class PairConnection
    {
        public readonly Connection First;
        public readonly Connection Second;

        public PairConnection(Connection first, Connection second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// (a, b) equals (b, a); the members are compared with ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PairConnection pairConnection)
                return First == pairConnection.First && Second == pairConnection.Second ||
                    First == pairConnection.Second && Second == pairConnection.First;
            
            return false;
        }
    }

    internal class PairsManager
    {
        private static PairsManager _instance;

        private List<ConnectingPair> _pairs = new List<ConnectingPair>();

        private string _fileName = "ConnectionPairs.json";

        private PairsManager()
        {
            string dllPath = Assembly.GetExecutingAssembly().Location;
            string filePath = Path.GetDirectoryName(dllPath);
            string jsonFilePath = Path.Combine(filePath, _fileName);

            // A missing file throws and leaves _instance null, so the next GetInstance tries
            // again. A file that deserializes to null leaves the list empty.
            if (File.Exists(jsonFilePath))
            {
                using (StreamReader file = File.OpenText(jsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    if (serializer.Deserialize(file, typeof(List<ConnectingPair>)) is List<ConnectingPair> loadedPairs)
                       _pairs = loadedPairs;
                }
            }
            else
                throw new Exception($"Не найден файл \"{_fileName}\"");

        }

        public static PairsManager GetInstance()
        {
            if(_instance == null)
            {
                _instance = new PairsManager();
            }

            return _instance;
        }


        public static void RemovePairs()
        {
            _instance = null;
        }



        /// <summary>
        /// Collects partner names from both sides of each pair, drops null or empty ones and
        /// removes repeats, keeping the order they were first seen. Example: pairs (A,B), (C,A),
        /// (A,B) give [B, C] for A.
        /// </summary>
        public List<string> GetConnectionTypes(string mainconnectionType)
        {
            List<string> types = new List<string>();

            types.AddRange(_pairs
                .Where(x => x.FirstConnection.Name == mainconnectionType)
                .Select(x => x.SecondConnection.Name)
                .ToList());

            types.AddRange(_pairs
                .Where(x => x.SecondConnection.Name == mainconnectionType)
                .Select(x => x.FirstConnection.Name)
                .ToList());

            return types.Where(x => !string.IsNullOrEmpty(x))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Returns the first pair in file order that IsSuitable accepts, or null, so earlier
        /// entries win when several fit.
        /// </summary>
        public ConnectingPair GetConnectingPair(Connection firstConnection, Connection secondConnection)
        {
            return _pairs.FirstOrDefault(x => x.IsSuitable(firstConnection, secondConnection));
        }

        public ConnectingPair GetSimpleConnection(string firstConnection)
        {
            return null;
        }
    }


}

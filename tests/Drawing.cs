/*
 * Test helpers that open a drawing from the Drawings folder beside the test binaries with scripted
 * editor input, fetch objects by hexadecimal handle and read dynamic block properties; the
 * assembly attribute runs tests one at a time, since they share the static document manager and
 * swap the console.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldeVan.Tests
{
    /// <summary>Opens the test drawings as the host does and reads their objects back.</summary>
    internal static class Drawing
    {
        public static Document Open(string name, string input = "")
        {
            // The input string becomes the editor's reader, so each prompt of the command under
            // test reads its answer from it.
            Document doc = Application.DocumentManager.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drawings", name), false);
            doc.Editor.Input = new StringReader(input);
            return doc;
        }

        public static T Get<T>(this Document doc, string handle) where T : DBObject
        {
            // The handle text is parsed as hexadecimal, so "A1" becomes 161.
            return (T)doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0).GetObject(OpenMode.ForRead);
        }

        public static object Property(this BlockReference block, string name)
        {
            // First throws if the block has no property of that name.
            return block.DynamicBlockReferencePropertyCollection.First(x => x.PropertyName == name).Value;
        }
    }
}

// Stand-in for the CAD host's .NET API (documents): one collection of open drawings, shared by both
// Application classes; a drawing is opened from the stand-in's JSON drawing file.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
    }

    public class DocumentCollection
    {
        internal DocumentCollection() { }

        public Document MdiActiveDocument { get; set; }

        /// <summary>Reads the drawing file and makes it the active document.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            MdiActiveDocument = new Document(DrawingFile.Read(fileName));
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager => Database.TransactionManager;

        public DocumentLock LockDocument() => new DocumentLock();
    }

    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock() { }

        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

// Stand-in for the CAD host's .NET API (runtime): the command attribute, the plug-in interface and
// the class objects that the plug-in compares.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }

        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public class RXClass
    {
        internal RXClass(Type type) { Name = type.Name; }

        public string Name { get; }
    }

    public class RXObject : IDisposable
    {
        private static readonly Dictionary<Type, RXClass> _classes = new Dictionary<Type, RXClass>();

        /// <summary>The same RXClass object for the same type.</summary>
        public static RXClass GetClass(Type type)
        {
            if (!_classes.TryGetValue(type, out RXClass rxClass))
                _classes[type] = rxClass = new RXClass(type);
            return rxClass;
        }

        public virtual object Clone() => MemberwiseClone();

        public void Dispose() { }
    }
}

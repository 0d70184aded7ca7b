// Stand-in for the CAD host: loads the plug-in and calls its Initialize, registers its typed
// commands, opens a drawing, runs the commands read from standard input (their prompts read the
// lines after them), then saves the drawing and calls Terminate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Host.exe DRAWING.json PLUGIN.dll SAVE-AS.json");
                return 2;
            }

            Assembly plugin = Assembly.LoadFrom(Path.GetFullPath(args[1]));
            Type[] types;
            try
            {
                types = plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            Type appType = types.FirstOrDefault(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract);
            var app = appType == null ? null : (IExtensionApplication)Activator.CreateInstance(appType, true);
            app?.Initialize();

            var commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
            var instances = new Dictionary<Type, object>();
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            foreach (MethodInfo method in types.SelectMany(t => t.GetMethods(all)))
            {
                CommandMethodAttribute[] attributes;
                try
                {
                    attributes = method.GetCustomAttributes<CommandMethodAttribute>().ToArray();
                }
                catch (FileNotFoundException)
                {
                    // The method's signature names an assembly that isn't here (WPF under Mono).
                    continue;
                }
                foreach (CommandMethodAttribute attribute in attributes)
                {
                    if (commands.ContainsKey(attribute.GlobalName))
                    {
                        Console.WriteLine($"Command {attribute.GlobalName} is registered already; {method.DeclaringType.Name}.{method.Name} is left out.");
                        continue;
                    }
                    commands[attribute.GlobalName] = () =>
                    {
                        object target = null;
                        // One instance per declaring type, reused by all its later commands; the
                        // host keeps one per document, and only one document opens here.
                        if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                            instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType, true);
                        method.Invoke(target, null);
                    };
                }
            }

            Document doc = Application.DocumentManager.Open(args[0], false);
            doc.Editor.Input = Console.In;

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string name = line.Trim();
                if (name.Length == 0)
                    continue;
                Console.Write($"\nCommand: {name}");
                if (!commands.TryGetValue(name, out Action command))
                {
                    Console.Write($"\nUnknown command \"{name}\".");
                    continue;
                }
                try
                {
                    command();
                }
                catch (TargetInvocationException e)
                {
                    Console.Write($"\n{e.InnerException.GetType().FullName}: {e.InnerException.Message}");
                }
            }

            doc.Database.SaveAs(args[2], DwgVersion.Current);
            Console.WriteLine();
            app?.Terminate();
            return 0;
        }
    }
}

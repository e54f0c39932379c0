// Stand-in for the CAD host: the application, its one drawing, and the command line that loads the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static event EventHandler Idle;

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
    }

    public class Document
    {
        internal Document(TextReader input, TextWriter output)
        {
            Editor = new Editor(Database, input, output);
        }

        public Database Database { get; } = new Database();
        public Editor Editor { get; }
    }

    public static class CommandLine
    {
        public static void Main(string[] args) => Run(Assembly.LoadFrom(args[0]), Console.In, Console.Out);

        /// <summary>Loads the plug-in into a new drawing, runs the typed commands until the input ends, then writes the drawing.</summary>
        public static void Run(Assembly plugin, TextReader input, TextWriter output)
        {
            Document document = new Document(input, output);
            Application.DocumentManager.MdiActiveDocument = document;
            Editor ed = document.Editor;
            BlockTableRecord modelSpace = document.Database.ModelSpace;

            Dictionary<string, Action> commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
            // Unlike AutoCAD's LINE, which keeps asking for next points until Enter, this one
            // draws a single segment from two points and ends.
            commands["LINE"] = () =>
            {
                PromptPointResult start = ed.GetPoint(new PromptPointOptions("Specify first point: "));
                PromptPointResult end = start.Status == PromptStatus.OK ? ed.GetPoint(new PromptPointOptions("Specify next point: ")) : start;
                if (end.Status == PromptStatus.OK)
                {
                    modelSpace.AppendEntity(new Line(start.Value, end.Value));
                }
            };
            // Only a center and a radius are asked for, while AutoCAD's CIRCLE also offers a
            // diameter and other ways to place the circle.
            commands["CIRCLE"] = () =>
            {
                PromptPointResult center = ed.GetPoint(new PromptPointOptions("Specify center point: "));
                PromptDoubleResult radius = center.Status == PromptStatus.OK ? ed.GetDouble(new PromptDoubleOptions("Specify radius: ") { AllowZero = false, AllowNegative = false }) : null;
                if (radius?.Status == PromptStatus.OK)
                {
                    modelSpace.AppendEntity(new Circle(center.Value, Vector3d.ZAxis, radius.Value));
                }
            };

            List<IExtensionApplication> applications = new List<IExtensionApplication>();
            foreach (Type type in plugin.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    applications.Add((IExtensionApplication)Activator.CreateInstance(type));
                    applications[^1].Initialize();
                }
                foreach (MethodInfo method in type.GetMethods())
                {
                    string name = method.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName;
                    if (name != null)
                    {
                        // A new instance of the declaring type is made at each run of the command,
                        // whereas AutoCAD keeps one instance per document for instance command
                        // methods.
                        commands[name] = () => method.Invoke(Activator.CreateInstance(type), null);
                    }
                }
            }

            while (true)
            {
                // The host is idle whenever it waits at its prompt.
                Application.RaiseIdle();
                output.Write("Command: ");
                string line = input.ReadLine();
                output.WriteLine(line);
                if (line == null)
                {
                    break;
                }
                if (commands.TryGetValue(line.Trim(), out Action command))
                {
                    command();
                }
                else
                {
                    ed.WriteMessage($"Unknown command \"{line}\".\n");
                }
            }

            foreach (IExtensionApplication application in applications)
            {
                application.Terminate();
            }
            foreach (Entity entity in modelSpace.Entities)
            {
                output.WriteLine(entity);
            }
        }
    }
}

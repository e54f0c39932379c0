// Stand-in for the CAD host: the runtime types through which it loads a plug-in.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    public enum CommandFlags
    {
        Modal = 0
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute(string globalName, CommandFlags flags) : Attribute
    {
        public string GlobalName { get; } = globalName;
    }
}

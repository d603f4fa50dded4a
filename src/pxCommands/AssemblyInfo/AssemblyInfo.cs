using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace pxCommands.AssemblyInfo
{
    /// <summary>
    /// Liest Name, Ort und Befehle der Assembly in die Felder von mInitialize, die Initialize an das
    /// Bedarfsladen übergibt.
    /// </summary>
    public class AssemblyInfo : pxCommands.acMain.acMain
    {
        public AssemblyInfo()
        {
            Assembly assembly = typeof(AssemblyInfo).Assembly;
            ApplicationName = assembly.GetName().Name;
            ApplicationFileBaseName = Path.GetFileNameWithoutExtension(assembly.Location);
            ApplicationLocation = Path.GetDirectoryName(assembly.Location) + Path.DirectorySeparatorChar;

            CommandsGlobal.Clear();
            CommandsLocal.Clear();
            CommandGroups.Clear();
            foreach (System.Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    foreach (CommandMethodAttribute cmd in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                    {
                        CommandsGlobal.Add(cmd.GlobalName);
                        CommandsLocal.Add(cmd.GlobalName);
                        if (!CommandGroups.Contains(ApplicationName))
                        {
                            CommandGroups.Add(ApplicationName);
                        }
                    }
                }
            }
        }
    }
}

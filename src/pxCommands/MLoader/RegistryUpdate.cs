/*
 * Writes the AutoCAD demand-loading registry entries for one managed application under the current
 * user's product key: the loader path, the load flags, the command list and the command groups.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;

namespace MLoader
{
    /// <summary>
    /// Einträge für das Bedarfsladen von AutoCAD: der Anwendungsschlüssel mit Ladepfad und -optionen,
    /// darunter die Befehle (global = lokal) und die Befehlsgruppen.
    /// </summary>
    public static class RegistryUpdate
    {
        public static void CreateDemandLoadingEntries(string name, string path, List<string> globalCommands, List<string> localCommands,
                                                      List<string> groups, int flags, bool currentUser)
        {
            // Der einzige Aufrufer (mInitialize) schreibt immer für den Benutzer (currentUser).
            string product = HostApplicationServices.Current.UserRegistryProductRootKey;
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(product + @"\Applications\" + name))
            {
                app.SetValue("DESCRIPTION", name, RegistryValueKind.String);
                app.SetValue("LOADCTRLS", flags, RegistryValueKind.DWord);
                app.SetValue("LOADER", path, RegistryValueKind.String);
                app.SetValue("MANAGED", 1, RegistryValueKind.DWord);

                // Commands is rebuilt from scratch, so commands no longer passed in do not stay
                // registered.
                if (app.OpenSubKey("Commands") != null)
                {
                    app.DeleteSubKeyTree("Commands");
                }
                using (RegistryKey cmds = app.CreateSubKey("Commands"))
                {
                    for (int i = 0; i < globalCommands.Count; i++)
                    {
                        // Global and local names are paired by position, and a missing local name
                        // falls back to the global one: global [A, B] with local [a] gives A=a and
                        // B=B.
                        cmds.SetValue(globalCommands[i], i < localCommands.Count ? localCommands[i] : globalCommands[i], RegistryValueKind.String);
                    }
                }
                // Groups is not cleared first; each group is written with its own name as value,
                // and values from earlier runs remain.
                using (RegistryKey grps = app.CreateSubKey("Groups"))
                {
                    foreach (string group in groups)
                    {
                        grps.SetValue(group, group, RegistryValueKind.String);
                    }
                }
            }
        }
    }
}

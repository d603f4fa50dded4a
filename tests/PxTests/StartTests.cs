/*
 * Checks what loading the module leaves behind. This covers the start banner, the registry entries
 * for demand loading, a tab in the options dialog, LAYOUTREGENCTL following each opened drawing,
 * and installing and uninstalling through installutil under Mono. Acad.StartOutput holds the text
 * printed while the module started, so the banner tests run no command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PxTests
{
    public class StartTests
    {
        [Fact]
        public void InitializeShowsTheBannerWithTheDisplayedCommands()
        {
            Assert.Contains("pipeXPRESS.Net-Module", Acad.StartOutput);
            // The banner must list the settings command with its name in quotes, followed by a
            // separator line.
            Assert.Contains("\npxLayerHandling Einstellungen: \"pxLayerSettings\"\n-+-+", Acad.StartOutput);
            Assert.DoesNotContain("error", Acad.StartOutput);
        }

        [Fact]
        public void InitializeWritesTheDemandLoadingEntries()
        {
            string key = @"Software\Autodesk\AutoCAD\R19.1\ACAD-D001:409\Applications\pxCommands";
            using (RegistryKey app = Registry.CurrentUser.OpenSubKey(key))
            {
                // LOADER must hold this assembly's path, and LOADCTRLS must be 2.
                Assert.Equal(typeof(pxCommands.Commands).Assembly.Location, app.GetValue("LOADER"));
                Assert.Equal(2, app.GetValue("LOADCTRLS"));
                // Ordinal sorting makes the comparison independent of culture and of the order in
                // which the registry returns the names.
                using (RegistryKey cmds = app.OpenSubKey("Commands"))
                    Assert.Equal(new[] { "pxBgToLout", "pxLayerSettings", "pxLeitungLayerPalette", "pxLockDrawing", "pxSetLtgLay", "pxUnlockDrawing" },
                                 cmds.GetValueNames().OrderBy(n => n, StringComparer.Ordinal).ToArray());
            }
        }

        [Fact]
        public void OptionsShowsTheTabWithTheInstalledVersionsSettings()
        {
            string[] seen = null;
            Acad.OnDialog(form =>
            {
                TabPage tab = Acad.Find<TabPage>(form, t => t.Text == "pipeXPRESS");
                // Collects the label's words plus one name=value entry for each list-view row.
                seen = Acad.Find<Label>(tab, l => true).Text.Split()
                       .Concat(Acad.Find<ListView>(tab, l => true).Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text)).ToArray();
                // The dialog is cancelled, so no option is changed.
                Acad.Press(form, "Cancel");
            });
            Acad.Run("OPTIONS");
            Assert.Contains("2014", seen);
            Assert.Contains("PREFIX=LTG-", seen);
            Assert.Contains("LTGLAYNAME03=LTG-TWK", seen);
            Assert.Contains("PARTS_ATTSATZ=settings/parts/PX_ATTSATZ.dwg", seen);
        }

        [Fact]
        public void LayoutRegenCtlFollowsTheCurrentDrawingsBgLayers()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The two drawings differ only in their layer name: BG_0001 in one and bg_klein in the
            // other.
            File.WriteAllLines(Path.Combine(dir, "bg.dwg"), new[] { "LAYER BG_0001", "LINE 0,0 1,1" });
            File.WriteAllLines(Path.Combine(dir, "plain.dwg"), new[] { "LAYER bg_klein", "LINE 0,0 1,1" });

            Acad.Run("OPEN " + Path.Combine(dir, "bg.dwg"));
            // Opening bg.dwg gives 0 and plain.dwg gives 1, and reopening bg.dwg gives 0 again, so
            // the value follows each opened drawing.
            Assert.Equal("0", Acad.Lisp("(getvar \"LAYOUTREGENCTL\")"));
            Acad.Run("OPEN " + Path.Combine(dir, "plain.dwg"));
            Assert.Equal("1", Acad.Lisp("(getvar \"LAYOUTREGENCTL\")"));
            Acad.Run("OPEN " + Path.Combine(dir, "bg.dwg"));
            Assert.Equal("0", Acad.Lisp("(getvar \"LAYOUTREGENCTL\")"));
        }

        [Fact]
        public void InstallutilInstallsAndUninstallsTheAssembly()
        {
            // installutil is looked for in the same folder as the core library.
            string installutil = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe");
            string assembly = typeof(pxCommands.OnInstall).Assembly.Location;
            // An empty argument installs, and "/uninstall " uninstalls; the trailing space
            // separates it from the file name.
            foreach (string args in new[] { "", "/uninstall " })
            {
                // Mono's installutil reads a path starting with "/" as an option, so the assembly is named relatively.
                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + installutil + "\" " + args + Path.GetFileName(assembly));
                psi.WorkingDirectory = Path.GetDirectoryName(assembly);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                using (Process p = Process.Start(psi))
                {
                    // Both streams are read to the end before WaitForExit, and the combined text
                    // serves as the failure message.
                    string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    Assert.True(p.ExitCode == 0, output);
                    // The output must name the install hook for the first run and the uninstall
                    // hook for the second.
                    Assert.Contains(args == "" ? "OnAfterInstall" : "OnAfterUninstall", output);
                }
            }
        }
    }
}

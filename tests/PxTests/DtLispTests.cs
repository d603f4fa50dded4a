/*
 * Calls DT_LispExtension's Lisp functions through Acad.Lisp, which returns the printed Lisp
 * result, and its commands through Acad.Run, which returns what the command line shows. Ini writes
 * each case's INI text to a fresh temporary file, and Q wraps a string in double quotes for use
 * inside an expression. Dialog handling is registered with Acad.OnDialog before the call that
 * opens the window, since the handler acts on the next modal window that appears. Machine facts
 * such as the MAC address and disks are checked against /sys, the same place the WMI stub reads
 * them from.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PxTests
{
    /// <summary>The commands and Lisp functions of DT_LispExtension, run through the host.</summary>
    public class DtLispTests
    {
        static string Ini(string text)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own file
            // name.
            string file = Path.Combine(Path.GetTempPath(), "dt" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// No escaping is done, so s must not contain a double quote.
        /// </summary>
        static string Q(string s) { return "\"" + s + "\""; }

        [Fact]
        public void IniFileWithTwoSectionsReadsBackWhole()
        {
            string ini = Ini("[Pfade]\r\n; Kommentar=nein\r\nDaten=C:\\Daten\r\nVorlage=\"a b\";alt\r\n[Farben]\r\nRot=1\r\n");
            Assert.Equal("(\"Pfade\" \"Farben\")", Acad.Lisp("(FENLAVIA-INI-ReadSections " + Q(ini) + ")"));
            Assert.Equal("(\"Daten\" \"Vorlage\")", Acad.Lisp("(FENLAVIA-INI-ReadKeys " + Q(ini) + " \"Pfade\")"));
            // The ';' comment line yields no key, Vorlage keeps its quotes but loses the ';alt'
            // tail, and the backslash in C:\Daten prints doubled in the Lisp string.
            Assert.Equal("((\"Pfade\" (\"Daten\" . \"C:\\\\Daten\") (\"Vorlage\" . \"\\\"a b\\\"\")) (\"Farben\" (\"Rot\" . \"1\")))",
                         Acad.Lisp("(FENLAVIA-INI-ReadComplete " + Q(ini) + ")"));
        }

        [Fact]
        public void IniKeyWrittenIsReadAgainInItsSection()
        {
            // Unlike the previous fact this file uses bare \n line ends, and section A is followed
            // by a blank line before [B], so a new key has to land before that next section.
            string ini = Ini("[A]\nx=1\n\n[B]\ny=2\n");
            // WriteKey returns the value it wrote.
            Assert.Equal("\"3\"", Acad.Lisp("(FENLAVIA-INI-WriteKey " + Q(ini) + " \"A\" \"x\" \"3\")"));
            Acad.Lisp("(FENLAVIA-INI-WriteKey " + Q(ini) + " \"A\" \"z\" \"4\")");
            Assert.Equal("\"4\"", Acad.Lisp("(FENLAVIA-INI-ReadKey " + Q(ini) + " \"A\" \"z\")"));
        }

        [Fact]
        public void MissingIniFileShowsTheMessageAndGivesNil()
        {
            // Each of the four reading functions is tried on the same missing path.
            foreach (string call in new[] { "ReadKey \"/nonexistent/x.ini\" \"A\" \"x\"", "ReadSections \"/nonexistent/x.ini\"",
                                            "ReadKeys \"/nonexistent/x.ini\" \"A\"", "ReadComplete \"/nonexistent/x.ini\"" })
            {
                string shown = null;
                Acad.OnDialog(f =>
                {
                    // The message text is read by reflection from the form class's private
                    // msgbox_text field, so this depends on the host's message box keeping that
                    // field.
                    shown = f.Text + ": " + f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
                    Acad.Press(f, "OK");
                });
                string output = Acad.Run("(FENLAVIA-INI-" + call + ")");
                Assert.DoesNotContain("error", output);
                // The Lisp result nil is the last line the command line shows.
                Assert.EndsWith("\nnil", output);
                Assert.Equal("CymeFen: INI-Datei nicht gefunden!", shown);
            }
        }

        [Fact]
        public void StringsArePaddedAndSplitKeepingEmptyParts()
        {
            Assert.Equal("\"007\"", Acad.Lisp("(FENLAVIA-String-PadLeft \"7\" \"0\" 3)"));
            Assert.Equal("\"700\"", Acad.Lisp("(FENLAVIA-String-PadRight \"7\" \"0\" 3)"));
            // A string already longer than the width comes back unchanged.
            Assert.Equal("\"1234\"", Acad.Lisp("(FENLAVIA-String-PadLeft \"1234\" \"0\" 3)"));
            // The empty part between the two separators is kept as "".
            Assert.Equal("(\"a\" \"\" \"b\")", Acad.Lisp("(FENLAVIA-String-Split \"a;;b\" \";\")"));
        }

        [Fact]
        public void Md5OfTwoStringsIgnoresCase()
        {
            Assert.Equal("\"8827A41122A5028B9808C7BF84B9FCF6\"", Acad.Lisp("(FENLAVIA-MD5 \"abc\" \"def\")"));
            // The two pairs join to the same letters once case is ignored, and both must give the
            // same hash.
            Assert.Equal("\"8827A41122A5028B9808C7BF84B9FCF6\"", Acad.Lisp("(FENLAVIA-MD5 \"ABCD\" \"ef\")"));
        }

        [Fact]
        public void PointIsInsideASquareOrOutside()
        {
            // The polygon's vertices are 2D while the tested point carries a z of 0.
            Assert.Equal("T", Acad.Lisp("(FENLAVIA-Curve-IsPointInside ((0 0) (10 0) (10 10) (0 10)) (5 5 0))"));
            Assert.Equal("nil", Acad.Lisp("(FENLAVIA-Curve-IsPointInside ((0 0) (10 0) (10 10) (0 10)) (15 5 0))"));
        }

        [Fact]
        public void RayThroughAVertexCountsOnce()
        {
            // The horizontal ray from the point passes the left and right corners of the diamond.
            const string diamond = "(FENLAVIA-Curve-IsPointInside ((0 -1) (1 0) (0 1) (-1 0)) ";
            Assert.Equal("T", Acad.Lisp(diamond + "(0.5 0 0))"));
            // Points on both outer sides are tested, so whichever way the ray runs, one of them
            // passes both corners and must still come out outside.
            Assert.Equal("nil", Acad.Lisp(diamond + "(2 0 0))"));
            Assert.Equal("nil", Acad.Lisp(diamond + "(-2 0 0))"));
        }

        [Fact]
        public void MacAndIdOfThisMachine()
        {
            // The MAC of an adapter that is up (not the loopback), "" on a machine without one.
            var up = Directory.GetDirectories("/sys/class/net").Where(d => Path.GetFileName(d) != "lo" && File.ReadAllText(d + "/operstate").Trim() == "up")
                              .Select(d => "\"" + File.ReadAllText(d + "/address").Trim().ToUpperInvariant() + "\"").DefaultIfEmpty("\"\"");
            // Any one of the up adapters' MACs is accepted.
            Assert.Contains(Acad.Lisp("(FENLAVIA-SYS-GetMacAdress)"), up);
            // Eight hex digits, then DT2009, then the same eight digits again, as the
            // backreference \1 demands.
            Assert.Matches("^\"([0-9A-F]{8})DT2009\\1\"$", Acad.Lisp("(FENLAVIA-SYS-GetProcessorID)"));
        }

        [Fact]
        public void HddInfoListsTheDiskProperties()
        {
            string output = Acad.Run("HDDINFO");
            // The output is checked before the early return, so even a machine without drives runs
            // the command without error.
            Assert.DoesNotContain("error", output);
            if (!Directory.GetDirectories("/sys/block").Any(d => Directory.Exists(d + "/device")))
                return; // a machine without disk drives lists none
            // Each disk property is printed on its own line as name, " -- ", value.
            Assert.Matches("\nDeviceID -- /dev/\\w+", output);
            Assert.Matches("\nSize -- [1-9][0-9]*", output);
            Assert.Contains("\nMediaType -- ", output);
        }

        [Fact]
        public void ClipboardHoldsThePutText()
        {
            // The function returns the text it put on the clipboard.
            Assert.Equal("\"Rohr 12\"", Acad.Lisp("(FENLAVIA-ClipBoard-Put \"Rohr 12\")"));
            Assert.Equal("Rohr 12", Clipboard.GetText());
        }

        [Fact]
        public void FolderDialogShowsTheDescriptionAndGivesTheChosenFolder()
        {
            // The temporary path ends in a slash, which is trimmed because the chosen folder comes
            // back without it.
            string folder = Path.GetTempPath().TrimEnd('/'), label = null, result = null;
            Acad.OnDialog(f =>
            {
                // All labels are joined with "|", so the equality below also demands that the
                // description be the only label.
                label = string.Join("|", f.Controls.OfType<Label>().Select(l => l.Text));
                Acad.Press(f, "OK");
            });
            result = Acad.Lisp("(FENLAVIA-File-GetFolder \"Zielordner\" " + Q(folder) + " nil)");
            Assert.Equal("Zielordner", label);
            Assert.Equal(Q(folder), result);
        }

        [Fact]
        public void BlocksGetGivesEachInfoMode()
        {
            Acad.NewDrawing("BLOCK A", "CIRCLE 0,0 1", "ENDBLOCK", "BLOCK B", "INSERT A 0,0", "INSERT A 5,0", "ENDBLOCK", "INSERT B 0,0");
            // Info mode 0 gives the block names, 1 their handles, 2 name-handle pairs, and 3 each
            // pair followed by more handles.
            Assert.Equal("(\"A\" \"B\")", Acad.Lisp("(FENLAVIA-Blocks-Get 2 \"\" 0)"));
            string h = Acad.Lisp("(FENLAVIA-Blocks-Get 2 \"\" 1)");
            var m = System.Text.RegularExpressions.Regex.Match(h, "^\\(\"([0-9A-F]+)\" \"([0-9A-F]+)\"\\)$");
            Assert.True(m.Success, h);
            string a = m.Groups[1].Value, b = m.Groups[2].Value;
            Assert.Equal("((\"A\" . \"" + a + "\") (\"B\" . \"" + b + "\"))", Acad.Lisp("(FENLAVIA-Blocks-Get 2 \"\" 2)"));
            // A's definition holds one circle and B's holds two inserts, matching one and two
            // handles after each pair.
            Assert.Matches("^\\(\\(\\(\"A\" . \"" + a + "\"\\) \"[0-9A-F]+\"\\) \\(\\(\"B\" . \"" + b + "\"\\) \"[0-9A-F]+\" \"[0-9A-F]+\"\\)\\)$", Acad.Lisp("(FENLAVIA-Blocks-Get 2 \"\" 3)"));
            // The first argument 5 gives the two layout blocks instead.
            Assert.Equal("(\"*Model_Space\" \"*Paper_Space\")", Acad.Lisp("(FENLAVIA-Blocks-Get 5 \"\" 0)"));
        }

        [Fact]
        public void BcounterMultipliesThroughThreeLevelsAndAddsDirectInserts()
        {
            Acad.NewDrawing("BLOCK A", "CIRCLE 0,0 1", "ENDBLOCK",
                            "BLOCK B", "INSERT A 0,0", "INSERT A 5,0", "INSERT A 10,0", "ENDBLOCK",
                            "BLOCK C", "INSERT B 0,0", "INSERT B 0,20", "ENDBLOCK",
                            "INSERT C 0,0", "INSERT C 50,0", "INSERT B 100,0");
            string output = Acad.Run("BCOUNTER");
            // Each B holds 3 A and each C holds 2 B, so the two C inserts give 2*2*3 = 12 A and
            // the direct B insert 3 more, 15 in all; B counts 2*2 + 1 = 5.
            Assert.Contains("\nA: 15", output);
            Assert.Contains("\nB: 5", output);
            Assert.Contains("\nC: 2", output);
            // D holds B twice and E three times, and both hold A: 2*2 + 3*1.
            Acad.NewDrawing("BLOCK A", "CIRCLE 0,0 1", "ENDBLOCK", "BLOCK B", "INSERT A 0,0", "INSERT A 5,0", "ENDBLOCK",
                            "BLOCK E", "INSERT A 0,0", "ENDBLOCK", "BLOCK D", "INSERT B 0,0", "INSERT B 0,10",
                            "INSERT E 0,20", "INSERT E 0,30", "INSERT E 0,40", "ENDBLOCK", "INSERT D 0,0");
            Assert.Contains("\nA: 7", Acad.Run("BCOUNTER"));
        }

        [Fact]
        public void CopyLayoutSettingsGivesEveryLayoutTheMastersPageSetup()
        {
            // Master is set up last and stays the current layout; Layout1 never got a page setup
            // yet must end with Master's.
            Acad.NewDrawing("LAYOUT L1", "PAGESETUP a.pc3 A3", "LAYOUT L2", "PAGESETUP b.pc3 A4", "LAYOUT Master", "PAGESETUP m.pc3 A1");
            Assert.DoesNotContain("error", Acad.Run("CopyLayoutSettings"));
            string list = Acad.List();
            foreach (string layout in new[] { "Layout1", "L1", "L2", "Master (current)" })
                Assert.Contains("\n  " + layout + "  page setup m.pc3 / A1", list);
        }

        [Fact]
        public void XxyStaysInsideTheTable()
        {
            // A table of 2 rows and 3 columns filled row by row with A B A / B A B.
            Acad.NewDrawing("BLOCK A", "POINT 0,0", "ENDBLOCK", "BLOCK B", "POINT 0,0", "ENDBLOCK", "TABLE 0,0 2 3 A B A B A B");
            // The table's handle is the word right before the ACAD_TABLE type in the listing.
            string handle = System.Text.RegularExpressions.Regex.Match(Acad.List(), "(\\w+)  ACAD_TABLE").Groups[1].Value;
            Assert.DoesNotContain("error", Acad.Run("XXY", handle));
            // The table keeps its 2x3 size, but its rows now read A A A and B B B.
            Assert.Contains("2x3 cells [A A A | B B B]", Acad.List());
        }
    }
}

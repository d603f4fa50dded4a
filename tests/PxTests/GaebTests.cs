/*
 * Drives the GAEB export and a pump dialog through the hosted Lisp interpreter and checks what
 * they produce. Each test first queues a handler with Answer, so the dialog that the next Lisp
 * call opens is filled in and closed automatically. The export tests also open an empty drawing in
 * a fresh temporary folder, so the exported file lands beside the drawing and the folder can be
 * checked for stray files. The exported file is read back as XML, and its project header, items,
 * quantities and detail paragraphs are compared field by field.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PxTests
{
    public class GaebTests
    {
        /// <summary>
        /// Two records given as Lisp association lists. The first record's detail text must hold
        /// only BENENNUNG, DN1 and HERSTELLER, so ANZ and BLKNAME are left out of it. The second
        /// record adds WERKSTOFF, which must still reach that item's detail text.
        /// </summary>
        const string Records = "(pxExportGAEB '(((\"BENENNUNG\" . \"Bogen\") (\"DN1\" . \"100\") (\"HERSTELLER\" . \"X\") (\"ANZ\" . \"2\") (\"BLKNAME\" . \"B90\"))"
                             + " ((\"BENENNUNG\" . \"Muffe\") (\"DN1\" . \"80\") (\"HERSTELLER\" . \"Y\") (\"ANZ\" . \"5\") (\"WERKSTOFF\" . \"PE\"))))";

        /// <summary>Fills the next dialog's fields (control name = text) and presses OK or Cancel.</summary>
        static void Answer(bool ok, params string[] fields)
        {
            Acad.OnDialog(form =>
            {
                foreach (string field in fields)
                {
                    // Splitting into at most two parts keeps any further '=' inside the value. A
                    // field with no '=' leaves nv with one element, and nv[1] then throws.
                    string[] nv = field.Split(new[] { '=' }, 2);
                    // Find searches nested controls too. Single makes the handler fail when the
                    // name matches no control or several, so a renamed field is reported instead
                    // of being skipped silently.
                    form.Controls.Find(nv[0], true).Single().Text = nv[1];
                }
                (ok ? form.AcceptButton : form.CancelButton).PerformClick();
            });
        }

        /// <summary>
        /// Each call uses a new random folder, so the folder the test checks holds only this empty
        /// drawing, opened in the host, and nothing from an earlier run.
        /// </summary>
        static string OpenDrawingInNewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "PxGaeb", Path.GetRandomFileName(), "ProjektA");
            Directory.CreateDirectory(dir);
            string dwg = Path.Combine(dir, "Zeichnung.dwg");
            File.WriteAllText(dwg, "");
            Acad.Run("OPEN " + dwg);
            return dwg;
        }

        [Fact]
        public void ExportGaebWritesTheRecordsAndProjectDataBesideTheDrawing()
        {
            string dwg = OpenDrawingInNewFolder();
            // The handler must be queued before the Lisp call, because the export shows its dialog
            // while that call is running.
            Answer(true, "PROJEKT=Schule Nord", "BEZEICHNUNG=Heizung", "AUFTRAGGEBER=Stadt", "DATUM=2024-05-06");
            // The export returns nil even on success, so the result is checked through the file
            // named like the drawing but with the .x81 extension.
            Assert.Equal("nil", Acad.Lisp(Records));

            XDocument x81 = XDocument.Load(Path.ChangeExtension(dwg, ".x81"));
            XNamespace ns = x81.Root.Name.Namespace;
            Assert.Equal("http://www.gaeb.de/GAEB_DA_XML/DA81/3.2", ns.NamespaceName);
            Assert.Equal("Schule Nord", (string)x81.Root.Element(ns + "PrjInfo").Element(ns + "NamePrj"));
            Assert.Equal("Heizung", (string)x81.Root.Element(ns + "PrjInfo").Element(ns + "LblPrj"));
            Assert.Equal("Stadt", (string)x81.Descendants(ns + "Name1").Single());
            Assert.Equal("2024-05-06", (string)x81.Root.Element(ns + "GAEBInfo").Element(ns + "Date"));
            Assert.Equal("81", (string)x81.Descendants(ns + "DP").Single());

            XElement[] items = x81.Descendants(ns + "Itemlist").Single().Elements(ns + "Item").ToArray();
            Assert.Equal(2, items.Length);
            // Items are numbered in record order with four zero-padded digits, so the first record
            // becomes 0001.
            Assert.Equal(new[] { "0001", "0002" }, items.Select(i => (string)i.Attribute("RNoPart")));
            // The outline text is BENENNUNG, then ", DN" with DN1, then HERSTELLER in parentheses:
            // Bogen, 100 and X give "Bogen, DN100(X)".
            Assert.Equal("Bogen, DN100(X)", (string)items[0].Descendants(ns + "TextOutlTxt").Single());
            // The quantity comes from ANZ, so "2" becomes 2, and the unit is Stk.
            Assert.Equal(2m, (decimal)items[0].Element(ns + "Qty"));
            Assert.Equal("Stk", (string)items[0].Element(ns + "QU"));
            Assert.Equal(new[] { "BENENNUNG: Bogen", "DN1: 100", "HERSTELLER: X" },
                         items[0].Descendants(ns + "DetailTxt").Descendants(ns + "p").Select(p => p.Value));
            Assert.Equal("Muffe, DN80(Y)", (string)items[1].Descendants(ns + "TextOutlTxt").Single());
            Assert.Equal(5m, (decimal)items[1].Element(ns + "Qty"));
            Assert.Contains("WERKSTOFF: PE", items[1].Descendants(ns + "DetailTxt").Single().Value);
        }

        [Fact]
        public void ExportGaebCancelledWritesNothing()
        {
            string dwg = OpenDrawingInNewFolder();
            // The field is filled but the dialog is cancelled, so the export must not write any
            // file.
            Answer(false, "PROJEKT=Verworfen");
            Assert.Equal("nil", Acad.Lisp(Records));
            // The folder must hold only the drawing, so neither the .x81 nor any other file may
            // have been created.
            Assert.Equal(new[] { dwg }, Directory.GetFiles(Path.GetDirectoryName(dwg)));
        }

        [Fact]
        public void PumpeDialogGivesTheFieldsAsPairsAndNilOnCancel()
        {
            // TYP is not touched, yet it must come back as a pair with an empty string, so
            // untouched fields are returned as well.
            Answer(true, "BENENNUNG=Pumpe", "HERSTELLER=KSB", "DN1=65", "FOERDERHOEHE=12.5");
            string result = Acad.Lisp("(PX-PunmpeDialog)");
            Assert.StartsWith("((", result);
            Assert.Contains("(\"BENENNUNG\" . \"Pumpe\")", result);
            Assert.Contains("(\"HERSTELLER\" . \"KSB\")", result);
            Assert.Contains("(\"DN1\" . \"65\")", result);
            Assert.Contains("(\"FOERDERHOEHE\" . \"12.5\")", result);
            Assert.Contains("(\"TYP\" . \"\")", result);

            // When the same dialog is cancelled, the function returns nil instead of a list.
            Answer(false, "BENENNUNG=Pumpe");
            Assert.Equal("nil", Acad.Lisp("(PX-PunmpeDialog)"));
        }
    }
}

/*
 * Collects project data in a dialog and writes a list of positions as a GAEB DA XML bill of
 * quantities. ProjektDatenAbfrage keeps the fields confirmed with OK in the static Projektdaten
 * dictionary, which outlives the dialog. GAEB_Items.WriteTo later reads that dictionary while it
 * builds the XML, so the dialog has to be confirmed before the export for the header to carry
 * current values. Each GAEB_Item becomes one Item element with quantity, unit, title and
 * description paragraphs, and the whole tree is saved to the given path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GAEB_StlWriter
{
    /// <summary>
    /// Dialog für die Projektdaten der Ausschreibung. Mit OK bleiben die Eingaben in Projektdaten
    /// stehen, wo GAEB_Items.WriteTo sie liest (der Dialog ist dann schon geschlossen).
    /// </summary>
    public class ProjektDatenAbfrage : Form
    {
        /// <summary>Feldname und Beschriftung der Eingabefelder.</summary>
        static readonly string[][] Felder =
        {
            new[] { "PROJEKT", "Projektname" }, new[] { "BEZEICHNUNG", "Bezeichnung" },
            new[] { "AUFTRAGGEBER", "Auftraggeber" }, new[] { "DATUM", "Datum" }
        };

        /// <summary>Die zuletzt mit OK bestätigten Projektdaten (Feldname, Text).</summary>
        public static Dictionary<string, string> Projektdaten = new Dictionary<string, string>();

        public ProjektDatenAbfrage()
        {
            // The lookups below expect Aufbauen to have added one control per field, named after
            // the field name in Felder[i][0].
            pxHelper.EingabeDialog.Aufbauen(this, "GAEB-Export: Projektdaten", Felder, 130);
            foreach (string[] f in Felder)
            {
                string wert;
                // Prefills from the last values confirmed with OK; before any OK, or for a missing
                // key, DATUM gets today's date in yyyy-MM-dd form and the other fields stay empty.
                if (!Projektdaten.TryGetValue(f[0], out wert))
                {
                    wert = f[0] == "DATUM" ? DateTime.Today.ToString("yyyy-MM-dd") : "";
                }
                Controls[f[0]].Text = wert;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only an OK closing stores the inputs; Cancel or closing the window leaves the
            // previous Projektdaten unchanged.
            if (DialogResult == DialogResult.OK)
            {
                // The dictionary is replaced as a whole rather than edited in place; Add would
                // throw on a repeated field name, and Felder lists four distinct names.
                Dictionary<string, string> daten = new Dictionary<string, string>();
                foreach (string[] f in Felder)
                {
                    // Surrounding blanks are cut, so a field holding only spaces is stored as
                    // empty text.
                    daten.Add(f[0], Controls[f[0]].Text.Trim());
                }
                Projektdaten = daten;
            }
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// Eine Position der Ausschreibung.
    /// </summary>
    public class GAEB_Item
    {
        public List<string> Beschreibung;
        public string Titel;
        public short Menge;
        public int Nr;
        public int Id;

        public GAEB_Item(List<string> _beschreibung, string _titel, short _menge, int _nr, int _id)
        {
            // The list reference is stored as given, so later changes to that list show up in the
            // export.
            Beschreibung = _beschreibung;
            Titel = _titel;
            Menge = _menge;
            Nr = _nr;
            Id = _id;
        }
    }

    /// <summary>
    /// Die Positionen der Ausschreibung und ihre Ausgabe als GAEB-Datei.
    /// </summary>
    public class GAEB_Items : List<GAEB_Item>
    {
        /// <summary>GAEB DA XML 3.2, Datenaustauschphase 81 (Leistungsbeschreibung).</summary>
        static readonly XNamespace ns = "http://www.gaeb.de/GAEB_DA_XML/DA81/3.2";

        /// <summary>
        /// Schreibt die Positionen mit den Projektdaten aus ProjektDatenAbfrage als GAEB DA XML
        /// (X81) nach _path; der Zeichnungsname benennt das Leistungsverzeichnis.
        /// </summary>
        public void WriteTo(string _path, string _drawingName)
        {
            Dictionary<string, string> p = ProjektDatenAbfrage.Projektdaten;
            XElement itemlist = new XElement(ns + "Itemlist");
            foreach (GAEB_Item item in this)
            {
                XElement text = new XElement(ns + "Text");
                foreach (string zeile in item.Beschreibung)
                {
                    text.Add(Absatz(zeile));
                }
                // Example: Nr 7, Id 12 and Menge 5 give RNoPart "0007", ID "ID12" and Qty "5.000";
                // the unit is always Stk and the title becomes the outline text. InvariantCulture
                // keeps the decimal point independent of the machine's locale.
                itemlist.Add(new XElement(ns + "Item", new XAttribute("RNoPart", item.Nr.ToString("D4")), new XAttribute("ID", "ID" + item.Id),
                    new XElement(ns + "Qty", item.Menge.ToString("0.000", CultureInfo.InvariantCulture)),
                    new XElement(ns + "QU", "Stk"),
                    new XElement(ns + "Description", new XElement(ns + "CompleteText",
                        new XElement(ns + "DetailTxt", text),
                        new XElement(ns + "OutlineText", new XElement(ns + "OutlTxt", new XElement(ns + "TextOutlTxt", Absatz(item.Titel))))))));
            }
            // The header takes DATUM, PROJEKT, BEZEICHNUNG and AUFTRAGGEBER through Wert, so
            // missing entries come out as empty elements; the drawing name labels the BoQ, and the
            // breakdown length 4 matches the four-digit RNoPart.
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(ns + "GAEB",
                    new XElement(ns + "GAEBInfo",
                        new XElement(ns + "Version", "3.2"),
                        new XElement(ns + "VersDate", "2013-10"),
                        new XElement(ns + "Date", Wert(p, "DATUM")),
                        new XElement(ns + "Time", DateTime.Now.ToString("HH:mm:ss")),
                        new XElement(ns + "ProgSystem", "pxCommands")),
                    new XElement(ns + "PrjInfo",
                        new XElement(ns + "NamePrj", Wert(p, "PROJEKT")),
                        new XElement(ns + "LblPrj", Wert(p, "BEZEICHNUNG"))),
                    new XElement(ns + "Award",
                        new XElement(ns + "DP", "81"),
                        new XElement(ns + "OWN", new XElement(ns + "Address", new XElement(ns + "Name1", Wert(p, "AUFTRAGGEBER")))),
                        new XElement(ns + "BoQ",
                            new XElement(ns + "BoQInfo",
                                new XElement(ns + "Name", _drawingName),
                                new XElement(ns + "BoQBkdn", new XElement(ns + "Type", "Item"), new XElement(ns + "Lngth", "4"))),
                            new XElement(ns + "BoQBody", itemlist)))));
            // Save creates the file at _path or overwrites an existing one there, encoded as UTF-8
            // as declared above.
            doc.Save(_path);
        }

        /// <summary>Der Text eines Projektdatenfelds, leer, wo er fehlt.</summary>
        static string Wert(Dictionary<string, string> _daten, string _feld)
        {
            // Covers a Projektdaten set without this key, for example the empty dictionary that is
            // in place before the dialog was ever confirmed with OK.
            return _daten.ContainsKey(_feld) ? _daten[_feld] : "";
        }

        /// <summary>Ein Textabsatz im GAEB-Textformat.</summary>
        static XElement Absatz(string _text)
        {
            return new XElement(ns + "p", new XElement(ns + "span", _text));
        }
    }
}
